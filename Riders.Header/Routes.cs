/*
 * Adds one MVC route that maps the URL "translatelink" to the TranslateLink action of the Home
 * controller in the Riders.Header area. The parameterless GetRoutes builds the descriptor list,
 * and the collection overload copies each entry into the route table it is given. The empty
 * constraints dictionary puts no limits on a request to that path. The "area" data token ties the
 * route to this module's area.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Routing;
using Orchard.Mvc.Routes;

namespace Riders.Header {

    public class Routes : IRouteProvider {
        public void GetRoutes(ICollection<RouteDescriptor> routes) {
            foreach (var routeDescriptor in GetRoutes())
                routes.Add(routeDescriptor);
        }

        public IEnumerable<RouteDescriptor> GetRoutes() {
            return new[] {
                new RouteDescriptor { Route = new Route("translatelink", 
                                                        new RouteValueDictionary {
                                                            { "area", "Riders.Header" },
                                                            { "controller", "Home" },
                                                            { "action", "TranslateLink" }
                                                        },
                                                        new RouteValueDictionary(),
                                                        new RouteValueDictionary {
                                                            { "area", "Riders.Header" }
                                                        },
                                                        new MvcRouteHandler())
                }
            };
        }
    }
}
