using System.Xml.Linq;
using MetroSidebar.Store;

namespace MetroSidebar.Classes
{
    public class AutoSearchFuel
    {
        /// <summary>
        /// Whether the store answers the search at url with a tiles list.
        /// </summary>
        public static bool Search(string url)
        {
            try
            {
                return XDocument.Parse(WebXmlHelper.GetXml(url, false)).Root.Name == "tiles";
            }
            catch
            {
                return false;
            }
        }
    }
}
