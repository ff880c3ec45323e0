/*
 * Upload settings kept per content type for HeaderPart. A new instance starts at a width of 770
 * and a height of 256, with the folder HeaderImages.
 */
using System.ComponentModel.DataAnnotations;

namespace Riders.Header.Settings {
    public class HeaderSettings {
        [Display(Name = "Initial Upload Height")]
        public int InitialUploadHeight { get; set; }

        [Display(Name = "Initial Upload Width")]
        public int InitialUploadWidth { get; set; }

        [Display(Name = "Allowed Extensions")]
        public string AllowedExtentions { get; set; }

        /// <summary>
        /// Required makes binding fail on an empty folder, and TypePartEditorUpdate then saves none
        /// of the settings.
        /// </summary>
        [Required]
        public string Folder { get; set; }

        public HeaderSettings() {
            InitialUploadHeight = 256;
            InitialUploadWidth = 770;
            Folder = "HeaderImages";
        }
    }
}
