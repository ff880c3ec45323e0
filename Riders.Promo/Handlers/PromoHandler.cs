/*
 * Adds a storage filter so each PromoPart's PromoRecord is loaded from and saved through the
 * repository.
 */
using Orchard.ContentManagement.Handlers;
using Orchard.Data;
using Riders.Promo.Models;

namespace Riders.Promo.Handlers
{
    public class PromoHandler : ContentHandler
    {
        public PromoHandler(IRepository<PromoRecord> repository)
        {
            Filters.Add(StorageFilter.For(repository));
        }
    }
}
