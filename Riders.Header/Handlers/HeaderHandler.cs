/*
 * Adds a storage filter so header parts are loaded from and saved to their record table through
 * the injected repository.
 */
namespace Riders.Header.Handlers
{
    using Models;
    using Orchard.ContentManagement.Handlers;
    using Orchard.Data;

    public class HeaderHandler : ContentHandler
    {
        public HeaderHandler(IRepository<HeaderRecord> repository)
        {
            Filters.Add(StorageFilter.For(repository));
        }
    }
}
