/*
 * Option for the promo part that can be set per content type.
 */
namespace Riders.Promo.Settings
{
    using System.ComponentModel.DataAnnotations;

    public class PromoSettings
    {
        [Display(Name="Include Text and Link")]
        public bool IncludeTextAndLink { get; set; }
    }
}
