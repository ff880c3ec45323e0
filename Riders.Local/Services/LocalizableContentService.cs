/*
 * Looks up content routes for the localization module: one method scans every Autoroute part for a
 * path equal to the given URL, ignoring case, and the other asks the localization service for the
 * item's translation in a culture and takes that translation's route part; both answer through a
 * bool and set the out route to null on a miss.
 */
using System;
using System.Linq;
using Orchard.Autoroute.Models;
using Orchard.ContentManagement;
using Orchard.Localization.Services;

namespace Riders.Local.Services
{
    public class LocalizableContentService : ILocalizableContentService
    {
        private readonly IContentManager _contentManager;
        private readonly ILocalizationService _localizationService;

        public LocalizableContentService(IContentManager contentManager, ILocalizationService localizationService)
        {
            _contentManager = contentManager;
            _localizationService = localizationService;
        }

        public bool TryGetRouteForUrl(string url, out AutoroutePart route)
        {
            // The url is compared exactly as given, with nothing trimmed, so a null url matches
            // only a part whose Path is also null.
            route = _contentManager.Query<AutoroutePart>()
                .FirstOrDefault(r => string.Equals(r.Path, url, StringComparison.OrdinalIgnoreCase));
            return route != null;
        }

        public bool TryFindLocalizedRoute(ContentItem item, string cultureName, out AutoroutePart route)
        {
            var localized = _localizationService.GetLocalizedContentItem(item, cultureName);
            route = localized == null ? null : localized.As<AutoroutePart>();
            return route != null;
        }
    }
}
