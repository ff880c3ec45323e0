/*
 * Create builds the MainMenuRecord table and makes the part attachable, returning version 1;
 * UpdateFrom1 then drops the four added columns, returning version 2.
 */
using Orchard.Data.Migration;
using System.Data;
using Orchard.ContentManagement.MetaData;
using Orchard.ContentManagement.MetaData.Builders;
using Orchard.Core.Contents.Extensions;
using Riders.MainMenu.Models;

namespace Riders.MainMenu
{
	public class Migrations : DataMigrationImpl
	{
		public int Create()
		{
			SchemaBuilder.CreateTable("MainMenuRecord", table => table
				.ContentPartRecord()
				.Column<string>("MenuText")
				.Column<string>("MenuPosition")
				.Column<int>("MenuId")
				.Column("ShortDescription",DbType.String)
				);

			// Attachable lets the part be added to any content type.
			ContentDefinitionManager.AlterPartDefinition(typeof(MainMenuPart).Name, cfg => cfg.Attachable());

			return 1;
		}

		public int UpdateFrom1()
		{
			// Afterwards only the ContentPartRecord id column remains, matching the empty
			// MainMenuRecord class.
			SchemaBuilder.AlterTable("MainMenuRecord", t => t.DropColumn("MenuText"));
			SchemaBuilder.AlterTable("MainMenuRecord", t => t.DropColumn("MenuPosition"));
			SchemaBuilder.AlterTable("MainMenuRecord", t => t.DropColumn("MenuId"));
			SchemaBuilder.AlterTable("MainMenuRecord", t => t.DropColumn("ShortDescription"));
			return 2;

		}
	}
}
