/*
 * Checks three helpers: SingleGlobalInstance lets one holder at a time own its handle, Execute.Run
 * and RunAsync differ in whether they wait for the process, and Files.GetUniquePath makes up a
 * free name when given none.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MachineManager.Helpers;
using Xunit;

namespace MachineManager.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void OnlyOneInstanceHoldsTheHandleUntilItIsDisposed()
        {
            // A mutex belongs to the thread that took it, so the first instance lives on its own.
            var held = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var holder = new Thread(() =>
            {
                using (new SingleGlobalInstance(100))
                {
                    held.Set();
                    release.Wait();
                }
            });
            holder.Start();
            held.Wait();

            // While the other thread holds it, a second instance throws instead of getting the
            // handle.
            Assert.ThrowsAny<Exception>(() => new SingleGlobalInstance(100));

            release.Set();
            holder.Join();
            // Once the holder has disposed its instance and ended, a new one gets the handle.
            using (var second = new SingleGlobalInstance(100))
                Assert.True(second._hasHandle);
        }

        [Fact]
        public async Task RunWaitsForTheProcessUnlessInTheBackground()
        {
            string marker = Path.Combine(Path.GetTempPath(), "mm-run-" + Guid.NewGuid().ToString("N"));
            // The shell sleeps half a second before creating the marker, so a run that does not
            // wait returns before the file exists.
            string args = "-c \"sleep 0.5; touch '" + marker + "'\"";

            Execute.Run("sh", args, background: true, isPath: true);
            Assert.False(File.Exists(marker));

            await Execute.RunAsync("sh", args, false, true);
            Assert.True(File.Exists(marker));
            File.Delete(marker);
        }

        [Fact]
        public void UniquePathMakesUpANameForAnEmptyOne()
        {
            string path = Files.GetUniquePath(Path.GetTempPath(), string.Empty);

            Assert.Equal(Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar), Path.GetDirectoryName(path));
            Assert.NotEqual(string.Empty, Path.GetFileName(path));
            Assert.False(File.Exists(path));
        }
    }
}
