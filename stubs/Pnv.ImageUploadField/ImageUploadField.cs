// Stand-in for the third-party Pnv.ImageUploadField module (not served by any registry): the field
// with the members the drivers read.
namespace Pnv.ImageUploadField.Fields {
    public class ImageUploadField : Orchard.ContentManagement.ContentField {
        public string ImagePath { get; set; }
        public string FileName { get; set; }
    }
}
