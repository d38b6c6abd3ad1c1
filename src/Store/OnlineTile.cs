/*
 * Holds one store tile's listing data as get/set properties over private fields. Only Name and
 * Desc change what they receive: their setters pass the text through RemoveSpecialCharacters.
 * Stored name and description text is therefore already free of backslashes and the five XML
 * entities. Publisher, Preview, Id and Package_id keep their values exactly as given.
 */
using System;

namespace MetroSidebar.Store
{
    public class OnlineTile
    {
          private string _name;
          private string _publisher;
          /// <summary>
          /// Desc and Preview start as empty strings, so their getters return "" rather than null
          /// before any set; the other string fields start null.
          /// </summary>
          private string _desc = "";
          private string _preview = "";
          private int _score;
          private string _id;
          private string _package_id;
          
        public string Name
      {
          get
          {
              return _name;
          }
          set
          {
              // A null value reaches str.Replace inside RemoveSpecialCharacters and throws
              // NullReferenceException; the Desc setter behaves the same way.
              _name = RemoveSpecialCharacters(value);
          }
      }
          public string Publisher
          {
              get
              {
                  return _publisher;
              }
              set
              {
                  _publisher = value;
              }
          }
          public string Desc
          {
              get
              {
                  return _desc;
              }
              set
              {
                  _desc = RemoveSpecialCharacters(value);
              }
          }
          public string Preview
          {
              get
              {
                  return _preview;
              }
              set
              {
                  _preview = value;
              }
          }
          public int Score
          {
              get
              {
                  return _score;
              }
              set
              {
                  _score = value;
              }
          }
          
        public string Id
          {
              get
              {
                  return _id;
              }
              set
              {
                  _id = value;
              }
          }
          
        public string Package_id
          {
              get
              {
                  return _package_id;
              }
              set
              {
                  // OverviewCtrl.GetInfo writes this from the server's "package" attribute once
                  // the tile's details arrive.
                  _package_id = value;
              }
          }
          
        /// <summary>
        /// Removes every backslash, then decodes five XML entities, the ampersand last so that an
        /// escaped entity stays literal. Example: "Tom\'s &amp;amp; Co" becomes "Tom's &amp; Co".
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            return str.Replace("\\","").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }
    }
}
