/*
 * Builds the MainMenuPart editor shape from the Parts/MainMenu template; on postback, posted
 * values are bound into the part first and the same shape is returned.
 */
using Orchard.ContentManagement;
using Orchard.ContentManagement.Drivers;
using Orchard.Localization;
using Riders.MainMenu.Models;

namespace Riders.MainMenu.Drivers
{
	public class MainMenuDriver : ContentPartDriver<MainMenuPart>
	{
		public Localizer T { get; set; }

		protected override DriverResult Editor(MainMenuPart part, dynamic shapeHelper)
		{
			return ContentShape("Parts_MainMenu_Edit", () =>
			{
				// Prefix keeps this part's field names apart from other editors.
				return shapeHelper.EditorTemplate(TemplateName: "Parts/MainMenu", Model: part, Prefix: this.Prefix);
			});
		}

		protected override DriverResult Editor(MainMenuPart part, IUpdateModel updater, dynamic shapeHelper)
		{
			updater.TryUpdateModel(part, Prefix, null, null);

			return Editor(part, shapeHelper);
		}
	}
}
