/*
 * Tells a header apart from a promo; the members map to 0 and 1.
 */
using Orchard.Localization;

namespace Riders.Header.Settings {
    public enum PromoType
    {
        Header,
        Promo
    }
}
