/*
 * Drives the device through its request command, which asks the app's web view for a URL under the
 * local app address, and checks the printed answer. The answers cover cached bundle files, a
 * network fallback, an api_proxy path passed on to the site, and bridge URLs that either return a
 * value or change the window. Each test starts a fresh device on a new data folder. A Site runs
 * only where a page or an API must come from the network.
 */
using System.IO;
using Xunit;

namespace LanlaLix.Tests
{
    /// <summary>Local pages, proxies, bridge views and bridge methods (J3, J4, J5).</summary>
    public class BridgeTests
    {
        /// <summary>
        /// Every URL here sits under this prefix, the address at which the bundle's pages are
        /// served from the local cache.
        /// </summary>
        const string S = "http://localhost:8080/app/";

        [Fact]
        public void LocalPagesComeFromTheCacheAndTheRestFromTheNetwork()
        {
            // missing.html is not in the bundle, so its body must come from this site; the API
            // file sits at the path the api_proxy request is sent to.
            using var site = new Site().With("/app/missing.html", "text/html", "from the network").With("/api/hello.json", "application/json", "{\"hello\":1}");

            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"request {S}style.css", $"request {S}missing.html", $"request {S}api_proxy/hello.json");

            // A cached file is answered with its type, its headers in brackets and then its body.
            Assert.Contains("request: text/css [Cache-Control: max-age=0, private, must-revalidate, Content-Length: 202] body {", output);
            Assert.Contains("request: text/html from the network", output);
            Assert.Matches("request: application/json \\[Cache-Control: .*\\] \\{\"hello\":1\\}", output);
            // Asked shows that the proxy request really reached the site, under /api/ and not
            // under /app/api_proxy/.
            Assert.Contains("/api/hello.json", site.Asked);
        }

        [Fact]
        public void CachedFilesGetTheMimeTypeOfTheirExtension()
        {
            // No site runs, so every answer must come from the cache; each expected type follows
            // the file's extension, and .json is answered as text/plain.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"request {S}js/app.js", $"request {S}images/tab_me.png", $"request {S}data/config.json", $"request {S}menu.html");

            Assert.Contains("request: text/javascript [", output);
            Assert.Contains("request: image/png [", output);
            Assert.Contains("request: text/plain [", output);
            Assert.Contains("request: text/html [", output);
        }

        [Fact]
        public void BridgeViewsAnswerThePage()
        {
            var data = DeviceRun.NewDataFolder();
            // One run saves the value and the next run on the same data folder reads it, so the
            // value must persist between runs.
            DeviceRun.Run(data, $"request {S}setValueForKey?value=v1&key=k1");

            var output = DeviceRun.Run(data, $"request {S}model", $"request {S}version", $"request {S}getValueForKey?key=k1", $"request {S}isWeChatInstalled",
                $"request {S}login", $"request {S}guide", $"request {S}home", $"request {S}menu");

            // The second run prints four start-up lines before its first answer, so answers[i] is
            // the answer to the i-th request.
            var answers = output.Split('\n')[4..];
            Assert.EndsWith("] StandIn Phone", answers[0]);
            Assert.EndsWith("] 1.0", answers[1]);
            Assert.EndsWith("] v1", answers[2]);
            Assert.EndsWith("] true", answers[3]);
            // login, guide, home and menu answer with whole pages, which are checked by their
            // titles.
            Assert.Contains("<title>登录</title>", answers[4]);
            Assert.Contains("<title>登录</title>", answers[5]);
            Assert.Contains("<title>首页</title>", answers[6]);
            Assert.Contains("<title>菜单</title>", answers[7]);
        }

        [Fact]
        public void BridgeMethodsChangeTheWindow()
        {
            // With Cookie set, the site sets session=1 on every response, and the window's screen
            // line then reports that cookie.
            using var site = new Site { Cookie = "session=1" }.With("/news.html", "text/html", "<title>News</title>");

            // The tap opens topic.html in a window, and the later bridge requests change that
            // window; each screen command prints the window's state between steps.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"tap {S}topic.html?id=1", $"request {S}setTitle?title=Hello",
                $"request {S}showButton?name=Share&icon=images/tab_me.png&action=shareContent()", "screen", "button", $"request {S}hideButton",
                $"request {S}setNavigationColor?color=%23ff0000", $"request {S}hideNavigation", $"request {S}unlockRotate", "screen",
                $"request {S}showNavigation", $"request {S}resetRotate", $"request {S}showMessage?message=Hi&title=T", "dialog OK",
                $"request {S}open?url={S}me.html", $"request {S}refresh", $"request {S}finishLoading", "screen",
                $"request {S}open?url=http://localhost:8080/news.html", "screen", $"request {S}logout", "screen");

            Assert.Contains("screen: toolbar shown: title 'Hello', colour default, logo logo.png, navigation ic_arrow_back_black_24dp.png, button 'Share' icon tab_me.png", output);
            // The button's action runs as script in the page that set the button.
            Assert.Contains("js: shareContent() (in http://localhost:8080/app/topic.html?id=1)", output);
            // After setNavigationColor, hideNavigation and unlockRotate, both bars and the root
            // take the colour, the toolbar is hidden and the orientation follows the sensor.
            Assert.Contains("screen: activity MainActivity, orientation Sensor, flags DrawsSystemBarBackgrounds, status bar #ff0000, navigation bar #ff0000\nscreen: toolbar hidden\nscreen: root colour #ff0000", output);
            Assert.Contains("dialog: T | Hi | [OK]", output);
            // Splitting into three parts means the me.html page line appears exactly twice, after
            // open and again after refresh.
            Assert.Equal(3, output.Split("page: http://localhost:8080/app/me.html 我的").Length);
            Assert.Contains("screen: activity MainActivity, orientation Portrait, flags LayoutNoLimits, DrawsSystemBarBackgrounds, status bar #ff0000, navigation bar #ff0000\nscreen: toolbar shown: title '我的', colour #ff0000, logo logo.png, navigation ic_arrow_back_black_24dp.png, no button", output);
            Assert.Contains("screen: progress Gone", output);
            // The news page is shown first with the site's cookie, and after logout again with no
            // cookies and the progress bar gone.
            Assert.Contains("'News', height 1536, cookies session=1\n", output);
            Assert.EndsWith("'News', height 1536, cookies none\nscreen: progress Gone\n", output);
        }

        [Fact]
        public void ABadNavigationColourGivesBlack()
        {
            // A colour that cannot be parsed falls back to #000000 for both bars and for the
            // toolbar.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"tap {S}topic.html", $"request {S}setNavigationColor?color=blue-ish", "screen");

            Assert.Contains("status bar #000000, navigation bar #000000\nscreen: toolbar shown: title '话题', colour #000000", output);
        }
    }
}
