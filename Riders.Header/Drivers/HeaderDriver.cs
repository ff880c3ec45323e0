/*
 * Renders a header part as one of three shapes chosen by its header type: a hero image from its
 * HeaderImage upload field, a full-width video or a body-width video. It also prepares the editor
 * shape using the part settings of the content type. A posted edit binds the form values into the
 * part first, then reuses the plain editor to build the same shape.
 */
namespace Riders.Header.Drivers
{
    using System.Linq;
    using Models;
    using Orchard.ContentManagement.Drivers;
    using Settings;

    public class HeaderDriver : ContentPartDriver<HeaderPart>
    {
        protected override DriverResult Display(HeaderPart part, string displayType, dynamic shapeHelper)
        {
            // If there is no HeaderImage field of the expected type, the image hero renders
            // nothing.
            if (part.HeaderType == HeaderType.Full_width_hero_image)
            {
                var field = part.Fields.FirstOrDefault(f => f.Name == "HeaderImage") as Pnv.ImageUploadField.Fields.ImageUploadField;
                if (field != null)
                    return ContentShape("Parts_Header_ImageHero",
                                        () => shapeHelper.Parts_Header_ImageHero(ImagePath: field.ImagePath, ImageTitle: field.FileName));

                return null;
            }

            if (part.HeaderType == HeaderType.Full_width_hero_video)
                return ContentShape("Parts_Header_VideoHero",
                                        () => shapeHelper.Parts_Header_VideoHero(VideoUrl: part.VideoUrl));

            if (part.HeaderType == HeaderType.Body_width_video)
                return ContentShape("Parts_Header_VideoBody",
                                        () => shapeHelper.Parts_Header_VideoBody(VideoUrl: part.VideoUrl));

            // Any other header type renders nothing.
            return null;
        }

        protected override DriverResult Editor(HeaderPart part, dynamic shapeHelper)
        {
            var settings = part.TypePartDefinition.Settings.GetModel<HeaderSettings>();
            part.HeaderSettings = settings;
            // Set on every editor build, including after a post, so any bound value is overwritten
            // before the shape is built.
            part.KeepAspectRatio = true;

            return ContentShape("Parts_Header_Edit",
                                () => shapeHelper.EditorTemplate(TemplateName: "Parts/Header", Model: part, Prefix: Prefix));
        }

        protected override DriverResult Editor(HeaderPart part, Orchard.ContentManagement.IUpdateModel updater, dynamic shapeHelper)
        {
            updater.TryUpdateModel(part, Prefix, null, null);
            return Editor(part, shapeHelper);
        }
    }
}
