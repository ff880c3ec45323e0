/*
 * Header layouts, whose member order sets the int stored in the record.
 */
using Orchard.Localization;

namespace Riders.Header.Models {
    public enum HeaderType {
        None,
        Full_width_hero_image,
        Full_width_hero_video,
        Body_width_video
    }
}
