/*
 * Checks where a tapped link goes: a new window for another page of the host, a bundle rule that
 * maps a path to an app page, the browser for other sites, the sign-in SDK for its connect link,
 * and the error page when a load fails. Query flags such as nav, target and refresh choose how a
 * window opens or closes. back and goBack close windows. The tests read the order of activity:,
 * page:, js: and screen: lines, so the asserted strings include the newlines between them.
 */
using System.Linq;
using Xunit;

namespace LanlaLix.Tests
{
    /// <summary>Links, windows, the bundle's rules and going back (J6).</summary>
    public class NavigationTests
    {
        const string S = "http://localhost:8080/app/";

        [Fact]
        public void LinksOpenWindowsFollowTheRulesAndLeaveForOtherApps()
        {
            using var site = new Site().With("/remote.html", "text/html", "<title>Remote page</title>");

            // The remote page opens a window. Tapping /topic/7 there finishes that window and
            // opens topic.html?id=7 instead, and back closes that window.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), "tap http://localhost:8080/remote.html", "screen", "nav",
                "tap http://localhost:8080/topic/7", "back", "tab 1", "tap https://example.org/x", "tap https://open.weixin.qq.com/connect/qrconnect?appid=wx");

            Assert.Contains("activity: started MainActivity http://localhost:8080/remote.html\npage: http://localhost:8080/remote.html Remote page\n", output);
            Assert.Contains("screen: toolbar shown: title 'Remote page', colour default, logo logo.png, navigation ic_arrow_back_black_24dp.png, no button", output);
            Assert.Contains("activity: finished MainActivity\nactivity: started MainActivity http://localhost:8080/app/topic.html?id=7\npage: http://localhost:8080/app/topic.html?id=7 话题\nactivity: finished MainActivity\n", output);
            // Switching to tab 1 runs the bundle's injected script in find.html.
            Assert.Contains("js: document.body.classList.add('injected'); (in http://localhost:8080/app/find.html)", output);
            Assert.Contains("intent: browser https://example.org/x", output);
            // The connect link is never loaded as a page; it starts an SDK authorisation with the
            // userinfo scope.
            Assert.Contains("wechat: SendAuth scope snsapi_userinfo state com.cosplay.la", output);
        }

        [Fact]
        public void AFailedPageLoadShowsTheErrorPage()
        {
            // No Site runs, so the remote load fails and the window shows the bundle's error page
            // with the failed URL escaped in its query.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), "tap http://localhost:8080/remote.html", "screen");

            Assert.Contains("page: http://localhost:8080/app/error.html?url=http%3A%2F%2Flocalhost%3A8080%2Fremote.html 出错了", output);
            Assert.Contains("screen: toolbar shown: title '出错了'", output);
        }

        [Fact]
        public void RedirectsTakeTheBranchOfTheirLink()
        {
            using var site = new Site().With("/remote.html", "text/html", "<title>Remote page</title>").With("/news.html", "text/html", "<title>News</title>");

            // nav=no and target=pop open windows without a toolbar, and target=pop slides in from
            // the bottom. A bridge URL such as setTitle is handled and never loaded as a page.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"tap {S}topic.html?nav=no", "screen", $"tap {S}setTitle?title=Set", "back",
                $"tap {S}topic.html?target=pop", "screen", "back", "tap http://localhost:8080/remote.html", $"tap {S}login", "back",
                "tap http://localhost:8080/news.html?target=self", "screen", "tap http://localhost:8080/img/cat.png");

            var lines = output.Split('\n');
            Assert.Contains("screen: toolbar hidden", lines.SkipWhile(l => !l.Contains("topic.html?nav=no 话题")).Take(3));
            Assert.Contains("screen: toolbar hidden", lines.SkipWhile(l => !l.Contains("topic.html?target=pop 话题")).Take(3));
            Assert.DoesNotContain("page: http://localhost:8080/app/setTitle", output);
            Assert.Contains("activity: started MainActivity http://localhost:8080/app/topic.html?target=pop (animated: slide_bottom_in)", output);
            // login opens in its own window even when it is tapped from a remote page.
            Assert.Contains("activity: started MainActivity http://localhost:8080/app/login\npage: http://localhost:8080/app/login 登录", output);
            // target=self loads the news page in the same web view instead of a new window.
            Assert.Contains("screen: web view http://localhost:8080/news.html?target=self 'News'", output);
            // The remote page is opened only once.
            Assert.Single(lines, l => l.StartsWith("activity: started MainActivity http://localhost:8080/remote.html"));
            // Tapping an image ends the run with the storage permission request.
            Assert.EndsWith("permission: MainActivity asks android.permission.WRITE_EXTERNAL_STORAGE, android.permission.READ_EXTERNAL_STORAGE (666)\n", output);
        }

        [Fact]
        public void GoingBackClosesTheWindowAndReloadsOnlyWhenAsked()
        {
            // goBack closes the window. When the link that opened it had refresh=true,
            // goBack?js=done() runs done() in the me page and then reloads that page.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"tap {S}topic.html?id=3", $"tap {S}goBack", "tab 2",
                $"tap {S}topic.html?refresh=true", $"tap {S}goBack?js=done()", "tap http://localhost:8080/topic/7", "tap http://localhost:8080/topic/7", "back", "screen");

            Assert.Contains("page: http://localhost:8080/app/topic.html?id=3 话题\nactivity: finished MainActivity\npage: http://localhost:8080/app/me.html 我的\nactivity: started", output);
            Assert.Contains("activity: finished MainActivity\njs: done() (in http://localhost:8080/app/me.html)\npage: http://localhost:8080/app/me.html 我的\n", output);
            // The final back closes the last window and leaves TabActivity on screen.
            Assert.Contains("activity: finished MainActivity\nscreen: activity TabActivity", output);
        }
    }
}
