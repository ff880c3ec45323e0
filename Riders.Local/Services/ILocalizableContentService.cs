using Orchard;
using Orchard.Autoroute.Models;
using Orchard.ContentManagement;

namespace Riders.Local.Services
{
    public interface ILocalizableContentService : IDependency
    {
        /// <summary>
        /// Finds the content whose Autoroute path is the URL, without its leading slash, in any case.
        /// </summary>
        bool TryGetRouteForUrl(string url, out AutoroutePart route);

        /// <summary>
        /// Finds the route of the content's translation in the culture.
        /// </summary>
        bool TryFindLocalizedRoute(ContentItem item, string cultureName, out AutoroutePart route);
    }
}
