/*
 * Registers the script name "header" for header.js, so views can require it by that name.
 */
using Orchard.UI.Resources;

namespace Riders.Header {

    public class ResourceManifest : IResourceManifestProvider {

        public void BuildManifests(ResourceManifestBuilder builder) {
            var manifest = builder.Add();
            manifest.DefineScript("header").SetUrl("header.js");
        }
    }
}
