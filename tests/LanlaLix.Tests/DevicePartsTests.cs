/*
 * Checks the device services that pages reach: saving an image after a storage permission and a
 * confirm dialog, the QR scanner, the file chooser, location and the on-screen keyboard. Commands
 * such as allow, deny, dialog, pick, cancel, location and keyboard play the user's or the system's
 * answer to whatever the previous command started, so their order within each run matters. Output
 * lines are matched by their prefix, such as permission:, download:, chooser: or screen:.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace LanlaLix.Tests
{
    /// <summary>Saving images, the scanner, the file chooser, location and the keyboard (J9-J12, J14).</summary>
    public class DevicePartsTests
    {
        const string S = "http://localhost:8080/app/";
        /// <summary>
        /// 600 bytes of i*7 wrapped to a byte; for example, i=40 gives 280, which is stored as 24.
        /// The saved file must equal these bytes one for one.
        /// </summary>
        static readonly byte[] Cat = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();

        [Fact]
        public void AnImageIsSavedIntoDownloadsAndTheGalleryOnceStorageIsAllowed()
        {
            using var site = new Site().With("/img/cat.jpg", "image/jpeg", Cat);
            var data = DeviceRun.NewDataFolder();

            // The first tap only asks for storage. After allow, the second tap shows the save
            // dialog. The last tap asks for an image that the site does not have.
            var output = DeviceRun.Run(data, "tap http://localhost:8080/img/cat.jpg", "allow", "tap http://localhost:8080/img/cat.jpg", "dialog 好的",
                "tap http://localhost:8080/img/gone.jpg", "dialog 好的");

            Assert.Contains("permission: TabActivity asks android.permission.WRITE_EXTERNAL_STORAGE, android.permission.READ_EXTERNAL_STORAGE (666)", output);
            Assert.Contains("dialog: 保存图片 | 将这张照片保存到相册？ | [好的] [取消]\ndownload: http://localhost:8080/img/cat.jpg saved as cat.jpg\ngallery: added cat.jpg 'cat.jpg'\ntoast: 图片已保存到相册\n", output);
            Assert.Equal(Cat, File.ReadAllBytes(Path.Combine(data, "storage", "Download", "cat.jpg")));
            // The missing image ends the run with the status error for the site's 404.
            Assert.EndsWith("download: http://localhost:8080/img/gone.jpg failed: Response status code does not indicate success: 404 (Not Found).\n", output);
        }

        [Fact]
        public void SavingWaitsForPermissionAndTheUsersYes()
        {
            using var site = new Site().With("/img/cat.jpg", "image/jpeg", Cat);

            // Each download gives a URL and a MIME type. The first is denied, the second allowed,
            // the third cancelled at the dialog, and the last one is not an image.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"tap {S}topic.html", "download http://localhost:8080/img/cat.jpg image/jpeg", "deny",
                "download http://localhost:8080/img/cat.jpg image/jpeg", "allow", "download http://localhost:8080/img/cat.jpg image/jpeg", "dialog 取消",
                "download http://localhost:8080/page.html text/html");

            // Three parts mean two permission prompts, one for each attempt made before storage
            // was allowed.
            Assert.Equal(3, output.Split("permission: MainActivity asks").Length);
            Assert.Single(output.Split('\n'), l => l.StartsWith("dialog: 保存图片"));
            // None of the attempts may start a download.
            Assert.DoesNotContain("download:", output);
        }

        [Fact]
        public void TheScannerOpensHostUrlsAndToastsOtherText()
        {
            // Each scan feeds one PGM frame to the open scanner; the first text contains an
            // apostrophe so that its escaping is checked.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"request {S}scanner", "scan " + DeviceRun.QrFrame("it's text"),
                $"request {S}scanner", "scan " + DeviceRun.QrFrame(S + "topic.html?id=9"));

            Assert.Contains("scanner: camera open [退出] [开灯]", output);
            // Text that is not a URL of the host closes the camera and is toasted in the tab page,
            // with the apostrophe escaped.
            Assert.Contains("scanner: camera closed\njs: toastMessage('未识别数据: it\\'s text') (in http://localhost:8080/app/index.html)", output);
            Assert.Contains("scanner: camera closed\nactivity: started MainActivity http://localhost:8080/app/topic.html?id=9\npage: http://localhost:8080/app/topic.html?id=9 话题", output);
        }

        [Fact]
        public void ThePickedFileReachesThePageFromATabAndFromAWindow()
        {
            // Each choose opens the picker, and cancel must still answer the page's file input,
            // with nothing, before the next choose.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), "choose", "cancel", "choose", "pick /tmp/a.png", $"tap {S}topic.html", "choose", "cancel", "choose", "pick /tmp/b.png");

            // Five parts mean four pickers: two from the tab and two from the topic window.
            Assert.Equal(5, output.Split("intent: file picker image/*").Length);
            Assert.Contains("chooser: the page's file input got nothing\nintent: file picker image/*\nchooser: the page's file input got [file:///tmp/a.png]\n", output);
            Assert.Contains("chooser: the page's file input got nothing\nintent: file picker image/*\nchooser: the page's file input got [file:///tmp/b.png]\n", output);
            Assert.Equal(5, output.Split("chooser:").Length);
        }

        [Fact]
        public void TheLocationNeedsPermissionAndAFix()
        {
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"request {S}getLocation", "allow", $"request {S}getLocation",
                "location 31.25 121.5", $"request {S}getLocation", "location 30.5 120.25 network", $"request {S}getLocation");

            // Keeps what follows the '] ' that closes each answer's header list, so an empty
            // answer becomes an empty string.
            var answers = output.Split('\n').Where(l => l.StartsWith("request:")).Select(l => l.Substring(l.IndexOf(']') + 2)).ToArray();
            // The first request, made before permission, and the second, made before any fix,
            // answer empty; a GPS fix and a network fix are both answered.
            Assert.Equal(new[] { "", "", "{\"lat\":31.25,\"long\":121.5}", "{\"lat\":30.5,\"long\":120.25}" }, answers);
            Assert.Contains("permission: TabActivity asks android.permission.ACCESS_FINE_LOCATION (666)\n", output);
            // The tab page is told through updateGeoInfo().
            Assert.Contains("js: updateGeoInfo() (in http://localhost:8080/app/index.html)", output);
        }

        [Fact]
        public void TheLocationIsValidJsonInACommaCulture()
        {
            // de_DE writes decimals with a comma, yet the JSON must still show 31.25 and 121.5
            // with dots.
            var output = DeviceRun.RunInCulture("de_DE.UTF-8", DeviceRun.NewDataFolder(), $"tap {S}topic.html", $"request {S}getLocation", "allow", "location 31.25 121.5", $"request {S}getLocation");

            Assert.EndsWith("] {\"lat\":31.25,\"long\":121.5}\n", output);
        }

        [Fact]
        public void TheKeyboardShrinksTheWebViewToTheVisibleArea()
        {
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), "keyboard 800", "screen", "keyboard 0", "screen",
                $"tap {S}topic.html", "keyboard 800", "screen", "keyboard 0", "screen", $"request {S}hideNavigation", "keyboard 700", "screen");

            // Takes the second comma-separated field of each web view line, which is its height.
            var heights = output.Split('\n').Where(l => l.StartsWith("screen: web view")).Select(l => l.Split(", ")[1]).ToArray();
            // In the tab each shrunk height plus the keyboard gives 1776 (976+800), and it does
            // again after hideNavigation (1076+700). In the window with its toolbar, 736 is 1536
            // minus 800. Keyboard 0 restores 1669 and 1536.
            Assert.Equal(new[] { "height 976", "height 1669", "height 736", "height 1536", "height 1076" }, heights);
        }
    }
}
