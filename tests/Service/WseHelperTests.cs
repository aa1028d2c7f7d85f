/*
 * Calls WseHelper against the ClientHandler service named in this project's app.config. It checks
 * the menu XML built from a store's basic data, the running total of unfinished orders and the
 * store-code lookup. The static constructor copies the service URL into the library's settings
 * before any test here makes a call.
 */
using System;
using System.Configuration;
using System.Data;
using System.Xml;
using V8WseHelper;
using Xunit;

namespace jalvivik.tests.service
{
    // L2 through the ClientHandler stand-in (stubs/ClientHandler, started by service.sh); the URL comes from app.config.
    public class WseHelperTests
    {
        private static readonly Guid Store = new Guid("10000000-0000-0000-0000-000000000001");

        static WseHelperTests()
        {
            // Mono's settings provider reads <entry assembly>.config, and a test domain has none: the URL of this
            // project's app.config is handed to V8WseHelper's Settings here.
            const string key = "V8WseHelper_com_telnerel_cpv81_ClientHandler_ClientHandler";
            // The section comes from this test assembly's own config. Settings.Default is reached
            // by reflection, and its URL entry is overwritten by key.
            var section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/V8WseHelper.Properties.Settings");
            var settings = (ApplicationSettingsBase)typeof(WseHelper).Assembly.GetType("V8WseHelper.Properties.Settings").GetProperty("Default").GetValue(null);
            settings[key] = section.Settings.Get(key).Value.ValueXml.InnerText;
        }

        [Fact]
        public void MenuOfTheStoreHasRootItemsChildrenAndPricedAlbums()
        {
            var wse = new WseHelper();
            // Store code gives the id, the id gives the basic data, and the basic data gives the
            // menu document.
            XmlDocument menu = wse.initMenuXml(wse.getBasicData(wse.getStoreId("0001")));

            XmlNodeList roots = menu.SelectNodes("/root/menu/item");
            Assert.Equal(new[] { "相册", "台历" }, new[] { roots[0].Attributes["label"].Value, roots[1].Attributes["label"].Value });
            XmlNodeList children = roots[0].SelectNodes("item");
            Assert.Equal(2, children.Count);
            Assert.Equal("婚纱相册", children[1].Attributes["label"].Value);
            Assert.Equal("50000000000000000000000000000012", children[1].Attributes["diycategoryid"].Value);
            XmlElement album = (XmlElement)menu.SelectSingleNode("/root/albumlist/album[@albumname='浪漫婚纱册']");
            // Prices come out as text with two decimals.
            Assert.Equal("2", album.GetAttribute("id"));
            Assert.Equal("120.00", album.GetAttribute("baseprice"));
            Assert.Equal("3.00", album.GetAttribute("pageprice"));
            Assert.Equal("婚纱相册", album.GetAttribute("categoryname"));
            Assert.Equal(3, menu.SelectNodes("/root/albumlist/album").Count);
        }

        [Fact]
        public void UnfinishedOrderCountsUntilCleared()
        {
            var wse = new WseHelper();
            Guid user = Guid.NewGuid();
            // A fresh user id means the total counts only these two rows: 12.50 + 7.50 = 20.00.
            Assert.Equal(1, wse.InsertUncompleteOrder(Guid.NewGuid(), 12.50m, user));
            wse.InsertUncompleteOrder(Guid.NewGuid(), 7.50m, user);
            Assert.Equal(20.00m, wse.getUncompleteOrderAmount(user));

            // Clearing takes no user, so its count can include rows from elsewhere; it is at least
            // the two added here.
            Assert.True(wse.ClearUncompleteOrderAmount() >= 2);
            Assert.Equal(0m, wse.getUncompleteOrderAmount(user));
        }

        [Fact]
        public void UnknownStoreCodeGivesEmptyGuid()
        {
            var wse = new WseHelper();
            Assert.Equal(Guid.Empty, wse.getStoreId("9999"));
            Assert.Equal(Store, wse.getStoreId("0001"));
        }

        [Fact]
        public void NamesWithXmlCharactersStayText()
        {
            var wse = new WseHelper();
            DataSet ds = wse.getBasicData(Store);
            // Names with an apostrophe, angle brackets and ampersands are put into the data before
            // the menu is built.
            ds.Tables["DiyProduct"].Rows[0]["Name"] = "Tom's <album> & co";
            ds.Tables["DiyCategory"].Rows[0]["Name"] = "A&B";
            XmlDocument menu = wse.initMenuXml(ds);
            // The XPath compares against the raw names, so a match means they were kept as
            // attribute text.
            Assert.NotNull(menu.SelectSingleNode("/root/albumlist/album[@albumname=\"Tom's <album> & co\"]"));
            Assert.NotNull(menu.SelectSingleNode("/root/menu//item[@label='A&B']"));
        }
    }
}
