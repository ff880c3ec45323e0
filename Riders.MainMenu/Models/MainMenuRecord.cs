/*
 * Holds only the inherited id, matching the table after UpdateFrom1.
 */
using Orchard.ContentManagement.Records;

namespace Riders.MainMenu.Models
{
	public class MainMenuRecord : ContentPartRecord
	{
	}
}
