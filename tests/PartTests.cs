using System.Linq;
using Orchard.ContentManagement;
using Orchard.ContentManagement.MetaData;
using Orchard.ContentManagement.MetaData.Builders;
using Orchard.Data;
using Orchard.Data.Migration;
using Orchard.UI.Resources;
using Pnv.ImageUploadField.Fields;
using Riders.Header.Models;
using Riders.Header.Settings;
using Riders.MainMenu.Models;
using Riders.Promo.Models;
using Riders.Promo.Settings;
using Riders.Promo.ViewModels;
using Xunit;
using PromoType = Riders.Promo.Models.PromoType;

namespace Riders.Tests
{
    public class PartTests
    {
        private readonly TestSite _site = new TestSite();

        private void SetTypePart(string part, params string[] pairs)
        {
            var typePart = _site.Resolve<IContentDefinitionManager>().GetTypeDefinition("Page").Parts.Single(p => p.PartDefinition.Name == part);
            for (var i = 0; i < pairs.Length; i += 2) typePart.Settings[pairs[i]] = pairs[i + 1];
        }

        private dynamic Display(ContentItem item, string shapeType)
        {
            return _site.Content.BuildDisplay(item).Single(r => r.ShapeType == shapeType).Shape;
        }

        [Fact]
        public void PromoStorage_MigrationsAndRecordRow()
        {
            var table = _site.Resolve<SchemaBuilder>().Tables["PromoRecord"];
            Assert.Contains("Link", table.Keys);
            Assert.Contains("Header", table.Keys);
            var definition = _site.Resolve<IContentDefinitionManager>().GetPartDefinition("PromoPart");
            Assert.Equal("True", definition.Settings["ContentPartSettings.Attachable"]);
            Assert.Contains(definition.Fields, f => f.Name == "ContentPickerFiled");

            var item = _site.NewPage();
            item.As<PromoPart>().Header = "Ride";
            item.As<PromoPart>().PromoType = PromoType.Video;
            var row = _site.Resolve<IRepository<PromoRecord>>().Get(item.Id);
            Assert.Equal("Ride", row.Header);
            Assert.Equal(2, row.Type);
        }

        [Fact]
        public void PromoEditor_BindsPostAndTakesTypeSetting()
        {
            SetTypePart("PromoPart", "PromoSettings.IncludeTextAndLink", "True");
            var item = _site.NewPage();
            var shapes = _site.Content.UpdateEditor(item, new Updater("PromoPart.Header", "H", "PromoPart.Text", "T", "PromoPart.Link", "/l",
                "PromoPart.VideoUrl", "http://v", "PromoPart.PromoTypeId", "2"));

            var part = item.As<PromoPart>();
            Assert.Equal(new[] { "H", "T", "/l", "http://v" }, new[] { part.Header, part.Text, part.Link, part.VideoUrl });
            Assert.Equal(PromoType.Video, part.PromoType);
            var shape = shapes.Single(s => s.ShapeType == "Parts_Promo_Edit").Shape;
            Assert.Equal("Parts/Promo", (string)shape.TemplateName);
            PromoPartViewModel model = shape.Model;
            Assert.True(model.IncludeTextAndLink);
            Assert.Equal("block", model.ShowVideo);
            Assert.Equal("H", model.Header);
        }

        [Fact]
        public void PromoDisplay_ImageVideoOrNothing()
        {
            SetTypePart("PromoPart", "PromoSettings.IncludeTextAndLink", "True");
            var item = _site.NewPage();
            var part = item.As<PromoPart>();
            part.Header = "H";
            part.Text = "T";
            part.Link = "/l";
            part.VideoUrl = "http://v";
            Assert.Empty(_site.Content.BuildDisplay(item));

            part.PromoType = PromoType.Image;
            var image = Display(item, "Parts_Promo_Image");
            Assert.Same(part.Fields.Single(f => f.Name == "PromoImage"), image.ImageField);
            Assert.Equal("H|T|/l", image.Header + "|" + image.Text + "|" + image.Link);
            Assert.True(image.IncludeTextAndLink);

            part.PromoType = PromoType.Video;
            Assert.Equal("http://v", Display(item, "Parts_Promo_Video").VideoUrl);
        }

        [Fact]
        public void PromoSettings_StoredAndReadBack()
        {
            var events = _site.Resolve<System.Collections.Generic.IEnumerable<IContentDefinitionEditorEvents>>().OfType<PromoSettingsEvents>().Single();
            var typePart = _site.Resolve<IContentDefinitionManager>().GetTypeDefinition("Page").Parts.Single(p => p.PartDefinition.Name == "PromoPart");
            events.TypePartEditorUpdate(new ContentTypePartDefinitionBuilder(typePart), new Updater("PromoSettings.IncludeTextAndLink", "true")).ToList();

            Assert.Equal("True", typePart.Settings["PromoSettings.IncludeTextAndLink"]);
            var template = events.TypePartEditor(typePart).Single();
            Assert.Equal("DefinitionTemplates/PromoSettings", template.TemplateName);
            Assert.True(((PromoSettings)template.Model).IncludeTextAndLink);
        }

        [Fact]
        public void PromoExportImport_RoundTrip()
        {
            var item = _site.NewPage();
            var part = item.As<PromoPart>();
            part.PromoType = PromoType.Image;
            part.Header = "H";
            part.Text = "T";
            part.Link = "/l";
            part.VideoUrl = "http://v";

            var copy = _site.Content.Import(_site.Content.Export(item)).As<PromoPart>();
            Assert.NotEqual(item.Id, copy.ContentItem.Id);
            Assert.Equal(PromoType.Image, copy.PromoType);
            Assert.Equal(new[] { "H", "T", "/l", "http://v" }, new[] { copy.Header, copy.Text, copy.Link, copy.VideoUrl });
            Assert.Equal("H", _site.Resolve<IRepository<PromoRecord>>().Get(copy.ContentItem.Id).Header);
        }

        [Theory]
        [InlineData("Riders.Promo", "promo", "~/Modules/Riders.Promo/Scripts/promo.js")]
        [InlineData("Riders.Promo", "jcrop", "~/Modules/Riders.Promo/Styles/jquery.Jcrop.css")]
        [InlineData("Riders.Header", "header", "~/Modules/Riders.Header/Scripts/header.js")]
        public void ResourceManifest_DefinesModuleResources(string module, string name, string url)
        {
            var provider = _site.Resolve<System.Collections.Generic.IEnumerable<IResourceManifestProvider>>().Single(p => p.GetType().Assembly.GetName().Name == module);
            var builder = new ResourceManifestBuilder(module);
            provider.BuildManifests(builder);
            Assert.Equal(url, builder.Manifests.SelectMany(m => m.Resources).Single(r => r.Name == name).Url);
        }

        [Fact]
        public void HeaderStorage_MigrationsAndRecordRow()
        {
            Assert.Equal(new[] { "Id", "VideoUrl", "Type" }, _site.Resolve<SchemaBuilder>().Tables["HeaderRecord"].Keys);
            var item = _site.NewPage();
            item.As<HeaderPart>().HeaderType = HeaderType.Body_width_video;
            item.As<HeaderPart>().VideoUrl = "http://v";
            var row = _site.Resolve<IRepository<HeaderRecord>>().Get(item.Id);
            Assert.Equal(3, row.Type);
            Assert.Equal("http://v", row.VideoUrl);
        }

        [Fact]
        public void HeaderEditor_TypeSettingsAndAspectRatio()
        {
            SetTypePart("HeaderPart", "HeaderSettings.Folder", "Heroes", "HeaderSettings.InitialUploadWidth", "1200");
            var item = _site.NewPage();
            var shapes = _site.Content.UpdateEditor(item, new Updater("HeaderPart.HeaderTypeId", "1", "HeaderPart.VideoUrl", "http://v"));

            HeaderPart model = shapes.Single(s => s.ShapeType == "Parts_Header_Edit").Shape.Model;
            Assert.Same(item.As<HeaderPart>(), model);
            Assert.Equal(HeaderType.Full_width_hero_image, model.HeaderType);
            Assert.Equal("http://v", model.VideoUrl);
            Assert.True(model.KeepAspectRatio);
            Assert.Equal("Heroes", model.HeaderSettings.Folder);
            Assert.Equal(1200, model.HeaderSettings.InitialUploadWidth);
            Assert.Equal(256, model.HeaderSettings.InitialUploadHeight);
        }

        [Fact]
        public void HeaderDisplay_EachHeaderType()
        {
            var item = _site.NewPage();
            var part = item.As<HeaderPart>();
            var field = (ImageUploadField)part.Fields.Single(f => f.Name == "HeaderImage");
            field.ImagePath = "/Media/h.jpg";
            field.FileName = "h.jpg";
            part.VideoUrl = "http://v";
            Assert.Empty(_site.Content.BuildDisplay(item));

            part.HeaderType = HeaderType.Full_width_hero_image;
            var hero = Display(item, "Parts_Header_ImageHero");
            Assert.Equal("/Media/h.jpg|h.jpg", hero.ImagePath + "|" + hero.ImageTitle);
            part.HeaderType = HeaderType.Full_width_hero_video;
            Assert.Equal("http://v", Display(item, "Parts_Header_VideoHero").VideoUrl);
            part.HeaderType = HeaderType.Body_width_video;
            Assert.Equal("http://v", Display(item, "Parts_Header_VideoBody").VideoUrl);
        }

        [Fact]
        public void HeaderSettings_StoredOnlyWhenValid()
        {
            var events = _site.Resolve<System.Collections.Generic.IEnumerable<IContentDefinitionEditorEvents>>().OfType<HeaderEditorEvents>().Single();
            var typePart = _site.Resolve<IContentDefinitionManager>().GetTypeDefinition("Page").Parts.Single(p => p.PartDefinition.Name == "HeaderPart");
            var refused = new Updater("HeaderSettings.Folder", "", "HeaderSettings.InitialUploadWidth", "900");
            Assert.Single(events.TypePartEditorUpdate(new ContentTypePartDefinitionBuilder(typePart), refused));
            Assert.False(refused.ModelState.IsValid);
            Assert.Empty(typePart.Settings);

            events.TypePartEditorUpdate(new ContentTypePartDefinitionBuilder(typePart), new Updater("HeaderSettings.Folder", "Heroes",
                "HeaderSettings.InitialUploadWidth", "900", "HeaderSettings.InitialUploadHeight", "300", "HeaderSettings.AllowedExtentions", "jpg")).ToList();
            var settings = ((HeaderSettings)events.TypePartEditor(typePart).Single().Model);
            Assert.Equal("Heroes|900|300|jpg", string.Join("|", settings.Folder, settings.InitialUploadWidth, settings.InitialUploadHeight, settings.AllowedExtentions));
            Assert.Empty(events.TypePartEditor(_site.Resolve<IContentDefinitionManager>().GetTypeDefinition("Page").Parts.First(p => p.PartDefinition.Name == "PromoPart")));
        }

        [Fact]
        public void MainMenu_StorageAndEditor()
        {
            Assert.Equal(new[] { "Id" }, _site.Resolve<SchemaBuilder>().Tables["MainMenuRecord"].Keys);
            var item = _site.NewPage();
            Assert.Equal(item.Id, _site.Resolve<IRepository<MainMenuRecord>>().Get(item.Id).Id);
            var shape = _site.Content.BuildEditor(item).Single(s => s.ShapeType == "Parts_MainMenu_Edit").Shape;
            Assert.Equal("Parts/MainMenu", (string)shape.TemplateName);
            Assert.IsType<MainMenuPart>(shape.Model);
        }

        [Fact]
        public void OptionLists_SpacedTextAndIntValues()
        {
            var item = _site.NewPage();
            var header = item.As<HeaderPart>().HeaderOptions.ToList();
            Assert.Equal("Full width hero image", header[1].Text);
            Assert.Equal(new[] { "0", "1", "2", "3" }, header.Select(o => o.Value));
            Assert.Equal(new[] { "1", "2" }, item.As<PromoPart>().PromoOptions.Select(o => o.Value));
        }
    }
}
