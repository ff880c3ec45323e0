// The example website: the host's part that starts the modules as Orchard would, plainly.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using System.Xml.Linq;
using Autofac;
using Orchard.ContentManagement;
using Orchard.ContentManagement.Drivers;
using Orchard.ContentManagement.MetaData;
using Orchard.Environment;
using Orchard.Mvc.Routes;
using Orchard.Settings;

namespace Example {
    public class Global : HttpApplication {
        /// <summary>
        /// Set once in Application_Start; ContentsController and AreaControllerFactory read it
        /// statically, so it must be set before any request arrives.
        /// </summary>
        public static IContainer Container;
        /// <summary>
        /// Holds the shape types named as attributes of Place elements in any module's
        /// Placement.info; Render outputs nothing for any other shape.
        /// </summary>
        private static readonly HashSet<string> Placed = new HashSet<string>();

        /// <summary>Composes the modules found in ~/Modules, runs their migrations, defines Page and maps the routes.</summary>
        protected void Application_Start() {
            var settings = ConfigurationManager.AppSettings;
            // Each subfolder name of ~/Modules must be the name of an assembly that can be loaded;
            // otherwise Assembly.Load throws and start-up stops.
            var modules = Directory.GetDirectories(Server.MapPath("~/Modules")).Select(d => Assembly.Load(Path.GetFileName(d))).ToList();
            var site = new Site { BaseUrl = settings["BaseUrl"], SiteCulture = settings["SiteCulture"] };
            // The image-upload field's assembly is composed but not added to modules, so it gets
            // no area route and none of its Placement.info is read.
            Container = OrchardHost.Compose(site, Server.MapPath("~/Media"), modules.Concat(new[] { typeof(Pnv.ImageUploadField.Fields.ImageUploadField).Assembly }).ToArray());
            OrchardHost.RunMigrations(Container);
            var definitions = Container.Resolve<IContentDefinitionManager>();
            definitions.AlterPartDefinition("PromoPart", p => p.WithField("PromoImage", f => f.OfType("ImageUploadField")));
            definitions.AlterPartDefinition("HeaderPart", p => p.WithField("HeaderImage", f => f.OfType("ImageUploadField")));
            // Create with id Page depends on this definition, because New builds the item's parts
            // from the type definition.
            definitions.AlterTypeDefinition("Page", t => t.WithPart("PromoPart").WithPart("HeaderPart").WithPart("MainMenuPart").WithPart("AutoroutePart").WithPart("LocalizationPart"));

            var routes = new List<RouteDescriptor>();
            // Routes from the module providers are added first, and the route table tries routes
            // in the order they were added, so these win over the generic routes mapped below.
            foreach (var provider in Container.Resolve<IEnumerable<IRouteProvider>>()) provider.GetRoutes(routes);
            foreach (var route in routes) RouteTable.Routes.Add(route.Route);
            foreach (var module in modules.Select(m => m.GetName().Name)) {
                // The route name and the area token are both the module's name;
                // AreaControllerFactory uses the area to find the module's controller type.
                RouteTable.Routes.MapRoute(module, module + "/{controller}/{action}").DataTokens["area"] = module;
                var placement = Server.MapPath("~/Modules/" + module + "/Placement.info");
                if (File.Exists(placement))
                    Placed.UnionWith(XDocument.Load(placement).Descendants("Place").Attributes().Where(a => a.Value != "-").Select(a => a.Name.LocalName));
            }
            RouteTable.Routes.MapRoute("ContentTypes", "Admin/ContentTypes/Edit/{id}", new { controller = "Contents", action = "EditType" });
            // id defaults to empty, so a URL such as Admin/Contents/Import matches without an id.
            RouteTable.Routes.MapRoute("Contents", "Admin/Contents/{action}/{id}", new { controller = "Contents", id = "" });
            RouteTable.Routes.MapRoute("Display", "Contents/Item/Display/{id}", new { controller = "Contents", action = "Display" });
            // Replaces MVC's factory so that area routes reach module controllers by name and
            // controllers come from the container where it can build them.
            ControllerBuilder.Current.SetControllerFactory(new AreaControllerFactory());
        }

        /// <summary>Renders a shape that Placement.info places through its module's template.</summary>
        public static MvcHtmlString Render(HtmlHelper html, ContentShapeResult result) {
            // Returning null makes Razor write nothing for a shape that no placement names.
            if (!Placed.Contains(result.ShapeType)) return null;
            Shape shape = result.Shape;
            if (shape.ShapeType == "EditorTemplate")
                return Template(html, result.Module, "EditorTemplates/" + shape.Properties["TemplateName"], shape.Properties["Model"], (string)shape.Properties["Prefix"]);
            // The type is split at its first underscore, and later underscores become dots:
            // Parts_Promo_Summary renders Views/Parts/Promo.Summary.cshtml. Each placed shape that
            // is not an editor template therefore needs an underscore in its type.
            var split = result.ShapeType.IndexOf('_');
            return Template(html, result.Module, result.ShapeType.Substring(0, split) + "/" + result.ShapeType.Substring(split + 1).Replace('_', '.'), shape, "");
        }

        public static MvcHtmlString Template(HtmlHelper html, string module, string template, object model, string prefix) {
            // The copy keeps the caller's view data but swaps in the model and sets
            // HtmlFieldPrefix, so helpers in the partial name their inputs Prefix.Property.
            var viewData = new ViewDataDictionary(html.ViewData) { Model = model, TemplateInfo = new TemplateInfo { HtmlFieldPrefix = prefix } };
            return html.Partial("~/Modules/" + module + "/Views/" + template + ".cshtml", model, viewData);
        }
    }

    /// <summary>A module's controller is found by the route's area (the module) and name, and made by the container.</summary>
    public class AreaControllerFactory : DefaultControllerFactory {
        protected override Type GetControllerType(RequestContext requestContext, string controllerName) {
            var area = requestContext.RouteData.DataTokens["area"] as string;
            // An area is both namespace root and assembly: area Foo with controller Bar looks up
            // "Foo.Controllers.BarController, Foo", ignoring case, and gives null when there is no
            // such type.
            return area == null ? base.GetControllerType(requestContext, controllerName)
                : Type.GetType(area + ".Controllers." + controllerName + "Controller, " + area, false, true);
        }

        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType) {
            // The container is tried first; ResolveOptional gives null for an unregistered type,
            // and MVC's own activation then makes the controller. A null type goes to the base,
            // which answers with not found.
            return (controllerType == null ? null : Global.Container.ResolveOptional(controllerType) as IController)
                ?? base.GetControllerInstance(requestContext, controllerType);
        }
    }
}
