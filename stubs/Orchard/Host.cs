// Stand-in for Orchard CMS 1.x (not served by any registry): the host machinery that composes the
// module assemblies with Autofac, runs their migrations, and the shape factory the drivers call.
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using Autofac;
using Orchard.ContentManagement;
using Orchard.ContentManagement.MetaData;
using Orchard.Data;
using Orchard.Data.Migration;
using Orchard.Localization.Services;
using Orchard.Media.Services;
using Orchard.Settings;

namespace Orchard.Environment {
    public static class OrchardHost {
        /// <summary>
        /// Registers the host's services and every dependency and controller of the given assemblies;
        /// their content part and field classes become the parts and fields that definitions name.
        /// </summary>
        public static IContainer Compose(Site site, string mediaRoot, params Assembly[] assemblies) {
            var builder = new ContainerBuilder();
            var types = assemblies.Concat(new[] { typeof(OrchardHost).Assembly }).SelectMany(a => a.GetTypes()).ToList();
            builder.RegisterInstance(site);
            builder.RegisterType<WorkContext>().SingleInstance();
            builder.RegisterType<OrchardServices>().As<IOrchardServices>().SingleInstance();
            builder.RegisterType<ContentDefinitionManager>().As<IContentDefinitionManager>().SingleInstance();
            builder.RegisterType<ContentManager>().As<IContentManager>().WithParameter("types", types).SingleInstance();
            builder.RegisterGeneric(typeof(Repository<>)).As(typeof(IRepository<>)).SingleInstance();
            builder.RegisterType<SchemaBuilder>().SingleInstance();
            builder.RegisterInstance(new MediaService(mediaRoot)).As<IMediaService>();
            builder.RegisterType<CultureManager>().As<ICultureManager, ICultureSelector>().SingleInstance();
            builder.RegisterType<LocalizationService>().As<ILocalizationService>().SingleInstance();
            builder.RegisterAssemblyTypes(assemblies).AssignableTo<IDependency>().AsImplementedInterfaces().PropertiesAutowired().SingleInstance();
            builder.RegisterAssemblyTypes(assemblies).AssignableTo<IController>().AsSelf();
            return builder.Build();
        }

        public static void RunMigrations(IContainer container) {
            foreach (var migration in container.Resolve<IEnumerable<IDataMigration>>()) {
                var version = (int)migration.GetType().GetMethod("Create").Invoke(migration, null);
                MethodInfo update;
                while ((update = migration.GetType().GetMethod("UpdateFrom" + version)) != null)
                    version = (int)update.Invoke(migration, null);
            }
        }
    }
}

namespace Orchard.ContentManagement {
    /// <summary>shapeHelper.Name(A: a, B: b) makes a shape of type Name with properties A and B.</summary>
    public class ShapeFactory : DynamicObject {
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result) {
            var shape = new Shape(binder.Name);
            var names = binder.CallInfo.ArgumentNames;
            for (var i = 0; i < names.Count; i++)
                shape.Properties[names[i]] = args[args.Length - names.Count + i];
            result = shape;
            return true;
        }
    }

    public class Shape : DynamicObject {
        public Shape(string shapeType) { ShapeType = shapeType; }

        public string ShapeType { get; }
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public override bool TryGetMember(GetMemberBinder binder, out object result) {
            return Properties.TryGetValue(binder.Name, out result);
        }
    }
}
