/*
 * Drives WebDownloader and TorrentDownloader against a local TestServer and a new temporary
 * folder, then checks their state, name, path, percentage, status and the bytes written. Start can
 * return before the download settles, so each test polls with Until for the end state it expects.
 * Dispose stops the server and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MachineManager.Downloader;
using Xunit;

namespace MachineManager.Tests
{
    public class DownloaderTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance, and xUnit builds one instance per test, so no two tests share
        /// files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mm-downloads-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 300000 bytes counting 0 to 255 over and over, so a shifted or dropped chunk changes the
        /// content compared.
        /// </summary>
        private readonly TestServer server = new TestServer { Body = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray() };

        public void Dispose()
        {
            server.Dispose();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private WebDownloader Web(bool unique = false)
        {
            return new WebDownloader { FromUrl = server.Url + "files/payload.bin", ToFolder = folder, EnsureUniqueName = unique };
        }

        /// <summary>
        /// Polls up to 200 times with 50 ms between, about ten seconds, then asserts once more so a
        /// condition still false fails the test.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        [Fact]
        public async Task WebDownloadEndsCompleteWithTheServedBytes()
        {
            var downloader = Web();

            await downloader.Start();

            await Until(() => downloader.State == States.Complete);
            Assert.Equal("payload.bin", downloader.Name);
            Assert.Equal(Path.Combine(folder, "payload.bin"), downloader.Path);
            Assert.Equal(server.Body, File.ReadAllBytes(downloader.Path));
            Assert.Equal(100, downloader.Percentage);
        }

        [Fact]
        public async Task UniqueNameLeavesATakenFileAlone()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "payload.bin"), "old");
            var downloader = Web(unique: true);

            await downloader.Start();

            await Until(() => downloader.State == States.Complete);
            // The taken payload.bin makes the downloader pick the next free name instead of
            // overwriting it.
            Assert.Equal(Path.Combine(folder, "payload (1).bin"), downloader.Path);
            Assert.Equal(server.Body, File.ReadAllBytes(downloader.Path));
            Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "payload.bin")));
        }

        [Fact]
        public async Task MissingFileEndsFailed()
        {
            server.Status = 404;
            var downloader = Web();

            await downloader.Start();

            await Until(() => downloader.State == States.Failed);
        }

        [Fact]
        public async Task StatusShowsTheSpeedWhileBytesArrive()
        {
            // Small chunks with a pause between them keep the download running long enough for a
            // speed status to be seen.
            server.ChunkSize = 16384;
            server.Delay = 40;
            var downloader = Web();

            Task download = downloader.Start();

            await Until(() => downloader.Status != null && downloader.Status.StartsWith("Downloading: ") && downloader.Speed != null);
            Assert.Matches(new Regex(@"^Downloading: [\d.,]+ (B|KB|MB)$"), downloader.Status);
            await download;
        }

        [Fact]
        public async Task CancelDuringADownloadEndsStopped()
        {
            server.ChunkSize = 16384;
            // A longer pause keeps the download mid-way when Cancel arrives after the first bytes.
            server.Delay = 100;
            var downloader = Web();

            Task download = downloader.Start();
            await Until(() => downloader.Percentage > 0);
            await downloader.Cancel();

            await download;
            Assert.Equal(States.Stopped, downloader.State);
        }

        [Fact]
        public async Task StartWithoutAnUrlThrows()
        {
            // Assert.ThrowsAsync matches the exact type, so Start must throw Exception itself, not
            // a subclass.
            await Assert.ThrowsAsync<Exception>(() => new WebDownloader { ToFolder = folder }.Start());
        }

        [Fact]
        public void DeleteRemovesTheFileOrFolderAtPath()
        {
            string file = Path.Combine(folder, "file.bin");
            string sub = Path.Combine(folder, "sub");
            Directory.CreateDirectory(sub);
            File.WriteAllText(file, "x");
            File.WriteAllText(Path.Combine(sub, "inner.bin"), "x");

            new WebDownloader { Path = file }.Delete();
            // Delete removes whatever Path names: a single file here, a whole folder with its
            // contents here.
            new TorrentDownloader { Path = sub }.Delete();

            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(sub));
        }

        [Fact]
        public async Task TorrentDownloadsUntilThePayloadStandsInTheFolder()
        {
            server.ChunkSize = 16384;
            server.Delay = 40;
            Directory.CreateDirectory(folder);
            string torrent = Path.Combine(folder, "payload.torrent");
            string seed = server.Url + "files/payload.bin";
            // A minimal bencoded torrent: strings are written as length:text and integers as i...e
            // inside d...e dictionaries, with the seed URL's length worked out so its prefix
            // matches. url-list points at the test server as a web seed, and info gives the
            // payload's length, the name data.bin and 16384-byte pieces.
            File.WriteAllBytes(torrent, Encoding.ASCII.GetBytes(
                "d8:announce20:http://127.0.0.1:1/a8:url-list" + seed.Length + ":" + seed + "4:infod6:lengthi" + server.Body.Length
                + "e4:name8:data.bin12:piece lengthi16384e6:pieces20:" + new string('0', 20) + "ee"));
            var downloader = new TorrentDownloader { FromUrl = torrent, ToFolder = folder };

            Task download = downloader.Start();
            await Until(() => downloader.Percentage > 0);

            await Until(() => download.IsCompleted);
            await download;
            Assert.Equal(States.Complete, downloader.State);
            Assert.Equal("data.bin", downloader.Name);
            Assert.Equal(server.Body, File.ReadAllBytes(Path.Combine(folder, "data.bin")));

            downloader.Delete();
            Assert.False(File.Exists(Path.Combine(folder, "data.bin")));
            // Delete removes only the downloaded payload; the .torrent file the download started
            // from stays.
            Assert.True(File.Exists(torrent));
        }
    }
}
