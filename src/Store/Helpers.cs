/*
 * Turns a numeric store category code into the label shown on a tile's detail view, with each of
 * the codes 1 through 18 mapped to one fixed name.
 */
namespace MetroSidebar.Store
{
   public class Helpers
    {
        public static string CategoryToText(int category)
        {
            switch (category)
            {
                case 1:
                    return "Art and Design";
                case 2:
                    return "Books";
                case 3:
                    return "Business";
                case 4:
                    return "Education";
                case 5:
                    return "Entertainment";
                case 6:
                    return "Financial";
                case 7:
                    return "Games";
                case 8:
                    return "Health & Lifestyle";
               case 9:
                    return "Music";
               case 10:
                    return "News and Weather";
               case 11:
                    return "Photography";
               case 12:
                    return "Productivity";
               case 13:
                    return "Shopping";
               case 14:
                    return "Sports";
               case 15:
                    return "Social";
               case 16:
                    return "Travel";
               case 17:
                    return "TV and Movies";
               case 18:
                    return "Utilities";
            }
            // Reached only when no case matched, because every case returns, so 0, negatives and
            // 19 or more all read "Other". GetInfo in OverviewCtrl passes the tile's parsed
            // "category" attribute, so 7 reads "Games".
            return "Other";
        }
    }
}
