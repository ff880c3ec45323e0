/*
 * Form data for editing a promo part. It holds the header, text, link and video URL, the media
 * kind as both an enum and an integer, select-list options, show flags kept as strings, and the
 * per-type text-and-link flag.
 */
namespace Riders.Promo.ViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Web.Mvc;
    using Orchard.ContentManagement;
    using Riders.Promo.Models;

    public class PromoPartViewModel
    {
        public string Header { get; set; }
        public string Text { get; set; }

        [Display(Name="Video Url")]
        public string VideoUrl { get; set; }
        public PromoType PromoType { get; set; }
        public int PromoTypeId { get; set; }
        public string Link { get; set; }
        public IEnumerable<SelectListItem> PromoOptions { get; set; }
        public string ShowVideo { get; set; }
        public string ShowImage { get; set; }
        public bool IncludeTextAndLink { get; set; }
    }
}
