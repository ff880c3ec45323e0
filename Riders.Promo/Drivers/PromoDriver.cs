/*
 * Drives the promo part in Orchard: Display picks an image or a video shape from the stored promo
 * type, Editor fills a view model for the edit template, and the posted Editor binds form values
 * onto the part and then reuses the first Editor to re-render. Image promos also need a field
 * named "PromoImage" of type ImageUploadField. Exporting and Importing carry the same five values
 * as XML attributes on an element named after the part, so the names used in both must stay in
 * step.
 */
using System;
using System.Linq;
using Orchard.ContentManagement;
using Orchard.ContentManagement.Drivers;
using Orchard.ContentManagement.Handlers;
using Pnv.ImageUploadField.Fields;
using Riders.Promo.Models;
using Riders.Promo.Settings;
using Riders.Promo.ViewModels;

namespace Riders.Promo.Drivers
{
    public class PromoDriver : ContentPartDriver<PromoPart>
    {
        protected override DriverResult Display(PromoPart part, string displayType, dynamic shapeHelper)
        {
            // When the type is Image but the field is missing, both checks fail and the method
            // returns null, so nothing is shown.
            if (part.PromoType == PromoType.Image)
            {
                var field = part.Fields.FirstOrDefault(f => f.Name == "PromoImage") as ImageUploadField;
                // IncludeTextAndLink comes from the settings of this part on its content type and
                // is passed to the shape unchanged.
                var settings = part.TypePartDefinition.Settings.GetModel<PromoSettings>();
                if (field != null)
                {
                    // The lambda builds the shape only when Orchard actually renders it.
                    return ContentShape(
                        "Parts_Promo_Image",
                        () => shapeHelper.Parts_Promo_Image(ImageField: field, Header: part.Header, Text: part.Text, Link: part.Link, IncludeTextAndLink: settings.IncludeTextAndLink));
                }
            }
            if (part.PromoType == PromoType.Video)
            {
                return ContentShape(
                        "Parts_Promo_Video",
                        () => shapeHelper.Parts_Promo_Video(VideoUrl: part.VideoUrl));
            }
            // Reached for unknown Type integers too, since the cast in PromoPart never throws.
            return null;
        }

        protected override DriverResult Editor(PromoPart part, dynamic shapeHelper)
        {
            var settings = part.TypePartDefinition.Settings.GetModel<PromoSettings>();
            // ShowVideo and ShowImage arrive as "block" or "none" strings derived from PromoType.
            var vm = new PromoPartViewModel
            {
                Header = part.Header,
                Text = part.Text,
                VideoUrl = part.VideoUrl,

                PromoType = part.PromoType,
                PromoTypeId = part.PromoTypeId,

                Link = part.Link,
                PromoOptions = part.PromoOptions,
                ShowVideo = part.ShowVideo,
                ShowImage = part.ShowImage,

                IncludeTextAndLink = settings.IncludeTextAndLink
            };

            return ContentShape("Parts_Promo_Edit",
                                () => shapeHelper.EditorTemplate(
                                    TemplateName: "Parts/Promo",
                                    Model: vm,
                                    Prefix: Prefix));
        }

        protected override DriverResult Editor(PromoPart part, IUpdateModel updater, dynamic shapeHelper)
        {
            // Null include and exclude lists let every matching posted property under Prefix be
            // written onto the part and its record.
            updater.TryUpdateModel(part, Prefix, null, null);
            return Editor(part, shapeHelper);
        }

        protected override void Exporting(PromoPart part, ExportContentContext context)
        {
            // XElement.SetAttributeValue removes the attribute when the value is null, so empty
            // fields are left out of the export.
            var root = context.Element(part.PartDefinition.Name);
            root.SetAttributeValue("PromoType", part.PromoType);
            root.SetAttributeValue("Header", part.Header);
            root.SetAttributeValue("Text", part.Text);
            root.SetAttributeValue("Link", part.Link);
            root.SetAttributeValue("VideoUrl", part.VideoUrl);
        }

        protected override void Importing(PromoPart part, ImportContentContext context)
        {
            var partName = part.PartDefinition.Name;
            // Enum.Parse accepts the name written by Exporting or a numeric string, and throws on
            // an unknown name.
            context.ImportAttribute(partName, "PromoType", value => part.PromoType = (PromoType)Enum.Parse(typeof(PromoType), value));
            context.ImportAttribute(partName, "Header", value => part.Header = value);
            context.ImportAttribute(partName, "Text", value => part.Text = value);
            context.ImportAttribute(partName, "Link", value => part.Link = value);
            context.ImportAttribute(partName, "VideoUrl", value => part.VideoUrl = value);
        }
    }
}
