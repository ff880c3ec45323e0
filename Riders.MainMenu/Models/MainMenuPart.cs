/*
 * Content part with no own properties, stored through a MainMenuRecord row.
 */
using Orchard.ContentManagement;
using Orchard.Core.Contents;

namespace Riders.MainMenu.Models
{
	public class MainMenuPart : ContentPart<MainMenuRecord>
	{

	}
}
