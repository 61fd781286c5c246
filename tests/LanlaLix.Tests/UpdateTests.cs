/*
 * Checks the update at start-up and the UpdateChecker behind it. The device fetches
 * HUpdate.LocalList.xml from the server, compares it with the list in its cache, and downloads
 * items whose hash differs. An update is applied only when every item arrives with its listed
 * SHA-1, moves into place and stays inside the folder. Otherwise the pages and the local list are
 * left as they were. The later tests call CheckUpdate and DoUpdate directly on a bare folder,
 * without the device.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using net.draleto.HUpdate;
using Xunit;

namespace LanlaLix.Tests
{
    /// <summary>The update from the server at start-up (J13).</summary>
    public class UpdateTests
    {
        const string NewHome = "<title>首页 v2</title>";

        /// <summary>
        /// Upper-case hex of the SHA-1 of the UTF-8 body, the form the item hashes take here.
        /// </summary>
        static string Hash(string body) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(body)));

        /// <summary>
        /// Builds an update list with a version and one Item per (path, hash) pair; each item is
        /// fetched from app/ plus its path, relative to the server's base.
        /// </summary>
        static string List(string version, params (string Path, string Hash)[] items) =>
            $"<UpdateInfo AppName=\"LanlaLix\"><Version>{version}</Version><Description/><HiddenMessage/><ItemList>"
            + string.Concat(items.Select(i => $"<Item path=\"{i.Path}\" url=\"app/{i.Path}\" hash=\"{i.Hash}\" />")) + "</ItemList></UpdateInfo>";

        [Fact]
        public void StartUpAppliesTheServersNewerPages()
        {
            // Version 2 changes index.html and style.css and lists me.html with an empty hash.
            using var site = new Site().With("/app/index.html", "text/html", NewHome).With("/app/style.css", "text/css", "body {}\n")
                .With("/app/HUpdate.LocalList.xml", "text/xml", List("2", ("index.html", Hash(NewHome)), ("style.css", Hash("body {}\n")), ("me.html", "")));
            var data = DeviceRun.NewDataFolder();

            var output = DeviceRun.Run(data);

            Assert.Contains("page: http://localhost:8080/app/index.html 首页 v2", output);
            // The downloaded style.css still gets the status bar line appended.
            Assert.Equal("body {}\n\n:root { --status-bar-height: 1.0rem; }", File.ReadAllText(Path.Combine(data, "cache", "style.css")));
            Assert.Contains("<Version>2</Version>", File.ReadAllText(Path.Combine(data, "cache", "HUpdate.LocalList.xml")));
            // No .hbak backup of the replaced page is left behind.
            Assert.False(File.Exists(Path.Combine(data, "cache", "index.html.hbak")));
            // me.html, listed with an empty hash, is no longer in the cache.
            Assert.False(File.Exists(Path.Combine(data, "cache", "me.html")));
            // Checking again against the same server finds the cache current.
            Assert.Equal(CheckUpdateStatus.NoUpdate, new UpdateChecker().CheckUpdate("http://localhost:8080/app/", "HUpdate.LocalList.xml", Path.Combine(data, "cache")).Status);
        }

        [Fact]
        public void TheSameListABadHashOrAFailedDownloadLeaveThePagesAsTheyAre()
        {
            var data = DeviceRun.NewDataFolder();
            // A first run without a site unpacks the bundle and its list.
            DeviceRun.Run(data);
            var bundled = File.ReadAllText(Path.Combine(data, "cache", "HUpdate.LocalList.xml"));

            using (var site = new Site().With("/app/HUpdate.LocalList.xml", "text/xml", bundled))
            {
                DeviceRun.Run(data);
                // When the same list is served, only the list is fetched; requests under
                // /app/index are left out of this check.
                Assert.Equal(new[] { "/app/HUpdate.LocalList.xml" }, site.Asked.Where(a => !a.StartsWith("/app/index")));
            }
            // The served index.html does not match Hash("other"), so the old home page stays; the
            // trailing newline rules out 首页 v2.
            using (new Site().With("/app/index.html", "text/html", NewHome).With("/app/HUpdate.LocalList.xml", "text/xml", List("2", ("index.html", Hash("other")))))
                Assert.Contains("page: http://localhost:8080/app/index.html 首页\n", DeviceRun.Run(data));
            // me.html is not served, so its download fails and nothing is applied, index.html
            // included.
            using (new Site().With("/app/HUpdate.LocalList.xml", "text/xml", List("3", ("index.html", Hash(NewHome)), ("me.html", Hash("gone")))))
                Assert.Contains("page: http://localhost:8080/app/index.html 首页\n", DeviceRun.Run(data));

            // After all three runs, the local list is still the bundled one.
            Assert.Equal(bundled, File.ReadAllText(Path.Combine(data, "cache", "HUpdate.LocalList.xml")));
        }

        [Fact]
        public void WithoutALocalListEveryFileIsDownloadedWithItsProgress()
        {
            var folder = DeviceRun.NewDataFolder();
            var progress = new ConcurrentQueue<int>();
            using var site = new Site().With("/app/index.html", "text/html", NewHome);

            // Each download address is the base URL plus the item's app/ path. With no local list
            // in the folder every item is fetched, and each step is reported to the callback.
            Assert.True(new UpdateChecker().DoUpdate("http://localhost:8080/", Encoding.UTF8.GetBytes(List("2", ("index.html", Hash(NewHome)))), folder, folder, null, progress.Enqueue));

            Assert.Equal(NewHome, File.ReadAllText(Path.Combine(folder, "index.html")));
            Assert.NotEmpty(progress);
        }

        [Fact]
        public void AFailedMoveKeepsTheOldList()
        {
            var folder = DeviceRun.NewDataFolder();
            var local = List("1", ("index.html", Hash("old")));
            File.WriteAllText(Path.Combine(folder, "HUpdate.LocalList.xml"), local);
            // A directory named images stands where the downloaded file must be moved, so the move
            // fails.
            Directory.CreateDirectory(Path.Combine(folder, "images"));
            using var site = new Site().With("/app/images", "text/html", NewHome);

            // DoUpdate returns false, and the old list must stay in place.
            Assert.False(new UpdateChecker().DoUpdate("http://localhost:8080/", Encoding.UTF8.GetBytes(List("2", ("images", Hash(NewHome)))), folder, folder, null, null));

            Assert.Equal(local, File.ReadAllText(Path.Combine(folder, "HUpdate.LocalList.xml")));
        }

        [Fact]
        public void TheCheckerReportsAMissingListAndADownServerAndRefusesPathsOutsideItsFolder()
        {
            var folder = DeviceRun.NewDataFolder();
            var checker = new UpdateChecker();

            // With no local list in the folder, the check cannot start.
            Assert.Equal(CheckUpdateStatus.LocalListError, checker.CheckUpdate("http://localhost:8080/app/", "HUpdate.LocalList.xml", folder).Status);

            File.WriteAllText(Path.Combine(folder, "HUpdate.LocalList.xml"), List("1", ("index.html", Hash("old"))));
            // With a local list but no Site running, the check reports Error.
            Assert.Equal(CheckUpdateStatus.Error, checker.CheckUpdate("http://localhost:8080/app/", "HUpdate.LocalList.xml", folder).Status);

            // The only item has a path that climbs out of the folder.
            var outside = List("2", ("../outside.html", Hash(NewHome)));
            using var site = new Site().With("/app/../outside.html", "text/html", NewHome).With("/app/HUpdate.LocalList.xml", "text/xml", outside);
            var info = checker.CheckUpdate("http://localhost:8080/app/", "HUpdate.LocalList.xml", folder);
            // The check still reports the update, but DoUpdate refuses it, writes nothing outside
            // the folder and keeps the item out of the local list.
            Assert.Equal(CheckUpdateStatus.HasUpdate, info.Status);
            Assert.False(checker.DoUpdate("http://localhost:8080/", info.RawData, folder, folder, null, null));
            Assert.False(File.Exists(Path.Combine(folder, "..", "outside.html")));
            Assert.DoesNotContain("outside", File.ReadAllText(Path.Combine(folder, "HUpdate.LocalList.xml")));
        }
    }
}
