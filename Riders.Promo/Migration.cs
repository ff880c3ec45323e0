/*
 * Sets up promo storage in Orchard: Create builds the PromoRecord table and attaches part
 * settings, and UpdateFrom1 adds the Link column. The returned number is the schema version
 * Orchard stores and uses to choose which UpdateFromN to run next.
 */
using System.Data;
using Orchard.Core.Contents.Extensions;
using Orchard.Data.Migration;
using Orchard.ContentManagement;
using Orchard.ContentManagement.MetaData;
using Riders.Promo.Models;

namespace Riders.Promo
{
    public class Migration : DataMigrationImpl
    {
        public int Create()
        {
            SchemaBuilder.CreateTable("PromoRecord",
                table => table
                         .ContentPartRecord()
                         .Column("ImageUrl", DbType.String)
                         .Column("VideoUrl", DbType.String)
                         .Column("Header", DbType.String)
                         .Column("Text", DbType.String)
                         .Column("Type", DbType.Int16)
                 );

            // Adds a field named ContentPickerFiled displayed as "Link" with Required set to
            // "True", and makes the part attachable to any content type.
            ContentDefinitionManager.AlterPartDefinition(
               typeof(PromoPart).Name, cfg => cfg.WithField("ContentPickerFiled", builder => builder
                       .WithDisplayName("Link").WithSetting("ContentPickerFieldSettings.Required", true.ToString())).Attachable());
            return 1;
        }

        /// <summary>
        /// Fresh installs run Create and then this step, so both paths end with a Link column.
        /// </summary>
        public int UpdateFrom1()
        {
            SchemaBuilder.AlterTable("PromoRecord",
                table => table
                         .AddColumn("Link", DbType.String));
            return 2;
        }
    }
}
