/*
 * Adds a storage filter so MainMenuRecord rows are loaded and saved with each content item.
 */
using Riders.MainMenu.Models;
using Orchard.Data;
using Orchard.ContentManagement.Handlers;




namespace Riders.MainMenu.Handlers 
{
	public class MainMenuHandler : ContentHandler
	{
		public MainMenuHandler(IRepository<MainMenuRecord> repository)
		{
			Filters.Add(StorageFilter.For(repository));
		}
	}
}
