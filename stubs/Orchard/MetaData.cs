// Stand-in for Orchard CMS 1.x (not served by any registry): content type, part and field
// definitions with their settings, kept in memory, and the definition editor events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Orchard.ContentManagement.MetaData.Builders;
using Orchard.ContentManagement.MetaData.Models;
using Orchard.ContentManagement.ViewModels;

namespace Orchard.ContentManagement.MetaData.Models {
    public class SettingsDictionary : Dictionary<string, string> {
        /// <summary>Fills a T from the "T.Property" keys, converting in invariant culture.</summary>
        public T GetModel<T>() where T : new() {
            var model = new T();
            foreach (var property in typeof(T).GetProperties()) {
                string value;
                if (TryGetValue(typeof(T).Name + "." + property.Name, out value))
                    property.SetValue(model, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromString(null, CultureInfo.InvariantCulture, value));
            }
            return model;
        }
    }

    public class ContentPartFieldDefinition {
        public string Name { get; set; }
        public string FieldType { get; set; }
        public string DisplayName { get; set; }
        public SettingsDictionary Settings { get; } = new SettingsDictionary();
    }

    public class ContentPartDefinition {
        public string Name { get; set; }
        public List<ContentPartFieldDefinition> Fields { get; } = new List<ContentPartFieldDefinition>();
        public SettingsDictionary Settings { get; } = new SettingsDictionary();
    }

    public class ContentTypePartDefinition {
        public ContentPartDefinition PartDefinition { get; set; }
        public SettingsDictionary Settings { get; } = new SettingsDictionary();
    }

    public class ContentTypeDefinition {
        public string Name { get; set; }
        public List<ContentTypePartDefinition> Parts { get; } = new List<ContentTypePartDefinition>();
    }
}

namespace Orchard.ContentManagement.MetaData.Builders {
    public class ContentPartFieldDefinitionBuilder {
        private readonly ContentPartFieldDefinition _definition;
        public ContentPartFieldDefinitionBuilder(ContentPartFieldDefinition definition) { _definition = definition; }

        public ContentPartFieldDefinitionBuilder OfType(string fieldType) { _definition.FieldType = fieldType; return this; }
        public ContentPartFieldDefinitionBuilder WithDisplayName(string displayName) { _definition.DisplayName = displayName; return this; }
        public ContentPartFieldDefinitionBuilder WithSetting(string name, string value) { _definition.Settings[name] = value; return this; }
    }

    public class ContentPartDefinitionBuilder {
        private readonly ContentPartDefinition _definition;
        public ContentPartDefinitionBuilder(ContentPartDefinition definition) { _definition = definition; }

        public ContentPartDefinitionBuilder WithSetting(string name, string value) { _definition.Settings[name] = value; return this; }

        public ContentPartDefinitionBuilder WithField(string fieldName, Action<ContentPartFieldDefinitionBuilder> configuration) {
            var field = _definition.Fields.FirstOrDefault(f => f.Name == fieldName);
            if (field == null) _definition.Fields.Add(field = new ContentPartFieldDefinition { Name = fieldName });
            configuration(new ContentPartFieldDefinitionBuilder(field));
            return this;
        }
    }

    public class ContentTypePartDefinitionBuilder {
        private readonly ContentTypePartDefinition _definition;
        public ContentTypePartDefinitionBuilder(ContentTypePartDefinition definition) { _definition = definition; }

        public string Name { get { return _definition.PartDefinition.Name; } }
        public ContentTypePartDefinitionBuilder WithSetting(string name, string value) { _definition.Settings[name] = value; return this; }
    }

    public class ContentTypeDefinitionBuilder {
        private readonly ContentTypeDefinition _definition;
        private readonly IContentDefinitionManager _manager;

        public ContentTypeDefinitionBuilder(ContentTypeDefinition definition, IContentDefinitionManager manager) {
            _definition = definition;
            _manager = manager;
        }

        public ContentTypeDefinitionBuilder WithPart(string partName, Action<ContentTypePartDefinitionBuilder> configuration = null) {
            var part = _definition.Parts.FirstOrDefault(p => p.PartDefinition.Name == partName);
            if (part == null) _definition.Parts.Add(part = new ContentTypePartDefinition { PartDefinition = _manager.GetPartDefinition(partName) });
            if (configuration != null) configuration(new ContentTypePartDefinitionBuilder(part));
            return this;
        }
    }
}

namespace Orchard.ContentManagement.MetaData {
    public interface IContentDefinitionManager : IDependency {
        ContentTypeDefinition GetTypeDefinition(string name);
        ContentPartDefinition GetPartDefinition(string name);
        void AlterTypeDefinition(string name, Action<ContentTypeDefinitionBuilder> alteration);
        void AlterPartDefinition(string name, Action<ContentPartDefinitionBuilder> alteration);
    }

    public class ContentDefinitionManager : IContentDefinitionManager {
        private readonly Dictionary<string, ContentTypeDefinition> _types = new Dictionary<string, ContentTypeDefinition>();
        private readonly Dictionary<string, ContentPartDefinition> _parts = new Dictionary<string, ContentPartDefinition>();

        /// <summary>
        /// Unlike Orchard, whose GetTypeDefinition gives null for a type that has not been defined,
        /// this stub creates an empty definition under the name and keeps it, so a lookup here
        /// never returns null.
        /// </summary>
        public ContentTypeDefinition GetTypeDefinition(string name) {
            ContentTypeDefinition type;
            if (!_types.TryGetValue(name, out type)) _types[name] = type = new ContentTypeDefinition { Name = name };
            return type;
        }

        /// <summary>
        /// As with types, a part name that has not been defined gives a new empty definition here,
        /// where Orchard gives null.
        /// </summary>
        public ContentPartDefinition GetPartDefinition(string name) {
            ContentPartDefinition part;
            if (!_parts.TryGetValue(name, out part)) _parts[name] = part = new ContentPartDefinition { Name = name };
            return part;
        }

        /// <summary>
        /// The alteration edits the kept definition in place and nothing is stored afterwards;
        /// Orchard's manager instead builds a new definition from the builder once the alteration
        /// has run and stores that.
        /// </summary>
        public void AlterTypeDefinition(string name, Action<ContentTypeDefinitionBuilder> alteration) {
            alteration(new ContentTypeDefinitionBuilder(GetTypeDefinition(name), this));
        }

        public void AlterPartDefinition(string name, Action<ContentPartDefinitionBuilder> alteration) {
            alteration(new ContentPartDefinitionBuilder(GetPartDefinition(name)));
        }
    }

    public interface IContentDefinitionEditorEvents : IDependency {
        IEnumerable<TemplateViewModel> TypePartEditor(ContentTypePartDefinition definition);
        IEnumerable<TemplateViewModel> TypePartEditorUpdate(ContentTypePartDefinitionBuilder builder, IUpdateModel updateModel);
    }

    public abstract class ContentDefinitionEditorEventsBase : IContentDefinitionEditorEvents {
        public virtual IEnumerable<TemplateViewModel> TypePartEditor(ContentTypePartDefinition definition) { yield break; }
        public virtual IEnumerable<TemplateViewModel> TypePartEditorUpdate(ContentTypePartDefinitionBuilder builder, IUpdateModel updateModel) { yield break; }

        protected static TemplateViewModel DefinitionTemplate<TModel>(TModel model) {
            return new TemplateViewModel { Model = model, TemplateName = "DefinitionTemplates/" + typeof(TModel).Name, Prefix = typeof(TModel).Name };
        }
    }
}

namespace Orchard.Core.Contents.Extensions {
    public static class MetaDataExtensions {
        public static ContentPartDefinitionBuilder Attachable(this ContentPartDefinitionBuilder builder, bool attachable = true) {
            return builder.WithSetting("ContentPartSettings.Attachable", attachable.ToString());
        }
    }
}
