/*
 * Exercises the store helpers against a LocalServer whose reply a lambda picks from each request
 * URL, and against a free port where nothing listens. The constructor gives each test its own
 * XDG_CONFIG_HOME, and the cache test then checks that emptying the shared folder also resets the
 * expiry flag.
 */
using System;
using System.IO;
using System.Text;
using MetroSidebar.Classes;
using MetroSidebar.Store;
using MetroSidebar.Store.Classes;
using MetroSidebarLib;
using Xunit;

namespace MetroSidebar.Tests
{
    [Collection("AppData")]
    public class StoreTests
    {
        public StoreTests()
        {
            // xUnit makes a new instance for each test, so each test gets a fresh directory; the
            // variable is process-wide, and tests of one collection do not run in parallel with
            // each other.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        }

        [Fact]
        public void AutoSearchTellsWhetherTheStoreAnswersWithTiles()
        {
            // Sends a one-tile document only when the query contains key=, and an HTML page
            // otherwise.
            using (LocalServer store = new LocalServer(r => r.Url.Query.Contains("key=") ? "<tiles><tile name=\"Clock\" id=\"1\"/></tiles>" : "<html/>"))
            {
                Assert.True(AutoSearchFuel.Search(store.Url + "tiles/search?key=&p=0&t=0"));
                Assert.False(AutoSearchFuel.Search(store.Url + "tiles/search"));
            }
            // Nothing listens on a free port, so Search must report false instead of throwing.
            Assert.False(AutoSearchFuel.Search("http://127.0.0.1:" + LocalServer.FreePort() + "/tiles/search?key=&p=0&t=0"));
        }

        [Fact]
        public void StoreRepliesAreReadInTheirDeclaredEncodingAndEchoTheUrl()
        {
            string document = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\n<tiles><tile name=\"Café\"/></tiles>";
            string singleQuoted = document.Replace('"', '\'');
            using (LocalServer store = new LocalServer(r => r.Url.Query.Contains("id=2") ? singleQuoted : document, Encoding.Latin1))
            {
                string url = store.Url + "tiles/overview?id=1";

                // With true the URL is appended after the body; é only matches if the body is
                // decoded as the declared Latin-1.
                Assert.Equal(document + url, WebXmlHelper.GetXml(url, true));
                Assert.Equal(document, WebXmlHelper.GetXml(url, false));
                Assert.Equal(singleQuoted, WebXmlHelper.GetXml(store.Url + "tiles/overview?id=2", false));
            }
            Assert.Equal("", WebXmlHelper.GetXml("http://127.0.0.1:" + LocalServer.FreePort() + "/tiles/overview?id=1", true));
        }

        [Fact]
        public void ExpiredPreviewCacheIsEmptiedAndRestarted()
        {
            string preview = GeneralHelper.AppData_SharedFolder + "clock.png";
            File.WriteAllText(preview, "old");
            Assert.True(CacheHelper.IsCacheExpired);

            CacheHelper.EmptyCache();

            Assert.False(File.Exists(preview));
            Assert.False(CacheHelper.IsCacheExpired);
        }
    }
}
