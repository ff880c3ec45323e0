// Stand-in for Orchard CMS 1.x (not served by any registry): an in-memory repository and a schema
// builder that keeps tables and their columns in memory.
using System.Collections.Generic;
using System.Data;
using Orchard.ContentManagement.MetaData;

namespace Orchard.Data {
    public interface IRepository<T> {
        void Create(T entity);
        T Get(int id);
    }

    public class Repository<T> : IRepository<T> where T : ContentManagement.Records.ContentPartRecord {
        private readonly Dictionary<int, T> _rows = new Dictionary<int, T>();
        public void Create(T entity) { _rows[entity.Id] = entity; }

        public T Get(int id) {
            T row;
            return _rows.TryGetValue(id, out row) ? row : null;
        }
    }
}

namespace Orchard.Data.Migration {
    public interface IDataMigration : IDependency { }

    /// <summary>The host calls Create, then UpdateFromN for each version N that the last call returned.</summary>
    public abstract class DataMigrationImpl : IDataMigration {
        public SchemaBuilder SchemaBuilder { get; set; }
        public IContentDefinitionManager ContentDefinitionManager { get; set; }
    }

    public class SchemaBuilder {
        /// <summary>Each table's columns by name, with their types.</summary>
        public Dictionary<string, Dictionary<string, DbType>> Tables { get; } = new Dictionary<string, Dictionary<string, DbType>>();

        /// <summary>
        /// This stub only records tables and their columns in memory, unlike Orchard's
        /// SchemaBuilder, which runs each command as SQL against the site database.
        /// </summary>
        public SchemaBuilder CreateTable(string name, System.Action<CreateTableCommand> table) {
            table(new CreateTableCommand(Tables[name] = new Dictionary<string, DbType>()));
            return this;
        }

        public SchemaBuilder AlterTable(string name, System.Action<AlterTableCommand> table) {
            table(new AlterTableCommand(Tables[name]));
            return this;
        }
    }

    public class CreateTableCommand {
        private readonly Dictionary<string, DbType> _columns;
        public CreateTableCommand(Dictionary<string, DbType> columns) { _columns = columns; }

        public CreateTableCommand ContentPartRecord() { return Column("Id", DbType.Int32); }
        public CreateTableCommand Column(string name, DbType type) { _columns.Add(name, type); return this; }
        public CreateTableCommand Column<T>(string name) { return Column(name, typeof(T) == typeof(int) ? DbType.Int32 : DbType.String); }
    }

    public class AlterTableCommand {
        private readonly Dictionary<string, DbType> _columns;
        public AlterTableCommand(Dictionary<string, DbType> columns) { _columns = columns; }

        public void AddColumn(string name, DbType type) { _columns.Add(name, type); }
        public void DropColumn(string name) { _columns.Remove(name); }
    }
}
