/*
 * Checks sharing and social sign-in through the openShare and loginWith bridge URLs. The device
 * hands these to the sharing and login SDKs and prints the results as wechat:, weibo:, qq: and
 * intent: lines. Share builds one openShare request per target, with the page and image URLs
 * percent-encoded for the query. The topic and login windows offer every target, while the tab
 * page offers only some of them, which the last test checks.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace LanlaLix.Tests
{
    /// <summary>Sharing and signing in through the SDKs (J7, J8).</summary>
    public class SocialTests
    {
        const string S = "http://localhost:8080/app/";
        const string Page = "http%3A%2F%2Flocalhost%3A8080%2Fapp%2Ftopic.html";
        const string Image = "http%3A%2F%2Flocalhost%3A8080%2Fimg%2Fcat.jpg";
        /// <summary>
        /// 1000 bytes counting 0 to 255 and repeating; the thumb and image sizes in the output must
        /// match this length.
        /// </summary>
        static readonly byte[] Cat = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();

        /// <summary>
        /// An empty image argument leaves the image parameter empty, which the device treats as no
        /// image.
        /// </summary>
        static string Share(string target, string image = Image) => $"request {S}openShare?title=T&url={Page}&image={image}&target={target}";

        [Fact]
        public void SharingSendsEachTargetItsMessage()
        {
            using var site = new Site().With("/img/cat.jpg", "image/jpeg", Cat);
            var data = DeviceRun.NewDataFolder();

            // Every target shares the same topic page and the same site image.
            var output = DeviceRun.Run(data, $"tap {S}topic.html", Share("wechat"), Share("moments"), Share("favorite"), Share("weibo"), Share("qq"), Share("qzone"), Share("more"));

            Assert.Contains("wechat: web page to Session: 'T' '分享来自云帆APP' http://localhost:8080/app/topic.html, thumb 1000 bytes", output);
            Assert.Contains("wechat: web page to Timeline: 'T'", output);
            Assert.Contains("wechat: web page to Favorite: 'T'", output);
            Assert.Contains("weibo: share text 'T', web page 'T' '分享来自云帆app' http://localhost:8080/app/topic.html #云帆#, thumb 1000 bytes, image 1000 bytes", output);
            Assert.Contains("qq: shareToQQ {targetUrl=http://localhost:8080/app/topic.html, title=T, summary=分享来自云帆app, imageUrl=http://localhost:8080/img/cat.jpg, req_type=1}", output);
            Assert.Contains("qq: shareToQzone {targetUrl=http://localhost:8080/app/topic.html, title=T, summary=分享来自云帆app, imageUrl=[http://localhost:8080/img/cat.jpg], req_type=1}", output);
            // The more target saves the image into the cache's images folder under a hex name and
            // offers it through the file provider with read permission; the saved copy must equal
            // Cat.
            Assert.Contains("intent: share sheet '分享到...': image/* text http://localhost:8080/app/topic.html, stream content://com.cosplay.la.fileprovider/images/4E0F186A065BD59C110F92E407C7C37C.jpg (GrantReadUriPermission)", output);
            Assert.Equal(Cat, File.ReadAllBytes(Path.Combine(data, "cache", "images", "4E0F186A065BD59C110F92E407C7C37C.jpg")));
        }

        [Fact]
        public void WithoutAnImageTheAppIconIsTheThumbAndOnlyTextIsShared()
        {
            // No Site runs and no image is given.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"tap {S}topic.html", Share("wechat", ""), Share("weibo", ""), Share("more", ""));

            // With no image, the 68-byte app icon is used as the thumb.
            Assert.Contains("wechat: web page to Session: 'T' '分享来自云帆APP' http://localhost:8080/app/topic.html, thumb 68 bytes", output);
            Assert.Contains("#云帆#, thumb 68 bytes, no image", output);
            // Without an image, the share sheet sends text/plain only.
            Assert.Contains("intent: share sheet '分享到...': text/plain text http://localhost:8080/app/topic.html\n", output);
        }

        [Fact]
        public void SigningInAnswersThePage()
        {
            // The first sign-in answers at once; the others wait for allow, deny or cancel.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), $"tap {S}login.html", $"request {S}loginWith?target=wechat",
                $"request {S}loginWith?target=weibo", "allow", $"request {S}loginWith?target=qq", "allow",
                $"request {S}loginWith?target=qq", "deny", $"request {S}loginWith?target=weibo", "cancel");

            // Each successful sign-in calls onExternalLogin in the login page with a 32-digit hex
            // value and its target.
            Assert.Matches(@"js: onExternalLogin\('[0-9a-f]{32}','wechat'\) \(in http://localhost:8080/app/login.html\)", output);
            Assert.Matches(@"weibo: authorize YOUR_WEIBO_APP_ID to https://api.weibo.com/oauth2/default.html[^\n]*\n(.*\n)*?js: onExternalLogin\('[0-9a-f]{32}','weibo'\) \(in http://localhost:8080/app/login.html\)", output);
            Assert.Matches(@"qq: login YOUR_QQ_APP_ID scope get_simple_userinfo[^\n]*\n(.*\n)*?js: onExternalLogin\('[0-9a-f]{32}','qq'\)", output);
            // A denied sign-in toasts access_denied, and a cancelled one calls nothing.
            Assert.Contains("js: toastMessage('access_denied') (in http://localhost:8080/app/login.html)", output);
            // Five parts mean four script calls: three sign-ins and the toast.
            Assert.Equal(5, output.Split("js: ").Length);
        }

        [Fact]
        public void TheTabPageSharesToQQAndSignsInWithWeChatOnly()
        {
            // No window is open, so these requests reach the tab page.
            var output = DeviceRun.Run(DeviceRun.NewDataFolder(), Share("qq", ""), $"request {S}loginWith?target=weibo", $"request {S}loginWith?target=qq", $"request {S}loginWith?target=wechat", "screen");

            // A QQ share still goes out, with an empty imageUrl.
            Assert.Contains("qq: shareToQQ {targetUrl=http://localhost:8080/app/topic.html, title=T, summary=分享来自云帆app, imageUrl=, req_type=1}", output);
            // The tab page ignores sign-in through the other two SDKs.
            Assert.DoesNotContain("weibo:", output);
            Assert.DoesNotContain("qq: login", output);
            Assert.Contains("','wechat') (in http://localhost:8080/app/index.html)", output);
            Assert.Contains("screen: activity TabActivity", output);
        }
    }
}
