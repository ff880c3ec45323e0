// The example website: Orchard's own content pages, plainly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Xml.Linq;
using Autofac;
using Orchard.Autoroute.Models;
using Orchard.ContentManagement;
using Orchard.ContentManagement.MetaData;
using Orchard.ContentManagement.MetaData.Builders;
using Orchard.ContentManagement.ViewModels;
using Orchard.Localization.Models;

namespace Example {
    /// <summary>The page whose form is posted is the IUpdateModel that the drivers and settings events bind from.</summary>
    public class ContentsController : Controller, IUpdateModel {
        /// <summary>
        /// Resolved from the static container on each use; Global composes the manager as a single
        /// instance, so every action works on the same in-memory store of items.
        /// </summary>
        private static IContentManager Items { get { return Global.Container.Resolve<IContentManager>(); } }

        /// <summary>
        /// id is a content type name here, not an item id; Create gives the new item its Id, which
        /// the redirect then needs.
        /// </summary>
        public ActionResult Create(string id) {
            var item = Items.New(id);
            Items.Create(item);
            return RedirectToAction("Edit", new { id = item.Id });
        }

        public ActionResult Edit(int id) {
            // The view's model is the list of driver shape results, so the item itself is handed
            // over through ViewBag.
            ViewBag.Item = Items.Get(id);
            return View(Items.BuildEditor(ViewBag.Item));
        }

        [HttpPost, ActionName("Edit")]
        public ActionResult EditPost(int id, int? master) {
            var item = Items.Get(id);
            Items.UpdateEditor(item, this);
            // The cast to dynamic makes TryUpdateModel bind the field's runtime type instead of
            // ContentField, whose only property is Name.
            foreach (var field in item.Parts.SelectMany(p => p.Fields)) TryUpdateModel((dynamic)field, field.Name);
            TryUpdateModel(item.As<AutoroutePart>(), "AutoroutePart");
            var localization = item.As<LocalizationPart>();
            TryUpdateModel(localization, "LocalizationPart");
            // A missing master clears the link, and so does an id with no item, because Get gives
            // null for an unknown id.
            localization.MasterContentItem = master == null ? null : Items.Get(master.Value);
            return RedirectToAction("Edit", new { id });
        }

        public ActionResult Display(int id) {
            return View(Items.BuildDisplay(Items.Get(id)));
        }

        public ActionResult Export(int id) {
            return Content(Items.Export(Items.Get(id)).ToString(), "text/xml");
        }

        [HttpPost]
        public ActionResult Import() {
            // The request body must be a single XML element whose name is a content type; the
            // imported item gets a new Id, and the browser goes to its editor.
            return RedirectToAction("Edit", new { id = Items.Import(XElement.Load(Request.InputStream)).Id });
        }

        public ActionResult EditType(string id) {
            // A null updater makes TypeEditors ask each settings event for its templates without
            // binding any posted values.
            return View(TypeEditors(id, null));
        }

        [HttpPost, ActionName("EditType")]
        public ActionResult EditTypePost(string id) {
            var editors = TypeEditors(id, this);
            // An invalid post shows the updated editors again so their errors appear; a valid one
            // redirects to the GET page.
            return ModelState.IsValid ? (ActionResult)RedirectToAction("EditType", new { id }) : View(editors);
        }

        /// <summary>
        /// Yields one entry per part of the type, per settings event and per template that event
        /// returns, each paired with the name of the assembly that declares the event class.
        /// GetTypeDefinition must find the type, because its Parts are read directly.
        /// </summary>
        private static List<Tuple<string, TemplateViewModel>> TypeEditors(string type, IUpdateModel updater) {
            var events = Global.Container.Resolve<IEnumerable<IContentDefinitionEditorEvents>>();
            return (from part in Global.Container.Resolve<IContentDefinitionManager>().GetTypeDefinition(type).Parts
                    from editor in events
                    from template in updater == null ? editor.TypePartEditor(part) : editor.TypePartEditorUpdate(new ContentTypePartDefinitionBuilder(part), updater)
                    select Tuple.Create(editor.GetType().Assembly.GetName().Name, template)).ToList();
        }

        /// <summary>
        /// Forwards to Controller's protected TryUpdateModel, which drivers and settings events
        /// could not reach otherwise, so they bind from this request's form.
        /// </summary>
        bool IUpdateModel.TryUpdateModel<TModel>(TModel model, string prefix, string[] includeProperties, string[] excludeProperties) {
            return TryUpdateModel(model, prefix, includeProperties, excludeProperties);
        }
    }
}
