// Stand-in for Orchard CMS 1.x (not served by any registry): the services the modules are handed
// (work context, site, culture, localization, media on a folder), the Autoroute and Localization
// parts, resource manifests and route descriptors.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Routing;
using Orchard.Autoroute.Models;
using Orchard.ContentManagement;
using Orchard.Localization.Models;
using Orchard.Localization.Services;
using Orchard.Media.Models;
using Orchard.Settings;

namespace Orchard {
    /// <summary>What the host composes and hands to the modules' constructors.</summary>
    public interface IDependency { }

    public interface IOrchardServices : IDependency {
        WorkContext WorkContext { get; }
    }

    public class OrchardServices : IOrchardServices {
        public OrchardServices(WorkContext workContext) { WorkContext = workContext; }
        public WorkContext WorkContext { get; }
    }

    public class WorkContext {
        private HttpContextBase _httpContext;
        private readonly ICultureManager _cultureManager;

        public WorkContext(Site currentSite, ICultureManager cultureManager) {
            CurrentSite = currentSite;
            _cultureManager = cultureManager;
        }

        /// <summary>The current request's context, unless one is set.</summary>
        public HttpContextBase HttpContext {
            get { return _httpContext ?? (System.Web.HttpContext.Current == null ? null : new HttpContextWrapper(System.Web.HttpContext.Current)); }
            set { _httpContext = value; }
        }

        public Site CurrentSite { get; }
        public string CurrentCulture { get { return _cultureManager.GetCurrentCulture(HttpContext); } }
    }
}

namespace Orchard.Settings {
    public class Site {
        public string BaseUrl { get; set; }
        public string SiteCulture { get; set; }
    }
}

namespace Orchard.Themes {
    public class ThemedAttribute : System.Attribute { }
}

namespace Orchard.Localization {
    public class LocalizedString {
        private readonly string _text;
        public LocalizedString(string text) { _text = text; }
        public override string ToString() { return _text; }
    }

    public delegate LocalizedString Localizer(string text, params object[] args);

    public static class NullLocalizer {
        /// <summary>
        /// Arguments always go through string.Format, even when there are none; Orchard's null
        /// localizer returns the text unchanged when no arguments are given.
        /// </summary>
        public static Localizer Instance { get; } = (text, args) => new LocalizedString(string.Format(text, args));
    }
}

namespace Orchard.Localization.Models {
    public class LocalizationPart : ContentPart {
        public string Culture { get; set; }
        public ContentItem MasterContentItem { get; set; }
    }
}

namespace Orchard.Localization.Services {
    public interface ICultureSelector : IDependency { }

    public interface ICultureManager : IDependency {
        string GetCurrentCulture(HttpContextBase requestContext);
    }

    /// <summary>Answers the site's culture.</summary>
    public class CultureManager : ICultureManager, ICultureSelector {
        private readonly Site _site;
        public CultureManager(Site site) { _site = site; }
        /// <summary>
        /// The request is ignored and the site's culture is always returned; Orchard's culture
        /// manager asks its culture selectors first and falls back to the site culture only when
        /// none of them answers.
        /// </summary>
        public string GetCurrentCulture(HttpContextBase requestContext) { return _site.SiteCulture; }
    }

    public interface ILocalizationService : IDependency {
        ContentItem GetLocalizedContentItem(ContentItem item, string culture);
    }

    /// <summary>A translation is an item whose LocalizationPart names the same master item, or the master itself.</summary>
    public class LocalizationService : ILocalizationService {
        private readonly IContentManager _contentManager;
        public LocalizationService(IContentManager contentManager) { _contentManager = contentManager; }

        public ContentItem GetLocalizedContentItem(ContentItem item, string culture) {
            var localization = item.As<LocalizationPart>();
            var master = localization == null || localization.MasterContentItem == null ? item : localization.MasterContentItem;
            return _contentManager.Query<LocalizationPart>()
                .Where(l => l.Culture == culture && (l.ContentItem == master || l.MasterContentItem == master))
                .Select(l => l.ContentItem)
                .FirstOrDefault();
        }
    }
}

namespace Orchard.Autoroute.Models {
    public class AutoroutePart : ContentPart {
        public string Path { get; set; }
    }
}

namespace Orchard.Media.Models {
    public class MediaFolder {
        public string Name { get; set; }
    }
}

namespace Orchard.Media.Services {
    public interface IMediaService : IDependency {
        IEnumerable<MediaFolder> GetMediaFolders(string relativePath);
        void CreateFolder(string relativePath, string folderName);
        string UploadMediaFile(string folderPath, string fileName, Stream inputStream, bool extractZip);
    }

    /// <summary>Keeps the media in folders below a root folder.</summary>
    public class MediaService : IMediaService {
        private readonly string _root;

        public MediaService(string root) {
            _root = root;
            Directory.CreateDirectory(root);
        }

        public IEnumerable<MediaFolder> GetMediaFolders(string relativePath) {
            return Directory.GetDirectories(Path.Combine(_root, relativePath ?? ""))
                .Select(d => new MediaFolder { Name = Path.GetFileName(d) });
        }

        public void CreateFolder(string relativePath, string folderName) {
            Directory.CreateDirectory(Path.Combine(_root, relativePath ?? "", folderName));
        }

        /// <summary>Stores the stream from its current position on.</summary>
        public string UploadMediaFile(string folderPath, string fileName, Stream inputStream, bool extractZip) {
            var path = Path.Combine(_root, folderPath, fileName);
            using (var file = File.Create(path)) inputStream.CopyTo(file);
            return path;
        }
    }
}

namespace Orchard.UI.Resources {
    public interface IResourceManifestProvider : IDependency {
        void BuildManifests(ResourceManifestBuilder builder);
    }

    public class ResourceDefinition {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Url { get; private set; }
        public ResourceDefinition SetUrl(string url) { Url = url; return this; }
    }

    public class ResourceManifest {
        public List<ResourceDefinition> Resources { get; } = new List<ResourceDefinition>();
        public ResourceDefinition DefineScript(string name) { return Define("script", name); }
        public ResourceDefinition DefineStyle(string name) { return Define("stylesheet", name); }

        private ResourceDefinition Define(string type, string name) {
            var resource = new ResourceDefinition { Type = type, Name = name };
            Resources.Add(resource);
            return resource;
        }
    }

    public class ResourceManifestBuilder {
        public List<ResourceManifest> Manifests { get; } = new List<ResourceManifest>();
        public ResourceManifest Add() {
            var manifest = new ResourceManifest();
            Manifests.Add(manifest);
            return manifest;
        }
    }
}

namespace Orchard.Mvc.Routes {
    public class RouteDescriptor {
        public RouteBase Route { get; set; }
    }

    public interface IRouteProvider : IDependency {
        void GetRoutes(ICollection<RouteDescriptor> routes);
    }
}
