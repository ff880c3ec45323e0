/*
 * Kinds of promo media; numbering starts at 1, so default zero matches neither.
 */
namespace Riders.Promo.Models
{
    public enum PromoType
    {
        Image = 1,
        Video = 2
    }
}
