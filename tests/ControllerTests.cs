/*
 * Drives the Header and Promo HomeControllers through TestSite, which builds each controller over
 * a mocked request, and checks the JSON or redirect each one answers. The tests cover image
 * uploads resized into the media folder, culture taken from a cookie, the session, a mobile
 * browser or a geo lookup, links and referrers moved to a page's translation, and newsletter
 * sign-ups. xUnit makes a new instance for each test, so every test gets its own TestSite, while
 * the geo listener is static and shared. Actions handed to Controller shape the mocked request,
 * and a plain dictionary stands in for a session where two controllers must share state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using Moq;
using Orchard.Autoroute.Models;
using Orchard.ContentManagement;
using Orchard.Localization.Models;
using Xunit;
using HeaderHome = Riders.Header.Controllers.HomeController;
using PromoHome = Riders.Promo.Controllers.HomeController;

namespace Riders.Tests
{
    public class ControllerTests
    {
        private readonly TestSite _site = new TestSite();

        /// <summary>The geo service that App.config names: US for 1.2.3.4, GB for any other address.</summary>
        private static readonly Lazy<HttpListener> Geo = new Lazy<HttpListener>(() =>
        {
            // Lazy runs this the first time Geo.Value is read and never again, so every test in
            // the process shares the one listener on port 18081.
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18081/");
            listener.Start();
            // The loop serves one request at a time and never ends; IsBackground lets the test
            // process exit while the thread is still blocked in GetContext.
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    var answer = Encoding.ASCII.GetBytes(context.Request.Url.AbsolutePath == "/1.2.3.4" ? "US" : "GB");
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        });

        /// <summary>
        /// Sets up a 400 by 200 PNG named hero.png as the request's first uploaded file; Moq's
        /// recursive setups create the Files collection and the file mock along the way.
        /// </summary>
        private static void PostImage(Mock<HttpRequestBase> request)
        {
            var image = new MemoryStream();
            using (var bitmap = new Bitmap(400, 200)) bitmap.Save(image, ImageFormat.Png);
            // Saving leaves the position at the end of the stream, so it is rewound here and the
            // reader gets the whole image.
            image.Position = 0;
            request.Setup(r => r.Files[0].InputStream).Returns(image);
            request.Setup(r => r.Files[0].ContentLength).Returns((int)image.Length);
            request.Setup(r => r.Files[0].FileName).Returns("hero.png");
        }

        /// <summary>
        /// Asks either module for a 100 by 100 upload into folder; post is handed to
        /// TestSite.Controller to shape the request, and the refusal test passes null for its cases
        /// without a file.
        /// </summary>
        private string Upload(string module, string folder, Action<Mock<HttpRequestBase>> post)
        {
            return TestSite.Json(module == "Promo"
                ? _site.Controller<PromoHome>(post).AsyncUpload(100, 100, folder)
                : _site.Controller<HeaderHome>(post).AsyncUpload(100, 100, folder));
        }

        [Theory]
        [InlineData("Promo", "FileName", "Url")]
        [InlineData("Header", "name", "link")]
        public void Upload_StoresWholeResizedJpeg(string module, string nameKey, string urlKey)
        {
            // The expected 100 by 50 is 400 by 200 scaled by 0.25, the smaller of 100/400 and
            // 100/200, so the 2:1 ratio is kept inside the 100 by 100 box; Promo and Header report
            // the name and URL under different keys, passed in as nameKey and urlKey.
            var json = Upload(module, "Heroes", PostImage);
            // The stored name is read from the JSON instead of predicted; only its _hero.jpg
            // ending is fixed, so a posted PNG must come out named as a JPEG.
            var name = Regex.Match(json, "\"" + nameKey + "\":\"([^\"]+)\"").Groups[1].Value;
            Assert.EndsWith("_hero.jpg", name);
            Assert.Contains("\"" + urlKey + "\":\"http://127.0.0.1:8080/Media/Heroes/" + name + "\"", json);
            // Opening the stored file checks its real format and pixel size, not just its name.
            using (var stored = Image.FromFile(Path.Combine(_site.Media, "Heroes", name)))
            {
                Assert.Equal(ImageFormat.Jpeg, stored.RawFormat);
                Assert.Equal(new Size(100, 50), stored.Size);
            }
        }

        [Theory]
        [InlineData("Promo", "Heroes", false, "input file was null")]
        [InlineData("Promo", "../x", true, "invalid folder")]
        [InlineData("Header", "Heroes", false, "input file was null")]
        [InlineData("Header", "..", true, "invalid folder name")]
        [InlineData("Header", "a/b", true, "invalid folder name")]
        public void Upload_RefusesMissingFileAndBadFolder(string module, string folder, bool withFile, string error)
        {
            // The match starts at rror so that it holds whichever case the key's first letter has.
            Assert.Contains("rror\":\"" + error, Upload(module, folder, withFile ? PostImage : (Action<Mock<HttpRequestBase>>)null));
            // A refused upload must write nothing anywhere under the media root, subfolders
            // included.
            Assert.Empty(Directory.GetFiles(_site.Media, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void CurrentCulture_CookieMobileOrGeoLookup()
        {
            var cookie = new HttpCookie(HeaderHome.CookieName);
            cookie.Values.Add(HeaderHome.CookieValueName, "en-US");
            Assert.Equal("{\"iscookie\":true}", TestSite.Json(_site.Controller<HeaderHome>(r => r.Object.Cookies.Add(cookie)).CurrentCulture()));

            // A mobile browser without a cookie is answered as if it had one, and gets an en-GB
            // cookie, read back here from the controller's response.
            var mobile = _site.Controller<HeaderHome>(r => r.Setup(x => x.Browser.IsMobileDevice).Returns(true));
            Assert.Equal("{\"iscookie\":true}", TestSite.Json(mobile.CurrentCulture()));
            Assert.Equal("en-GB", mobile.Response.Cookies[HeaderHome.CookieName][HeaderHome.CookieValueName]);

            // Reading Geo.Value starts the listener before the lookups below need it.
            Assert.NotNull(Geo.Value);
            Assert.Equal("{\"iscookie\":false,\"culture\":\"en-US\"}", TestSite.Json(_site.Controller<HeaderHome>(
                r => r.Object.ServerVariables["HTTP_X_FORWARDED_FOR"] = "1.2.3.4,10.0.0.1").CurrentCulture()));
            Assert.Equal("{\"iscookie\":false,\"culture\":\"en-GB\"}", TestSite.Json(_site.Controller<HeaderHome>(
                r => r.Object.ServerVariables["REMOTE_ADDR"] = "1.2.3.5").CurrentCulture()));
        }

        [Fact]
        public void SaveSession_LaterCurrentCultureFindsIt()
        {
            // Handing the same dictionary to both controllers makes it a session that outlasts the
            // first request.
            var session = new Dictionary<string, object>();
            Assert.Contains("\"culture\":\"en-US\"", TestSite.Json(_site.Controller<HeaderHome>(null, session).SaveSession("en-US")));
            Assert.Equal("{\"iscookie\":true}", TestSite.Json(_site.Controller<HeaderHome>(null, session).CurrentCulture()));
        }

        /// <summary>
        /// Makes two pages: the en-GB master at about, and its en-US translation at us/about, which
        /// names the master in MasterContentItem; LocalizationService reaches either page from the
        /// other through that master.
        /// </summary>
        private void Translations()
        {
            var gb = _site.NewPage();
            gb.As<AutoroutePart>().Path = "about";
            gb.As<LocalizationPart>().Culture = "en-GB";
            var us = _site.NewPage();
            us.As<AutoroutePart>().Path = "us/about";
            us.As<LocalizationPart>().Culture = "en-US";
            us.As<LocalizationPart>().MasterContentItem = gb;
        }

        [Fact]
        public void SaveCookie_RedirectsToTranslationWhenCultureChanges()
        {
            Translations();
            // The referrer's path /About differs in case from the stored path about, yet the
            // translation is expected to be found.
            Action<Mock<HttpRequestBase>> fromAbout = r => r.Setup(x => x.UrlReferrer).Returns(new Uri("http://localhost/About"));
            var controller = _site.Controller<HeaderHome>(fromAbout);
            Assert.Contains("\"RedirectUrl\":\"http://localhost/us/about\"", TestSite.Json(controller.SaveCookie("en-US")));
            Assert.Equal("en-US", controller.Response.Cookies[HeaderHome.CookieName][HeaderHome.CookieValueName]);
            // No fr-FR page exists, and the answer is expected to keep en-GB and give back the
            // page's own path, relative and without a host.
            Assert.Contains("\"culture\":\"en-GB\",\"RedirectUrl\":\"about\"", TestSite.Json(_site.Controller<HeaderHome>(fromAbout).SaveCookie("fr-FR")));
        }

        [Fact]
        public void TranslateLink_ToCurrentCultureOrSamePath()
        {
            Translations();
            var controller = _site.Controller<HeaderHome>();
            // With TestSite's starting culture, /us/about resolves to its en-GB master; /news
            // matches no page and comes back unchanged.
            Assert.Equal("/about", ((RedirectResult)controller.TranslateLink("/us/about")).Url);
            Assert.Equal("/news", ((RedirectResult)controller.TranslateLink("/news")).Url);
            // CultureManager answers the site culture, so setting it here changes the current
            // culture that the controller sees.
            _site.Site.SiteCulture = "en-US";
            Assert.Equal("/us/about", controller.TranslateLinkUrl("/about"));
        }

        [Fact]
        public void Signup_ListOfTheSiteCultureOrFailure()
        {
            // Each run uses a fresh address, because the list files stay under App_Data between
            // runs and Contains would otherwise pass on a line left by an earlier run.
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            var lists = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "createsend");
            Assert.Contains("\"failed\":false", TestSite.Json(_site.Controller<HeaderHome>().Signup(email)));
            Assert.Contains(email, File.ReadAllText(Path.Combine(lists, "YOUR_CAMPAIGN_MONITOR_LIST_ID.txt")));
            // With en-US as the site culture, the sign-up goes to the US list file.
            _site.Site.SiteCulture = "en-US";
            TestSite.Json(_site.Controller<HeaderHome>().Signup("us" + email));
            Assert.Contains("us" + email, File.ReadAllText(Path.Combine(lists, "YOUR_CAMPAIGN_MONITOR_US_LIST_ID.txt")));
            // nobody is refused with a message that Subscriber does not produce; the address with
            // a trailing newline is refused by Subscriber instead, and its code and message come
            // back joined as 1 : Invalid email address.
            Assert.Equal("{\"failed\":true,\"message\":\"Please enter a valid email address\"}", TestSite.Json(_site.Controller<HeaderHome>().Signup("nobody")));
            Assert.Equal("{\"failed\":true,\"message\":\"1 : Invalid email address\"}", TestSite.Json(_site.Controller<HeaderHome>().Signup(email + "\n")));
        }
    }
}
