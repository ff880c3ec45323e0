/*
 * Registers the module's scripts and the Jcrop stylesheet in one manifest so views can require
 * them by these names; the relative URLs point to files shipped with the module.
 */
using Orchard.UI.Resources;

namespace Riders.Promo
{
    public class ResourceManifest : IResourceManifestProvider
    {
        public void BuildManifests(ResourceManifestBuilder builder)
        {
            var manifest = builder.Add();
            manifest.DefineScript("promo").SetUrl("promo.js");

            manifest.DefineScript("swf_upload").SetUrl("swfupload.js");
            manifest.DefineScript("Async_upload").SetUrl("jqueryAsyncUpload-0.1.01.js");
            manifest.DefineScript("jquery").SetUrl("jquery.min.js");
            manifest.DefineStyle("jcrop").SetUrl("jquery.Jcrop.css");

        }
    }
}
