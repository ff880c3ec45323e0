/*
 * Creates the HeaderRecord table with image URL, video URL and Int16 type columns, and makes the
 * header part attachable to any content type. The second step then drops the image URL column.
 */
using Orchard.Core.Contents.Extensions;
using Orchard.Data.Migration;
using Orchard.ContentManagement.MetaData;

namespace Riders.Header
{
    using System.Data;
    using Models;

    public class Migration : DataMigrationImpl
    {
        public int Create()
        {
            // Creating table HeaderRecord
                SchemaBuilder.CreateTable("HeaderRecord",
                    table => table
                        .ContentPartRecord()
                        .Column("ImageUrl", DbType.String)
                        .Column("VideoUrl", DbType.String)
                        .Column("Type", DbType.Int16));


            ContentDefinitionManager.AlterPartDefinition(typeof(HeaderPart).Name, cfg => cfg
                .Attachable());

            // The returned numbers are schema versions: Create leaves version 1, and UpdateFrom1
            // moves a version-1 install to 2.
            return 1;

        }


        public int UpdateFrom1()
        {
            SchemaBuilder.AlterTable("HeaderRecord", t => t.DropColumn("ImageUrl"));
            
            return 2;
        }
    }
}
