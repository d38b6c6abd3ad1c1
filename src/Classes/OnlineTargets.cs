/*
 * Supplies the fixed addresses the client uses as read-only static properties. They cover store
 * tile search, overview, score and install requests, the package and preview CDN bases, and the
 * update check.
 */
namespace MetroSidebar.Classes
{
    public class OnlineTargets
    {
        public static string TileSearch
        {
            get{ return "http://store28.appvendor.example/tiles/search"; }
        }

        public static string TileOverview
        {
            get { return "http://store28.appvendor.example/tiles/overview"; }
        }

        public static string TileScore
        {
            get { return "http://store28.appvendor.example/tiles/score"; }
        }

        public static string TileInstall
        {
            get { return "http://store28.appvendor.example/tiles/install"; }
        }

        public static string CdnPackage
        {
            get { return "https://cdn.store.appvendor.example/pkg/"; }
        }

        public static string CdnPreview
        {
            get { return "http://cdn.store.appvendor.example/previews/"; }
        }

        public static string SystemUpdate
        {
            get { return "https://update.appvendor.example/check/"; }
        }

        /// <summary>
        /// The store's search with an empty key, page 0.
        /// </summary>
        public static string SearchFuelCheck
        {
            // Built by appending a query string to TileSearch, so changing TileSearch also changes
            // this address.
            get { return TileSearch + "?key=&p=0&t=0"; }
        }
    }
}
