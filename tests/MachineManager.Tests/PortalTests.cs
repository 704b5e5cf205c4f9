/*
 * Runs RestWrapper.Client against a PortalServer on a free loopback port, covering login, the "me"
 * and "random" actions, queries with and without archived rows, saving, deleting and refused
 * calls. Through IClassFixture one PortalFixture is built for the whole class, so every test
 * shares one server and its data while logging in with its own Client. The test of a delete
 * without an id uses a bare TestServer instead, so it can count the requests that arrive.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MachineManager.Tests.PortalRecords;
using MachineManager.RestWrapper;
using Portal;
using Xunit;

namespace MachineManager.Tests
{
    public sealed class PortalFixture : IDisposable
    {
        public readonly string Url;
        private readonly PortalServer server;

        public PortalFixture()
        {
            string prefix = TestServer.FreePrefix();
            // Data comes from portal-data.json in the test output folder.
            server = new PortalServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal-data.json"), ".", prefix);
            server.Start();
            Url = prefix + "api";
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    /// <summary>
    /// RestWrapper.Client against the portal's stand-in.
    /// </summary>
    public class PortalTests : IClassFixture<PortalFixture>
    {
        private readonly string url;

        public PortalTests(PortalFixture portal)
        {
            url = portal.Url;
        }

        /// <summary>
        /// Fails the calling test at once if login is refused, so later assertions never run on an
        /// anonymous client.
        /// </summary>
        private async Task<Client> LoggedIn(string name = "alice", string password = "alice-pass")
        {
            var client = new Client(url);
            Assert.True(await client.Login(name, password));
            return client;
        }

        [Fact]
        public async Task LoginThenMeGivesThatUser()
        {
            var client = await LoggedIn();

            Users me = await client.Action<Users>("me");

            Assert.Equal("alice", me.name);
            Assert.Equal("alice", me.samba_share_name);
            Assert.Equal(new DateTime(2027, 12, 31), me.active_until);
        }

        [Fact]
        public async Task LoginWithAWrongPasswordIsRefused()
        {
            Assert.False(await new Client(url).Login("alice", "wrong"));
        }

        [Fact]
        public async Task QueryShowsArchivedRowsOnlyWhenAskedAndClearDropsWhatWasHeld()
        {
            var client = await LoggedIn();
            var countries = new ObservableCollection<Countries> { new Countries { name = "Held" } };

            // clear: true empties the collection first, which removes the preloaded "Held" item;
            // archived rows are left out unless asked for.
            await client.Query(countries, clear: true);
            Assert.Equal(new[] { "United States", "Germany" }, countries.Select(c => c.name));
            Assert.Equal("en-US", countries[0].Language.code_long);

            await client.Query(countries, clear: true, showArchived: true);
            Assert.Equal(new[] { "United States", "Germany", "Holy See" }, countries.Select(c => c.name));

            await client.Query(countries);
            // Without clear the two unarchived rows are appended to the three already held: 3 + 2
            // = 5.
            Assert.Equal(5, countries.Count);
        }

        [Fact]
        public async Task RandomMachineIsSavedChangedFoundAndDeleted()
        {
            var client = await LoggedIn();

            Machines machine = await client.Action<Machines>("random");
            // An id of 0 marks an unsaved machine, so the first Save creates it and the second,
            // carrying the returned id, updates the same row.
            Assert.Equal(0, machine.id);
            Assert.NotEqual(0, machine.country_id);

            Machines created = await client.Save(machine);
            Assert.True(created.id > 1);
            created.name = "Renamed";
            Machines updated = await client.Save(created);
            Assert.Equal(created.id, updated.id);

            var mine = await client.Query<Machines>();
            Machines found = mine.Single(m => m.id == created.id);
            Assert.Equal("Renamed", found.name);
            Assert.Equal(created.country_id, found.Country.id);
            Assert.Equal("Nature", found.Wallpaper.WallpaperPack.name);

            Assert.True(await client.Delete(found));
            Assert.DoesNotContain(await client.Query<Machines>(), m => m.id == created.id);
        }

        [Fact]
        public async Task DeleteWithoutAnIdMakesNoCall()
        {
            using (var server = new TestServer())
            {
                // Client returns false for id 0 before sending anything, so the server counts no
                // requests.
                Assert.False(await new Client(server.Url).Delete(new Machines()));
                Assert.Equal(0, server.Requests);
            }
        }

        [Fact]
        public async Task RefusedCallsThrowWithTheStatus()
        {
            var anonymous = new Client(url);
            // A failed status becomes a plain Exception whose message carries the status name.
            var error = await Assert.ThrowsAsync<Exception>(() => anonymous.Action<Users>("me"));
            Assert.Contains("Unauthorized", error.Message);

            var alice = await LoggedIn();
            error = await Assert.ThrowsAsync<Exception>(() => alice.Get<Machines>(1));
            Assert.Contains("NotFound", error.Message);
            // A refused delete returns false instead of throwing, unlike Action and Get.
            Assert.False(await alice.Delete(new Machines { id = 1 }));
        }
    }
}
