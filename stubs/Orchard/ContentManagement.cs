// Stand-in for Orchard CMS 1.x (not served by any registry): content items, parts, fields, drivers,
// handlers and an in-memory content manager, with only the members the modules and the site call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Orchard.ContentManagement.Drivers;
using Orchard.ContentManagement.Handlers;
using Orchard.ContentManagement.MetaData;
using Orchard.ContentManagement.MetaData.Models;
using Orchard.Data;

namespace Orchard.ContentManagement.Records {
    public class ContentPartRecord {
        public virtual int Id { get; set; }
    }
}

namespace Orchard.ContentManagement {
    public class ContentItem {
        public int Id { get; set; }
        public string ContentType { get; set; }
        public List<ContentPart> Parts { get; } = new List<ContentPart>();
        public T As<T>() where T : ContentPart { return Parts.OfType<T>().FirstOrDefault(); }
    }

    public class ContentPart {
        public ContentItem ContentItem { get; set; }
        public ContentTypePartDefinition TypePartDefinition { get; set; }
        public ContentPartDefinition PartDefinition { get { return TypePartDefinition.PartDefinition; } }
        public List<ContentField> Fields { get; } = new List<ContentField>();
    }

    public class ContentPart<TRecord> : ContentPart {
        public TRecord Record { get; set; }
    }

    public class ContentField {
        public string Name { get; set; }
    }

    public interface IUpdateModel {
        bool TryUpdateModel<TModel>(TModel model, string prefix, string[] includeProperties, string[] excludeProperties) where TModel : class;
    }

    public interface IContentManager : IDependency {
        ContentItem New(string contentType);
        void Create(ContentItem item);
        ContentItem Get(int id);
        IEnumerable<T> Query<T>() where T : ContentPart;
        IList<ContentShapeResult> BuildDisplay(ContentItem item, string displayType = "Detail");
        IList<ContentShapeResult> BuildEditor(ContentItem item);
        IList<ContentShapeResult> UpdateEditor(ContentItem item, IUpdateModel updater);
        XElement Export(ContentItem item);
        ContentItem Import(XElement element);
    }

    /// <summary>Keeps the items in memory; each part's record row lives in its IRepository.</summary>
    public class ContentManager : IContentManager {
        private readonly Dictionary<int, ContentItem> _items = new Dictionary<int, ContentItem>();
        private readonly IContentDefinitionManager _definitions;
        private readonly IEnumerable<IContentHandler> _handlers;
        private readonly IEnumerable<IContentPartDriver> _drivers;
        private readonly IEnumerable<Type> _types;
        private readonly dynamic _shapeHelper = new ShapeFactory();

        public ContentManager(IContentDefinitionManager definitions, IEnumerable<IContentHandler> handlers, IEnumerable<IContentPartDriver> drivers, IEnumerable<Type> types) {
            _definitions = definitions;
            _handlers = handlers;
            _drivers = drivers;
            _types = types;
        }

        private object Make(string name, Type baseType) {
            var type = _types.FirstOrDefault(t => t.Name == name && baseType.IsAssignableFrom(t)) ?? baseType;
            return Activator.CreateInstance(type);
        }

        public ContentItem New(string contentType) {
            var item = new ContentItem { ContentType = contentType };
            foreach (var typePart in _definitions.GetTypeDefinition(contentType).Parts) {
                var part = (ContentPart)Make(typePart.PartDefinition.Name, typeof(ContentPart));
                part.ContentItem = item;
                part.TypePartDefinition = typePart;
                foreach (var fieldDefinition in typePart.PartDefinition.Fields) {
                    var field = (ContentField)Make(fieldDefinition.FieldType ?? "", typeof(ContentField));
                    field.Name = fieldDefinition.Name;
                    part.Fields.Add(field);
                }
                item.Parts.Add(part);
            }
            foreach (var handler in _handlers) handler.Activated(item);
            return item;
        }

        public void Create(ContentItem item) {
            // This stub makes the Id the item count plus one, unlike Orchard, where the Id is the
            // identity of the item's record in the database.
            item.Id = _items.Count + 1;
            _items[item.Id] = item;
            foreach (var handler in _handlers) handler.Creating(item);
        }

        public ContentItem Get(int id) {
            ContentItem item;
            return _items.TryGetValue(id, out item) ? item : null;
        }

        /// <summary>
        /// This stub filters the stored items in memory and returns an IEnumerable, unlike Orchard,
        /// whose Query&lt;T&gt; returns an IContentQuery that is run against the database.
        /// </summary>
        public IEnumerable<T> Query<T>() where T : ContentPart {
            return _items.Values.Select(i => i.As<T>()).Where(p => p != null);
        }

        private IList<ContentShapeResult> Build(Func<IContentPartDriver, DriverResult> build) {
            return _drivers.Select(build).OfType<ContentShapeResult>().ToList();
        }

        /// <summary>
        /// This stub returns the drivers' ContentShapeResult list, unlike Orchard, whose
        /// BuildDisplay and BuildEditor return a single dynamic content shape with the results
        /// placed into its zones.
        /// </summary>
        public IList<ContentShapeResult> BuildDisplay(ContentItem item, string displayType = "Detail") {
            return Build(d => d.BuildDisplay(item, displayType, _shapeHelper));
        }

        public IList<ContentShapeResult> BuildEditor(ContentItem item) {
            return Build(d => d.BuildEditor(item, null, _shapeHelper));
        }

        public IList<ContentShapeResult> UpdateEditor(ContentItem item, IUpdateModel updater) {
            return Build(d => d.BuildEditor(item, updater, _shapeHelper));
        }

        public XElement Export(ContentItem item) {
            var context = new ExportContentContext { Data = new XElement(item.ContentType) };
            foreach (var driver in _drivers) driver.Exporting(item, context);
            return context.Data;
        }

        public ContentItem Import(XElement element) {
            var item = New(element.Name.LocalName);
            var context = new ImportContentContext { Data = element };
            foreach (var driver in _drivers) driver.Importing(item, context);
            Create(item);
            return item;
        }
    }
}

namespace Orchard.ContentManagement.Drivers {
    public abstract class DriverResult { }

    public class ContentShapeResult : DriverResult {
        public ContentShapeResult(string shapeType, string module, dynamic shape) {
            ShapeType = shapeType;
            Module = module;
            Shape = shape;
        }

        public string ShapeType { get; }
        /// <summary>The module whose driver made the shape, where its templates are.</summary>
        public string Module { get; }
        public dynamic Shape { get; }
    }

    public interface IContentPartDriver : IDependency {
        DriverResult BuildDisplay(ContentItem item, string displayType, object shapeHelper);
        DriverResult BuildEditor(ContentItem item, IUpdateModel updater, object shapeHelper);
        void Exporting(ContentItem item, ExportContentContext context);
        void Importing(ContentItem item, ImportContentContext context);
    }

    public abstract class ContentPartDriver<TPart> : IContentPartDriver where TPart : ContentPart {
        protected virtual string Prefix { get { return typeof(TPart).Name; } }

        protected virtual DriverResult Display(TPart part, string displayType, dynamic shapeHelper) { return null; }
        protected virtual DriverResult Editor(TPart part, dynamic shapeHelper) { return null; }
        protected virtual DriverResult Editor(TPart part, IUpdateModel updater, dynamic shapeHelper) { return null; }
        protected virtual void Exporting(TPart part, ExportContentContext context) { }
        protected virtual void Importing(TPart part, ImportContentContext context) { }

        /// <summary>
        /// This stub runs the factory at once, unlike Orchard, which keeps the factory and calls it
        /// only when placement gives the shape a location.
        /// </summary>
        protected ContentShapeResult ContentShape(string shapeType, Func<dynamic> factory) {
            return new ContentShapeResult(shapeType, GetType().Assembly.GetName().Name, factory());
        }

        DriverResult IContentPartDriver.BuildDisplay(ContentItem item, string displayType, object shapeHelper) {
            var part = item.As<TPart>();
            return part == null ? null : Display(part, displayType, shapeHelper);
        }

        DriverResult IContentPartDriver.BuildEditor(ContentItem item, IUpdateModel updater, object shapeHelper) {
            var part = item.As<TPart>();
            if (part == null) return null;
            return updater == null ? Editor(part, shapeHelper) : Editor(part, updater, shapeHelper);
        }

        void IContentPartDriver.Exporting(ContentItem item, ExportContentContext context) {
            var part = item.As<TPart>();
            if (part != null) Exporting(part, context);
        }

        void IContentPartDriver.Importing(ContentItem item, ImportContentContext context) {
            var part = item.As<TPart>();
            if (part != null) Importing(part, context);
        }
    }
}

namespace Orchard.ContentManagement.Handlers {
    public interface IContentHandler : IDependency {
        void Activated(ContentItem item);
        void Creating(ContentItem item);
    }

    public class ContentHandler : IContentHandler {
        public List<IContentHandler> Filters { get; } = new List<IContentHandler>();
        public void Activated(ContentItem item) { foreach (var filter in Filters) filter.Activated(item); }
        public void Creating(ContentItem item) { foreach (var filter in Filters) filter.Creating(item); }
    }

    /// <summary>Gives each part with a TRecord a new row, stored in the repository when the item is created.</summary>
    public class StorageFilter<TRecord> : IContentHandler where TRecord : Records.ContentPartRecord, new() {
        private readonly IRepository<TRecord> _repository;
        public StorageFilter(IRepository<TRecord> repository) { _repository = repository; }

        public void Activated(ContentItem item) {
            foreach (var part in item.Parts.OfType<ContentPart<TRecord>>()) part.Record = new TRecord();
        }

        public void Creating(ContentItem item) {
            foreach (var part in item.Parts.OfType<ContentPart<TRecord>>()) {
                part.Record.Id = item.Id;
                _repository.Create(part.Record);
            }
        }
    }

    public static class StorageFilter {
        public static StorageFilter<TRecord> For<TRecord>(IRepository<TRecord> repository) where TRecord : Records.ContentPartRecord, new() {
            return new StorageFilter<TRecord>(repository);
        }
    }

    public class ExportContentContext {
        public XElement Data { get; set; }

        public XElement Element(string elementName) {
            var element = Data.Element(elementName);
            if (element == null) Data.Add(element = new XElement(elementName));
            return element;
        }
    }

    public class ImportContentContext {
        public XElement Data { get; set; }

        public void ImportAttribute(string elementName, string attributeName, Action<string> value) {
            var element = Data.Element(elementName);
            var attribute = element == null ? null : element.Attribute(attributeName);
            if (attribute != null) value(attribute.Value);
        }
    }
}

namespace Orchard.ContentManagement.ViewModels {
    public class TemplateViewModel {
        public object Model { get; set; }
        public string TemplateName { get; set; }
        public string Prefix { get; set; }
    }
}
