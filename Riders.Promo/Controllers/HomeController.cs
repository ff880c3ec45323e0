/*
 * Accepts one posted image, resizes it to a JPEG that fits the requested width and height, stores
 * it in an Orchard media folder and returns the stored file name and a public URL as JSON. The
 * folder name is checked to be relative with no ".." segment, and it is created when no top-level
 * media folder has that name. Any exception inside the method is turned into a JSON object with an
 * Error message instead of an HTTP error, so callers must check for Error.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Mvc;
using Orchard;
using Orchard.Localization;
using Orchard.Media.Models;
using Orchard.Media.Services;
using Orchard.Themes;

namespace Riders.Promo.Controllers
{
    [Themed]
    public class HomeController : Controller
    {
        private readonly IMediaService _mediaService;
        public Localizer T { get; set; }
        public IOrchardServices Services { get; set; }

        /// <summary>
        /// Read once per controller instance; when the setting is missing, string.Format treats
        /// null as empty and the URL starts with "/", e.g. "/promos/name.jpg".
        /// </summary>
        private readonly string _root = ConfigurationManager.AppSettings["AWS_CND"];

        public HomeController(IOrchardServices services, IMediaService mediaService)
        {
            _mediaService = mediaService;
            Services = services;
            T = NullLocalizer.Instance;
        }

        [HttpPost]
        public JsonResult AsyncUpload(int initialUploadHeight, int initialUploadWidth, string folder)
        {
            try
            {
                var file = Request.Files[0];
                if (file == null || file.ContentLength <= 0)
                    throw new NullReferenceException("input file was null");

                if (!IsRelativeFolder(folder))
                    throw new ArgumentException("invalid folder", "folder");

                // The Guid prefix keeps names unique even when the same file is uploaded twice,
                // and the extension is forced to .jpg to match format=jpg, e.g. "photo.png"
                // becomes "<guid>_photo.jpg".
                var imageMediaPath = string.Format("{0}_{1}.jpg", Guid.NewGuid(), System.IO.Path.GetFileNameWithoutExtension(file.FileName));
                var outStream = new System.IO.MemoryStream();
                // ImageResizer's mode=max fits the image inside the width × height box while
                // keeping its aspect ratio.
                var resizeSettings = string.Format("width={0};height={1};format=jpg;mode=max", initialUploadWidth, initialUploadHeight);

                var mediaFolders = _mediaService.GetMediaFolders(null);
                // Materialised once so the Any check below does not enumerate the service result
                // again.
                var folders = mediaFolders as IList<MediaFolder> ?? mediaFolders.ToList();
                if (!folders.Any(f => f.Name == folder))
                {
                    _mediaService.CreateFolder(null, folder);
                }

                var settings = new ImageResizer.ResizeSettings(resizeSettings);
                var job = new ImageResizer.ImageJob(file.InputStream, outStream, settings);
                job.Build();
                // Rewinds the stream after ImageJob writes to it; otherwise the upload would start
                // reading at the end and store nothing.
                outStream.Position = 0;

                _mediaService.UploadMediaFile(folder, imageMediaPath, outStream, false);

                return Json(new { FileName = imageMediaPath, Url = string.Format("{0}/{1}/{2}", _root, folder, imageMediaPath) });
            }
            catch (Exception ex)
            {
                return Json(new { Error = ex.Message });
            }
        }

        /// <summary>
        /// An empty folder passes; "a/../b" and " .. " fail because every segment split on either
        /// slash is trimmed and compared with "..".
        /// </summary>
        private static bool IsRelativeFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return true;
            if (System.IO.Path.IsPathRooted(folder))
                return false;
            return !folder.Split('/', '\\').Any(segment => segment.Trim() == "..");
        }
    }
}
