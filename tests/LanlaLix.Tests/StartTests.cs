/*
 * Checks start-up: the splash screen hands over to the tabs, the bundle is unpacked into the data
 * folder's cache, and the launch flag is saved. It also checks that the tabs switch and that back
 * closes the app. The second run on the same folder shows that unpacking happens only once,
 * because a page edited in the cache is what the next start serves.
 */
using System.IO;
using Xunit;

namespace LanlaLix.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartUpUnpacksTheBundleOnceAndOpensTheTabs()
        {
            var data = DeviceRun.NewDataFolder();

            var output = DeviceRun.Run(data);

            Assert.Contains("activity: started SplashActivity\nactivity: started TabActivity\nactivity: finished SplashActivity", output);
            Assert.Contains("page: http://localhost:8080/app/index.html 首页", output);
            // appLaunch in the shared preferences marks the first launch as done.
            Assert.Contains("<string name=\"appLaunch\">true</string>", File.ReadAllText(Path.Combine(data, "shared_prefs", "LanlaLix.xml")));
            // Unpacking appends the status bar height to style.css.
            Assert.EndsWith("\n:root { --status-bar-height: 1.0rem; }", File.ReadAllText(Path.Combine(data, "cache", "style.css")));
            Assert.True(File.Exists(Path.Combine(data, "cache", "data", "scheme.json")));

            var page = Path.Combine(data, "cache", "index.html");
            // The cached home page is overwritten, and the next start must show the edit, not a
            // fresh copy.
            File.WriteAllText(page, "<title>kept</title>");
            output = DeviceRun.Run(data);

            Assert.Contains("page: http://localhost:8080/app/index.html kept", output);
        }

        [Fact]
        public void TabsSwitchAndBackTwiceClosesTheApp()
        {
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), "screen", "tab 1", "screen", "back", "back");

            // * marks the selected tab, which takes the highlight colour while the others stay
            // grey.
            Assert.Contains("screen: tabs *0 首页 (tab_home.png, #30d1ff/#30d1ff); 1 发现 (tab_find.png, #999999/#999999); 2 我的 (tab_me.png, #999999/#999999)", output);
            Assert.Contains("page: http://localhost:8080/app/find.html 发现", output);
            Assert.Contains("screen: tabs 0 首页 (tab_home.png, #999999/#999999); *1 发现 (tab_find.png, #30d1ff/#30d1ff); 2 我的 (tab_me.png, #999999/#999999)", output);
            Assert.Contains("screen: web view http://localhost:8080/app/find.html '发现'", output);
            // The first back toasts a warning; the second closes the tabs and with them the app.
            Assert.EndsWith("toast: 再按一次退出程序\nactivity: finished TabActivity\nactivity: none left: the app is closed\n", output);
        }
    }
}
