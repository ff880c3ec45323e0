/*
 * Database row for a promo part; members are virtual so NHibernate can proxy them, and Type stores
 * the promo type as an integer.
 */
using Orchard.ContentManagement.Records;

namespace Riders.Promo.Models
{
    public class PromoRecord : ContentPartRecord
    {
        public virtual int Type { get; set; }
        public virtual string Header { get; set; }
        public virtual string Text { get; set; }
        public virtual string Link { get; set; }
        public virtual string VideoUrl { get; set; }
    }
}
