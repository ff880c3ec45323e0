/*
 * Builds an Orchard test host from the module assemblies and gives tests a content manager, pages
 * and controllers on a faked request. The static constructor runs once, before any instance, and
 * writes the app settings the modules read. Each instance composes its own container, runs
 * migrations, then adds image fields to the promo and header parts and puts those parts on Page.
 * Controller wires a Moq HttpContext into the resolved WorkContext before resolving the
 * controller, so both share one request and a dictionary-backed session. Updater binds posted
 * name/value pairs through IUpdateModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Script.Serialization;
using Autofac;
using Moq;
using Orchard;
using Orchard.ContentManagement;
using Orchard.ContentManagement.MetaData;
using Orchard.Environment;
using Orchard.Settings;

namespace Riders.Tests
{
    /// <summary>The four modules composed by the host as the example site composes them, with its Page type.</summary>
    public class TestSite
    {
        public readonly Site Site = new Site { BaseUrl = "http://localhost", SiteCulture = "en-GB" };
        /// <summary>
        /// A fresh GUID under the temp folder gives each instance its own media path; nothing here
        /// creates the folder.
        /// </summary>
        public readonly string Media = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly IContainer Container;

        static TestSite()
        {
            // Once System.Web starts, the settings are its own, as in the site; the tests set them there.
            VirtualPathUtility.ToAbsolute("~/", "/");
            var settings = ConfigurationManager.AppSettings;
            // AppSettings is read-only, and NameObjectCollectionBase throws NotSupportedException
            // on writes while that nonpublic flag is set, so reflection clears it first.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings["AWS_CND"] = "http://127.0.0.1:8080/Media";
            settings["GEO_IP_URL"] = "http://127.0.0.1:18081/";
        }

        public TestSite()
        {
            Container = OrchardHost.Compose(Site, Media, typeof(Promo.Models.PromoPart).Assembly, typeof(Header.Models.HeaderPart).Assembly,
                typeof(MainMenu.Models.MainMenuPart).Assembly, typeof(Local.Services.LocalizableContentService).Assembly,
                typeof(Pnv.ImageUploadField.Fields.ImageUploadField).Assembly);
            OrchardHost.RunMigrations(Container);
            var definitions = Resolve<IContentDefinitionManager>();
            // Fields go onto the parts before the Page line adds those parts, so a new Page gets
            // both image fields.
            definitions.AlterPartDefinition("PromoPart", p => p.WithField("PromoImage", f => f.OfType("ImageUploadField")));
            definitions.AlterPartDefinition("HeaderPart", p => p.WithField("HeaderImage", f => f.OfType("ImageUploadField")));
            definitions.AlterTypeDefinition("Page", t => t.WithPart("PromoPart").WithPart("HeaderPart").WithPart("MainMenuPart").WithPart("AutoroutePart").WithPart("LocalizationPart"));
        }

        public T Resolve<T>() { return Container.Resolve<T>(); }
        public IContentManager Content { get { return Resolve<IContentManager>(); } }

        public ContentItem NewPage()
        {
            // New only builds the item in memory; Create stores it, so the page returned already
            // has an identity.
            var item = Content.New("Page");
            Content.Create(item);
            return item;
        }

        /// <summary>A module controller on a faked request, which is also the work context's.</summary>
        public T Controller<T>(Action<Mock<HttpRequestBase>> setup = null, Dictionary<string, object> session = null) where T : Controller
        {
            var http = new Mock<HttpContextBase>();
            // DefaultValue.Mock makes request members with no setup return a Moq mock where it can
            // make one, instead of null.
            var request = new Mock<HttpRequestBase> { DefaultValue = DefaultValue.Mock };
            var response = new Mock<HttpResponseBase>();
            var state = new Mock<HttpSessionStateBase>();
            response.Setup(r => r.Cookies).Returns(new HttpCookieCollection());
            // Identity, so URLs built through the response come back unchanged.
            response.Setup(r => r.ApplyAppPathModifier(It.IsAny<string>())).Returns<string>(s => s);
            request.Setup(r => r.ApplicationPath).Returns("/");
            request.Setup(r => r.Url).Returns(new Uri("http://localhost/"));
            request.Setup(r => r.ServerVariables).Returns(new NameValueCollection());
            request.Setup(r => r.Cookies).Returns(new HttpCookieCollection());
            // Runs after the defaults above, so a test's setup replaces them.
            if (setup != null) setup(request);
            session = session ?? new Dictionary<string, object>();
            // A missing key reads as null. Only indexer reads and Add calls reach the dictionary,
            // so a test can pass its own dictionary in and read it afterwards.
            state.Setup(s => s[It.IsAny<string>()]).Returns<string>(k => session.ContainsKey(k) ? session[k] : null);
            state.Setup(s => s.Add(It.IsAny<string>(), It.IsAny<object>())).Callback<string, object>((k, v) => session[k] = v);
            http.Setup(h => h.Request).Returns(request.Object);
            http.Setup(h => h.Response).Returns(response.Object);
            http.Setup(h => h.Session).Returns(state.Object);
            // Set before resolving the controller, so the controller and the services resolved
            // with it see this request.
            Resolve<WorkContext>().HttpContext = http.Object;
            var controller = Resolve<T>();
            controller.ControllerContext = new ControllerContext(http.Object, new RouteData(), controller);
            controller.Url = new UrlHelper(new RequestContext(http.Object, new RouteData()), new RouteCollection());
            return controller;
        }

        /// <summary>
        /// Serializes only Data, so tests compare plain JSON text.
        /// </summary>
        public static string Json(JsonResult result) { return new JavaScriptSerializer().Serialize(result.Data); }
    }

    /// <summary>The page whose form is posted, with the given field names and values.</summary>
    public class Updater : Controller, IUpdateModel
    {
        public Updater(params string[] form)
        {
            var values = new FormCollection();
            // Arguments come in name, value order: ("Title","A","Body","B") gives Title=A and
            // Body=B. An odd count throws IndexOutOfRangeException on the last name.
            for (var i = 0; i < form.Length; i += 2) values.Add(form[i], form[i + 1]);
            ValueProvider = values;
            // Binding reads from ValueProvider, but TryUpdateModel still needs a ControllerContext
            // to run.
            ControllerContext = new ControllerContext(new Mock<HttpContextBase>().Object, new RouteData(), this);
        }

        /// <summary>
        /// Exposes Controller's protected TryUpdateModel to code that holds only an IUpdateModel.
        /// </summary>
        bool IUpdateModel.TryUpdateModel<TModel>(TModel model, string prefix, string[] includeProperties, string[] excludeProperties)
        {
            return TryUpdateModel(model, prefix, includeProperties, excludeProperties);
        }
    }
}
