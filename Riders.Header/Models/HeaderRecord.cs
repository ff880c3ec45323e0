/*
 * Persisted columns of the header part, where Type holds the header kind as a number.
 */
namespace Riders.Header.Models
{
    using Orchard.ContentManagement.Records;

    public class HeaderRecord : ContentPartRecord
    {
        public virtual string VideoUrl { get; set; }
        public virtual int Type { get; set; }
    }
}
