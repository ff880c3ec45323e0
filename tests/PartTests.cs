/*
 * Checks the Promo, Header and MainMenu parts as they sit on the Page type of a TestSite: their
 * migrations and record rows, editor and display drivers, export and import, type-part settings
 * events, resource manifests and option lists. Content items come from NewPage and go through
 * _site.Content, whose BuildEditor, UpdateEditor and BuildDisplay return shape results that Shape
 * picks out by shape type. Settings are written straight into the Page type's part definitions,
 * which the in-memory definition manager hands out as the same instances, so any driver called
 * afterwards sees them. Posted forms are Updater objects built from alternating key and value
 * strings.
 */
using System.Collections.Generic;
using System.Linq;
using Orchard.ContentManagement;
using Orchard.ContentManagement.Drivers;
using Orchard.ContentManagement.MetaData;
using Orchard.ContentManagement.MetaData.Builders;
using Orchard.ContentManagement.MetaData.Models;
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

        /// <summary>
        /// Throws unless the Page type has exactly one part with that name; the definition returned
        /// is the live one, so settings written to it take effect at once.
        /// </summary>
        private ContentTypePartDefinition TypePart(string part)
        {
            return _site.Resolve<IContentDefinitionManager>().GetTypeDefinition("Page").Parts.Single(p => p.PartDefinition.Name == part);
        }

        /// <summary>
        /// Picks the single result of that shape type and returns its shape as dynamic, so tests
        /// can read the shape's properties by name.
        /// </summary>
        private dynamic Shape(IEnumerable<ContentShapeResult> shapes, string shapeType)
        {
            return shapes.Single(r => r.ShapeType == shapeType).Shape;
        }

        /// <summary>
        /// Fills the text properties of a new page's PromoPart with short fixed values that later
        /// asserts compare against.
        /// </summary>
        private PromoPart NewPromo(PromoType type)
        {
            var part = _site.NewPage().As<PromoPart>();
            part.PromoType = type;
            part.Header = "H";
            part.Text = "T";
            part.Link = "/l";
            part.VideoUrl = "http://v";
            return part;
        }

        [Fact]
        public void Storage_MigrationsAndRecordRows()
        {
            var tables = _site.Resolve<SchemaBuilder>().Tables;
            // Assert.Equal on Keys also checks order, so the columns must come out in this order,
            // Id first.
            Assert.Equal(new[] { "Id", "ImageUrl", "VideoUrl", "Header", "Text", "Type", "Link" }, tables["PromoRecord"].Keys);
            Assert.Equal(new[] { "Id", "VideoUrl", "Type" }, tables["HeaderRecord"].Keys);
            Assert.Equal(new[] { "Id" }, tables["MainMenuRecord"].Keys);
            var definition = _site.Resolve<IContentDefinitionManager>().GetPartDefinition("PromoPart");
            // The Attachable value is bool.ToString output, hence True with a capital; the part's
            // first field is named ContentPickerFiled.
            Assert.Equal("True|ContentPickerFiled", definition.Settings["ContentPartSettings.Attachable"] + "|" + definition.Fields[0].Name);

            var item = NewPromo(PromoType.Video).ContentItem;
            item.As<HeaderPart>().HeaderType = HeaderType.Body_width_video;
            Assert.Equal("H", _site.Resolve<IRepository<PromoRecord>>().Get(item.Id).Header);
            // Body_width_video is stored in the HeaderRecord's Type column as its number, 3.
            Assert.Equal(3, _site.Resolve<IRepository<HeaderRecord>>().Get(item.Id).Type);
            // The page has a MainMenuRecord row even though nothing was set on its MainMenuPart.
            Assert.NotNull(_site.Resolve<IRepository<MainMenuRecord>>().Get(item.Id));
        }

        [Fact]
        public void PromoEditor_BindsPostAndTakesTypeSetting()
        {
            // The type-part setting is written before the editor runs, so the driver reads
            // IncludeTextAndLink as true.
            TypePart("PromoPart").Settings["PromoSettings.IncludeTextAndLink"] = "True";
            var item = _site.NewPage();
            // Keys carry the part name as a prefix; PromoTypeId 2 binds to PromoType.Video.
            var shapes = _site.Content.UpdateEditor(item, new Updater("PromoPart.Header", "H", "PromoPart.Text", "T", "PromoPart.Link", "/l",
                "PromoPart.VideoUrl", "http://v", "PromoPart.PromoTypeId", "2"));

            var part = item.As<PromoPart>();
            Assert.Equal(new[] { "H", "T", "/l", "http://v" }, new[] { part.Header, part.Text, part.Link, part.VideoUrl });
            Assert.Equal(PromoType.Video, part.PromoType);
            var shape = Shape(shapes, "Parts_Promo_Edit");
            PromoPartViewModel model = shape.Model;
            // For a video promo, ShowVideo is expected to be block.
            Assert.Equal("Parts/Promo|True|block", string.Join("|", shape.TemplateName, model.IncludeTextAndLink, model.ShowVideo));
        }

        [Fact]
        public void PromoDisplay_ImageVideoOrNothing()
        {
            TypePart("PromoPart").Settings["PromoSettings.IncludeTextAndLink"] = "True";
            // A promo type of 0 is neither image nor video, and no shape is built for it.
            Assert.Empty(_site.Content.BuildDisplay(NewPromo(0).ContentItem));
            var part = NewPromo(PromoType.Image);
            var image = Shape(_site.Content.BuildDisplay(part.ContentItem), "Parts_Promo_Image");
            // The image shape carries the part's PromoImage field itself, not a copy.
            Assert.Same(part.Fields.Single(f => f.Name == "PromoImage"), image.ImageField);
            Assert.Equal("H|T|/l|True", string.Join("|", image.Header, image.Text, image.Link, image.IncludeTextAndLink));
            Assert.Equal("http://v", Shape(_site.Content.BuildDisplay(NewPromo(PromoType.Video).ContentItem), "Parts_Promo_Video").VideoUrl);
        }

        [Fact]
        public void PromoExportImport_RoundTrip()
        {
            var part = NewPromo(PromoType.Image);
            // Export and then import gives a new item with a new Id that carries the same promo
            // type and the four texts.
            var copy = _site.Content.Import(_site.Content.Export(part.ContentItem)).As<PromoPart>();
            Assert.NotEqual(part.ContentItem.Id, copy.ContentItem.Id);
            Assert.Equal(PromoType.Image, copy.PromoType);
            Assert.Equal(new[] { "H", "T", "/l", "http://v" }, new[] { copy.Header, copy.Text, copy.Link, copy.VideoUrl });
        }

        [Fact]
        public void Settings_StoredOnlyWhenValidAndReadBack()
        {
            var events = _site.Resolve<IEnumerable<IContentDefinitionEditorEvents>>().ToList();
            var promo = events.OfType<PromoSettingsEvents>().Single();
            var header = events.OfType<HeaderEditorEvents>().Single();
            // ToList enumerates the result, because an events method written as an iterator, as
            // the base class's are, does nothing until enumerated; the lower-case true still binds
            // to the bool.
            promo.TypePartEditorUpdate(new ContentTypePartDefinitionBuilder(TypePart("PromoPart")), new Updater("PromoSettings.IncludeTextAndLink", "true")).ToList();
            Assert.True(((PromoSettings)promo.TypePartEditor(TypePart("PromoPart")).Single().Model).IncludeTextAndLink);
            // The header events answer only for HeaderPart, so they give nothing for PromoPart.
            Assert.Empty(header.TypePartEditor(TypePart("PromoPart")));

            // An empty Folder makes the update invalid: one editor template comes back, the model
            // state turns invalid and no setting is written.
            var refused = new Updater("HeaderSettings.Folder", "", "HeaderSettings.InitialUploadWidth", "900");
            Assert.Single(header.TypePartEditorUpdate(new ContentTypePartDefinitionBuilder(TypePart("HeaderPart")), refused));
            Assert.False(refused.ModelState.IsValid);
            Assert.Empty(TypePart("HeaderPart").Settings);
            header.TypePartEditorUpdate(new ContentTypePartDefinitionBuilder(TypePart("HeaderPart")), new Updater("HeaderSettings.Folder", "Heroes", "HeaderSettings.InitialUploadWidth", "900")).ToList();
            var settings = (HeaderSettings)header.TypePartEditor(TypePart("HeaderPart")).Single().Model;
            // InitialUploadHeight was not posted, and 256 is what is read back for it.
            Assert.Equal("Heroes|900|256", string.Join("|", settings.Folder, settings.InitialUploadWidth, settings.InitialUploadHeight));
        }

        [Theory]
        [InlineData("Riders.Promo", "promo", "promo.js")]
        [InlineData("Riders.Promo", "jcrop", "jquery.Jcrop.css")]
        [InlineData("Riders.Header", "header", "header.js")]
        public void ResourceManifest_DefinesModuleResources(string module, string name, string url)
        {
            var builder = new ResourceManifestBuilder();
            // Picking the provider by its assembly's name tests each module's own manifest.
            _site.Resolve<IEnumerable<IResourceManifestProvider>>().Single(p => p.GetType().Assembly.GetName().Name == module).BuildManifests(builder);
            Assert.Equal(url, builder.Manifests.SelectMany(m => m.Resources).Single(r => r.Name == name).Url);
        }

        [Fact]
        public void HeaderEditor_TypeSettingsAndAspectRatio()
        {
            TypePart("HeaderPart").Settings["HeaderSettings.Folder"] = "Heroes";
            var item = _site.NewPage();
            // HeaderTypeId 1 binds to Full_width_hero_image.
            var shapes = _site.Content.UpdateEditor(item, new Updater("HeaderPart.HeaderTypeId", "1", "HeaderPart.VideoUrl", "http://v"));

            HeaderPart model = Shape(shapes, "Parts_Header_Edit").Model;
            Assert.Same(item.As<HeaderPart>(), model);
            Assert.Equal(HeaderType.Full_width_hero_image, model.HeaderType);
            // Only Folder was set on the type part, yet InitialUploadWidth comes back as 770 and
            // KeepAspectRatio is expected to be true.
            Assert.Equal("http://v|True|Heroes|770", string.Join("|", model.VideoUrl, model.KeepAspectRatio, model.HeaderSettings.Folder, model.HeaderSettings.InitialUploadWidth));
        }

        [Fact]
        public void HeaderDisplay_EachHeaderType()
        {
            var part = _site.NewPage().As<HeaderPart>();
            var field = (ImageUploadField)part.Fields.Single(f => f.Name == "HeaderImage");
            field.ImagePath = "/Media/h.jpg";
            field.FileName = "h.jpg";
            part.VideoUrl = "http://v";
            // With HeaderType left unset, nothing is displayed, even though the image and the
            // video are filled in.
            Assert.Empty(_site.Content.BuildDisplay(part.ContentItem));

            part.HeaderType = HeaderType.Full_width_hero_image;
            var hero = Shape(_site.Content.BuildDisplay(part.ContentItem), "Parts_Header_ImageHero");
            // The hero shape takes its title from the field's FileName.
            Assert.Equal("/Media/h.jpg|h.jpg", hero.ImagePath + "|" + hero.ImageTitle);
            part.HeaderType = HeaderType.Full_width_hero_video;
            Assert.Equal("http://v", Shape(_site.Content.BuildDisplay(part.ContentItem), "Parts_Header_VideoHero").VideoUrl);
            part.HeaderType = HeaderType.Body_width_video;
            Assert.Equal("http://v", Shape(_site.Content.BuildDisplay(part.ContentItem), "Parts_Header_VideoBody").VideoUrl);
        }

        [Fact]
        public void MainMenuEditor_Template()
        {
            var page = _site.NewPage();
            var shape = Shape(_site.Content.BuildEditor(page), "Parts_MainMenu_Edit");
            Assert.Equal("Parts/MainMenu", (string)shape.TemplateName);
            // The editor's model is the page's MainMenuPart itself.
            Assert.Same(page.As<MainMenuPart>(), shape.Model);
        }

        [Fact]
        public void OptionLists_SpacedTextAndIntValues()
        {
            var item = _site.NewPage();
            var header = item.As<HeaderPart>().HeaderOptions.ToList();
            // Option texts are the enum names with underscores turned into spaces; entry 1 is
            // Full_width_hero_image.
            Assert.Equal("Full width hero image", header[1].Text);
            Assert.Equal(new[] { "0", "1", "2", "3" }, header.Select(o => o.Value));
            // The promo options start at 1, with no entry for 0.
            Assert.Equal(new[] { "1", "2" }, item.As<PromoPart>().PromoOptions.Select(o => o.Value));
        }
    }
}
