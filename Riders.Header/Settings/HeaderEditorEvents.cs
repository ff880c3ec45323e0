/*
 * Hooks the content type editor so that the HeaderPart entry shows and saves HeaderSettings.
 * TypePartEditor reads the stored settings into a model for the template. TypePartEditorUpdate
 * binds posted fields under the "HeaderSettings" prefix and writes them back as string settings.
 * Both methods yield nothing for any other part.
 */
using System.Collections.Generic;
using System.Globalization;
using Orchard.ContentManagement.MetaData;
using Orchard.ContentManagement.MetaData.Builders;
using Orchard.ContentManagement.MetaData.Models;
using Orchard.ContentManagement.ViewModels;

namespace Riders.Header.Settings {
    
    public class HeaderEditorEvents : ContentDefinitionEditorEventsBase {
        public override IEnumerable<TemplateViewModel> TypePartEditor(ContentTypePartDefinition definition) {
            // This is an iterator, so the name check runs only when the caller enumerates the
            // result.
            if (definition.PartDefinition.Name != "HeaderPart") yield break;

            var settings = definition.Settings.GetModel<HeaderSettings>();

            yield return DefinitionTemplate(settings);
        }

        public override IEnumerable<TemplateViewModel> TypePartEditorUpdate(ContentTypePartDefinitionBuilder builder, Orchard.ContentManagement.IUpdateModel updateModel) {
            if (builder.Name != "HeaderPart") yield break;

            var model = new HeaderSettings();
            // If binding fails, no setting is written, but the template is still returned with the
            // model as bound.
            if (updateModel.TryUpdateModel(model, "HeaderSettings", null, null)) {
                // Invariant culture writes numbers such as 770 the same way on every server
                // locale.
                builder.WithSetting("HeaderSettings.InitialUploadWidth", model.InitialUploadWidth.ToString(CultureInfo.InvariantCulture));
                builder.WithSetting("HeaderSettings.InitialUploadHeight", model.InitialUploadHeight.ToString(CultureInfo.InvariantCulture));
                builder.WithSetting("HeaderSettings.AllowedExtentions", model.AllowedExtentions);
                builder.WithSetting("HeaderSettings.Folder", model.Folder);
            }

            yield return DefinitionTemplate(model);
        }
    }
}
