/*
 * Serves the AJAX and redirect endpoints behind a themed site header. It uploads and resizes
 * images into a media folder, chooses between en-GB and en-US, translates links to their localized
 * routes and signs up newsletter subscribers. Culture choice starts in CurrentCulture, which
 * either reports that a preference already exists or asks a geo-IP service for a suggestion. The
 * client then stores the chosen code through SaveCookie or SaveSession, and SaveCookie also builds
 * a redirect to the referring page's translation via LocalisedUrl. LocalisedUrl, TranslateLink and
 * TranslateLinkUrl share one pattern: find the autoroute for a path, find its localized sibling,
 * then URL-encode the path while keeping its slashes.
 */
namespace Riders.Header.Controllers
{
    using System;
    using ImageResizer;
    using Orchard;
    using Orchard.Autoroute.Models;
    using Orchard.ContentManagement;
    using Orchard.Data;
    using Orchard.Localization;
    using Orchard.Localization.Services;
    using Orchard.Media.Models;
    using System.Linq;
    using Orchard.Media.Services;
    using System.Web;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Configuration;
    using Orchard.Themes;
    using System.Web.Mvc;

    [Themed]
    public class HomeController : Controller
    {
        /// <summary>
        /// Default geo-IP lookup base. CurrentCulture appends the client IP directly after it, so
        /// it must end with a slash.
        /// </summary>
        public const string ServiceUrl = "http://api.wipmania.com/";
        /// <summary>
        /// The cookie that holds the chosen culture code under CookieValueName; that same key name
        /// is also used as the session key in CurrentCulture and SaveSession.
        /// </summary>
        public const string CookieName = "Riders-Location-Cookie";
        public const string CookieValueName = "location-code";
        /// <summary>
        /// Signup adds addresses to this list when the current culture is en-GB, and to ListUsId
        /// when it is en-US.
        /// </summary>
        private const string ListId = "YOUR_CAMPAIGN_MONITOR_LIST_ID";
        private const string ListUsId = "YOUR_CAMPAIGN_MONITOR_US_LIST_ID";

        private readonly IMediaService _mediaService;
        private readonly ICultureSelector _cultureSelector;
        private readonly ICultureManager _cultureManager;
        private readonly ILocalizationService _localizationService;
        private readonly Riders.Local.Services.ILocalizableContentService _localizableContentService;

        /// <summary>
        /// Base prefixed to uploaded-file links in AsyncUpload, read from app settings once per
        /// controller instance; if the setting is absent, the link starts with "/".
        /// </summary>
        private readonly string _root = ConfigurationManager.AppSettings["AWS_CND"];
        /// <summary>
        /// Falls back to ServiceUrl when no GEO_IP_URL setting exists.
        /// </summary>
        private readonly string _serviceUrl = ConfigurationManager.AppSettings["GEO_IP_URL"] ?? ServiceUrl;

        public HomeController(IOrchardServices services, IMediaService mediaService, ICultureSelector cultureSelector, ICultureManager cultureManager, ILocalizationService localizationService, Riders.Local.Services.ILocalizableContentService localizableContentService)
        {
            this._mediaService = mediaService;
            _cultureSelector = cultureSelector;
            _cultureManager = cultureManager;
            _localizationService = localizationService;
            _localizableContentService = localizableContentService;

            Services = services;
            T = NullLocalizer.Instance;
        }

        public Localizer T { get; set; }
        public IOrchardServices Services { get; set; }

        [HttpPost]
        public JsonResult AsyncUpload(int initialUploadHeight, int initialUploadWidth, string folder)
        {
            try
            {
                var file = Request.Files[0];
                // An empty upload is treated like a missing one; its message ends up in the JSON
                // error field.
                if (file == null || file.ContentLength <= 0) throw new NullReferenceException("input file was null");

                // Rejects names that are empty or dot segments, or that contain characters invalid
                // in a file name (such as path separators), so the folder stays a single name.
                if (string.IsNullOrEmpty(folder) || folder == "." || folder == ".." ||
                    folder.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    throw new ArgumentException("invalid folder name");
                }

                // The GUID prefix keeps names unique when two uploads share a file name, and the
                // extension is always .jpg because of the re-encode below: "photo.png" becomes
                // "<guid>_photo.jpg".
                var mediaFileName = string.Format("{0}_{1}.jpg", Guid.NewGuid().ToString(), Path.GetFileNameWithoutExtension(file.FileName));

                var output = new MemoryStream();

                string settings = string.Format("width={0};height={1};format=jpg;mode=max", initialUploadWidth, initialUploadHeight);

                // Both the lookup and CreateFolder pass null as the parent, so the folder is
                // matched and created at the same level.
                if (
                   !_mediaService.GetMediaFolders(null).ToList().Any(fl => fl.Name == folder))
                {
                    _mediaService.CreateFolder(null, folder);
                }

                var resizeSettings = new ResizeSettings(settings);
                var imageJob = new ImageJob(file.InputStream, output, resizeSettings);
                imageJob.Build();
                // Rewinds the stream the job wrote into; without this the upload would read from
                // the end and store nothing.
                output.Position = 0;

                _mediaService.UploadMediaFile(folder, mediaFileName, output, false);

                return Json(new
                                {
                                    name = mediaFileName,
                                    link = Url.Content(string.Format("{0}/{1}/{2}", _root, folder, mediaFileName)),
                                    linkTo = string.Format("/{0}/{1}", folder, mediaFileName)
                                });
            }
            catch (Exception ex)
            {
                // Any failure, including resize errors, returns only the message, so the client
                // must check for an error property.
                return Json(new { error = ex.Message });
            }
        }

        [HttpPost]
        public JsonResult CurrentCulture()
        {
            var cookie = Request.Cookies[CookieName];

            if (cookie != null && !string.IsNullOrEmpty(cookie.Values[CookieValueName]))
            {
                return Json (new  {iscookie = true});
            }
            else
            {
                // Mobile browsers get an en-GB cookie for a year with no geo lookup, so later
                // calls stop at the cookie check.
                if (Request.Browser.IsMobileDevice)
                {
                    var c = new HttpCookie(CookieName);
                    c.Values.Add(CookieValueName, "en-GB");
                    c.Expires = DateTime.Now.AddYears(1);
                    Response.Cookies.Add(c);
                    return Json(new {iscookie = true});
                }

                if (HttpContext.Session != null){
                     object sessionCulture = HttpContext.Session[CookieValueName];
                    if (sessionCulture != null)
                    {
                        return Json (new  {iscookie = true});
                    }
                }

                // The geo service is called synchronously, with the client IP as the path and the
                // current request URL as the query string. A failed request throws out of this
                // action, which has no catch.
                var ip = GetIpAddress(HttpContext);
                var requestUrl = string.Format("{0}{1}?{2}", _serviceUrl, ip, Request.Url);
                var geoRequest = System.Net.WebRequest.Create(requestUrl);
                var geoResponse = geoRequest.GetResponse();
                var culture = "en-GB";
                string country;
                using (var reader = new StreamReader(geoResponse.GetResponseStream()))
                {
                    // The body is read as a country code; only an exact "US" after trimming
                    // selects en-US, and anything else, including an empty body, stays en-GB.
                    country = reader.ReadToEnd().Trim();
                }
                if (country == "US")
                {
                    culture = "en-US";
                }

                return Json(new { iscookie = false, culture = culture});
            }
        }

        /// <summary>
        /// Prefers the first entry of X-Forwarded-For, so a header of "a,b" gives "a", and falls
        /// back to REMOTE_ADDR when the header is absent or empty.
        /// </summary>
        public static string GetIpAddress(HttpContextBase context)
        {
            string ip = context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (!string.IsNullOrEmpty(ip))
            {
                string[] ipRange = ip.Split(',');
                if (ipRange.Length > 0)
                {
                    return ipRange[0];
                }
            }
            return context.Request.ServerVariables["REMOTE_ADDR"];
        }

        [HttpPost]
        public JsonResult SaveCookie(string culture)
        {
            try
            {
                var cultureCode = "en-GB";
                if (culture == "en-US")
                {
                    cultureCode = "en-US";
                }

                // When the culture is unchanged, the target is the decoded, app-relative referrer
                // path; when it changes, LocalisedUrl gives an absolute URL built on the site base
                // URL.
                var redirectUrl = GetReturnUrl(Services.WorkContext.HttpContext.Request);
                if (_cultureManager.GetCurrentCulture(HttpContext) != cultureCode)
                {
                    redirectUrl = LocalisedUrl(cultureCode);
                }

                var c = new HttpCookie(CookieName);
                c.Values.Add(CookieValueName, cultureCode);
                c.Expires = DateTime.Now.AddYears(1);
                Response.Cookies.Add(c);

                return Json(new { result = true, culture = cultureCode, RedirectUrl = redirectUrl });
            }
            catch (Exception ex)
            {
                // The whole exception object is serialized into message, not just its text.
                return Json(new { result = false, message = ex });
            }
        }

        /// <summary>
        /// Returns the referrer's path relative to the application, URL-decoded, or an empty string
        /// when there is no referrer.
        /// </summary>
        static string GetReturnUrl(HttpRequestBase request)
        {
            if (request.UrlReferrer == null) return string.Empty;
            var returnUrl = request.UrlReferrer == null
                                ? string.Empty
                                : GetAppRelativePath(
                                    request.UrlReferrer.AbsolutePath, request);
            // decode the returnUrl as older browsers did not automatically decode the Request.UrlReferrer  
            return System.Web.HttpUtility.UrlDecode(returnUrl);
        }

        /// <summary>
        /// Lower-cases the path and strips the application path from it. On a root site "/About"
        /// becomes "about"; with an application at "/shop", "/Shop/Items" becomes "items". A null
        /// ApplicationPath gives an empty string.
        /// </summary>
        public static string GetAppRelativePath(string logicalPath, HttpRequestBase request)
        {
            if (request.ApplicationPath == null) return string.Empty;

            logicalPath = logicalPath.ToLower();
            var applicationPath = request.ApplicationPath.ToLower();
            if (applicationPath != "/") //not a root site
            {
                applicationPath = applicationPath + "/";
            }
            else
            {
                return logicalPath.Substring(1);
            }
            return logicalPath.Replace(applicationPath, "");
        }

        /// <summary>
        /// Maps the referring page to the route of its translation in cultureName when both a route
        /// and a translation exist, and otherwise keeps the referrer path, then joins the result to
        /// the site base URL.
        /// </summary>
        public string LocalisedUrl(string cultureName)
        {
            if (string.IsNullOrEmpty(cultureName))
            {
                throw new ArgumentNullException(cultureName);
            }

            string path = GetReturnUrl(Services.WorkContext.HttpContext.Request);

            AutoroutePart localisedRoute;
            if (_localizableContentService.TryGetRouteForUrl(path, out localisedRoute))
            {
                if (_localizableContentService.TryFindLocalizedRoute(localisedRoute.ContentItem, cultureName, out localisedRoute))
                {
                    path = localisedRoute.Path;
                }
            }

            // Url.Encode turns slashes into lowercase "%2f", so restoring them keeps the path
            // segments while other reserved characters stay escaped.
            path = Url.Encode(path);
            path = path.Replace("%2f", "/");

            return Services.WorkContext.CurrentSite.BaseUrl + "/" + path;
        }

        /// <summary>
        /// Redirects to the translation of url in the request's current culture, or to url itself
        /// when no route or translation is found. The leading slash is trimmed so the lookup sees
        /// the same slash-less form that GetAppRelativePath produces.
        /// </summary>
        public ActionResult TranslateLink(string url)
        {
            url = url.TrimStart('/');
            var cultureName = Services.WorkContext.CurrentCulture;

            AutoroutePart localisedRoute;
            if (_localizableContentService.TryGetRouteForUrl(url, out localisedRoute))
            {
                if (_localizableContentService.TryFindLocalizedRoute(localisedRoute.ContentItem, cultureName, out localisedRoute))
                {
                    url = localisedRoute.Path;
                }
            }

            url = Url.Encode(url);
            url = url.Replace("%2f", "/");

            // Url.Content resolves "~/" against the application path, so the redirect also works
            // on a site that is not at the root.
            return Redirect(Url.Content("~/" + url));
        }

        /// <summary>
        /// Does the same lookup as TranslateLink but returns the path as a string rooted at "/"
        /// instead of redirecting; the application path is not added.
        /// </summary>
        public string TranslateLinkUrl(string url)
        {
            url = url.TrimStart('/');
            var cultureName = Services.WorkContext.CurrentCulture;

            AutoroutePart localisedRoute;
            if (_localizableContentService.TryGetRouteForUrl(url, out localisedRoute))
            {
                if (_localizableContentService.TryFindLocalizedRoute(localisedRoute.ContentItem, cultureName, out localisedRoute))
                {
                    url = localisedRoute.Path;
                }
            }

            url = Url.Encode(url);
            url = url.Replace("%2f", "/");

            return "/" + url;
        }

        [HttpPost]
        public JsonResult SaveSession(string culture)
        {
            try
            {
                var cultureCode = "en-GB";
                if (culture == "en-US")
                {
                    cultureCode = "en-US";
                }

                if (HttpContext.Session != null) HttpContext.Session.Add(CookieValueName, cultureCode);

                return Json(new { result = true, culture = cultureCode });
            }
            catch (Exception ex)
            {
                return Json(new { result = false, message = ex });
            }
        }

        [HttpPost]
        public JsonResult Signup(string email)
        {
            try
            {
                // simple email regex check
                var regex = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
                // add valid if email address
                if (regex.IsMatch(email) && email.Length < 200)
                {
                    // Add a subscriber
                    if (_cultureManager.GetCurrentCulture(HttpContext) == "en-US")
                    {
                        var us = new createsend_dotnet.Subscriber(ListUsId);
                        us.Add(email, "", null, false);
                    }

                    if (_cultureManager.GetCurrentCulture(HttpContext) == "en-GB")
                    {
                        var subscriber = new createsend_dotnet.Subscriber(ListId);
                        subscriber.Add(email, "", null, false);
                    }

                    var message = string.Format("<p><strong>Thank you for signing up to the Riders newsletter.</strong></p>\r\n\t\t\t\t\t\t<a href='{0}' class='button'><span>Riders news &amp; blog</span></a>", Url.Content("~/news-blog"));

                    return new JsonResult { Data = new { failed = false, message = message } };
                }

                throw new Exception("Please enter a valid email address");
            }
            catch (createsend_dotnet.CreatesendException ex)
            {
                // A createsend error carries an ErrorResult in Data; a code of 1 with message X
                // becomes "1 : X".
                createsend_dotnet.ErrorResult er = (createsend_dotnet.ErrorResult)ex.Data["ErrorResult"];
                return HandleJsonError(new Exception(string.Format("{0} : {1}", er.Code, er.Message)));
            }
            catch (Exception ex)
            {
                return HandleJsonError(ex);
            }
        }

        /// <summary>
        /// Shapes every Signup failure as failed=true plus the exception message; AllowGet lets the
        /// result also be returned to GET requests.
        /// </summary>
        public JsonResult HandleJsonError(Exception ex)
        {
            return new JsonResult
                        {
                            JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                            Data = new { failed = true, message = ex.Message }
                        };
        }
    }
}
