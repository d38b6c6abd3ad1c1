using MetroSidebar.Classes;
using Xunit;

namespace MetroSidebar.Tests
{
    public class StoreTests
    {
        [Fact]
        public void AutoSearchTellsWhetherTheStoreAnswersWithTiles()
        {
            using (LocalServer store = new LocalServer(r => r.Url.Query.Contains("key=") ? "<tiles><tile name=\"Clock\" id=\"1\"/></tiles>" : "<html/>"))
            {
                Assert.True(AutoSearchFuel.Search(store.Url + "tiles/search?key=&p=0&t=0"));
                Assert.False(AutoSearchFuel.Search(store.Url + "tiles/search"));
            }
            Assert.False(AutoSearchFuel.Search("http://127.0.0.1:" + LocalServer.FreePort() + "/tiles/search?key=&p=0&t=0"));
        }
    }
}
