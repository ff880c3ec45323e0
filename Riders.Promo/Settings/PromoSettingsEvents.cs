/*
 * Lets the content-type editor show and save the promo part's settings. TypePartEditor reads the
 * stored settings into a PromoSettings model for display. TypePartEditorUpdate binds the posted
 * values under the "PromoSettings" prefix and writes them back to the type part.
 */
namespace Riders.Promo.Settings
{
    using System.Collections.Generic;
    using Orchard.ContentManagement;
    using Orchard.ContentManagement.MetaData;
    using Orchard.ContentManagement.MetaData.Builders;
    using Orchard.ContentManagement.MetaData.Models;
    using Orchard.ContentManagement.ViewModels;

    public class PromoSettingsEvents : ContentDefinitionEditorEventsBase
    {
        public override IEnumerable<TemplateViewModel> TypePartEditor(ContentTypePartDefinition definition)
        {
            // Other parts get no template, so nothing is yielded for them.
            if (definition.PartDefinition.Name == "PromoPart")
            {
                var settings = definition.Settings.GetModel<PromoSettings>();
                yield return DefinitionTemplate(settings);
            }
        }

        public override IEnumerable<TemplateViewModel> TypePartEditorUpdate(ContentTypePartDefinitionBuilder builder, IUpdateModel updateModel)
        {
            if (builder.Name == "PromoPart")
            {
                var model = new PromoSettings();
                if (updateModel.TryUpdateModel(model, "PromoSettings", null, null))
                {
                    // The key is prefix plus property name, the form GetModel reads back, so both
                    // must stay in step.
                    builder.WithSetting("PromoSettings.IncludeTextAndLink", model.IncludeTextAndLink.ToString());
                }
                // The template is still returned when binding fails, so the editor redisplays the
                // model.
                yield return DefinitionTemplate(model);
            }
        }
    }
}
