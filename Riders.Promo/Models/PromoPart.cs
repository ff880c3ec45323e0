/*
 * Wraps PromoRecord columns as part properties and derives values for the editor. PromoType and
 * PromoTypeId both read and write the same Type column, one as the enum and one as a raw integer,
 * so either can be bound from a form.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using Orchard.ContentManagement;

namespace Riders.Promo.Models
{
    public class PromoPart : ContentPart<PromoRecord>
    {
        public string Header
        {
            get { return Record.Header; }
            set { Record.Header = value; }

        }
        public string Text
        {
            get { return Record.Text; }
            set { Record.Text = value; }
        }

        [Display(Name = "Video Url")]
        public string VideoUrl
        {
            get { return Record.VideoUrl; }
            set { Record.VideoUrl = value; }
        }

        public PromoType PromoType
        {
            // The cast is unchecked, so an integer with no enum name still yields a PromoType
            // value.
            get { return (PromoType)Record.Type; }
            set { Record.Type = (int)value; }
        }

        public int PromoTypeId
        {
            get { return Record.Type; }
            set { Record.Type = value; }
        }

        public string Link
        {
            get { return Record.Link; }
            set { Record.Link = value; }
        }

        public IEnumerable<SelectListItem> PromoOptions
        {
            // Lists every PromoType name with its integer value; no item is marked selected here.
            get { return PromoType.BuildList(); }
        }

        public string ShowVideo
        {
            get
            {
                // CSS display values: a Video promo gives ShowVideo "block" and ShowImage "none".
                return PromoType == PromoType.Video ? "block" : "none";
            }
        }

        public string ShowImage
        {
            get
            {
                return PromoType == PromoType.Image ? "block" : "none";
            }
        }
    }
}
