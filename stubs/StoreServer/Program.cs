// Stand-in for the tile store, its CDN and the update server that src/Classes/OnlineTargets.cs
// names, which can't be had. It answers from its data folder: catalogue.xml, previews/ and
// update.xml; votes and installs live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace StoreServer
{
    public class CatalogueTile
    {
        public int Id;
        public string Name, Publisher, Desc, Category, Package, Folder;
        public string[] Previews;
        public int ScoreSum, Votes, Installs;

        public int Score
        {
            get { return Votes == 0 ? 0 : (int)Math.Round((double)ScoreSum / Votes, MidpointRounding.AwayFromZero); }
        }

        public string Preview(int index)
        {
            return index < Previews.Length ? Previews[index] : "";
        }
    }

    public static class Program
    {
        private const int PageSize = 20;
        private static string _data;
        private static List<CatalogueTile> _tiles;

        /// <summary>
        /// StoreServer [prefix] [data folder]; the prefix defaults to port 80 on all local names.
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://+:80/";
            _data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            _tiles = XDocument.Load(Path.Combine(_data, "catalogue.xml")).Root.Elements("tile").Select(t => new CatalogueTile
            {
                Id = (int)t.Attribute("id"),
                Name = (string)t.Attribute("name"),
                Publisher = (string)t.Attribute("publisher"),
                Desc = (string)t.Attribute("desc"),
                Category = (string)t.Attribute("category"),
                Package = (string)t.Attribute("package"),
                Folder = Path.Combine(_data, (string)t.Attribute("folder")),
                Previews = ((string)t.Attribute("previews")).Split(',', StringSplitOptions.RemoveEmptyEntries),
                ScoreSum = (int)t.Attribute("score") * (int)t.Attribute("votes"),
                Votes = (int)t.Attribute("votes"),
                Installs = (int)t.Attribute("installs"),
            }).ToList();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Store stand-in listening on " + prefix + " with " + _tiles.Count + " tiles from " + _data);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            var query = context.Request.QueryString;
            try
            {
                lock (_tiles)
                {
                    if (path == "/tiles/search")
                        Send(context, Search(query["key"] ?? "", ToInt(query["p"]), ToInt(query["t"])));
                    else if (path == "/tiles/overview")
                        Send(context, Overview(Find(query["id"])));
                    else if (path == "/tiles/score")
                        Send(context, Vote(Find(query["id"]), ToInt(query["key"])));
                    else if (path == "/tiles/install")
                        Send(context, new XElement("install", new XAttribute("installs", ++Find(query["id"]).Installs)));
                    else if (path.StartsWith("/pkg/") && path.EndsWith(".mstile"))
                        Send(context, Zip(_tiles.First(t => "/pkg/" + t.Package + ".mstile" == path).Folder));
                    else if (path.StartsWith("/previews/") && _tiles.Any(t => t.Previews.Contains(path.Substring("/previews/".Length))))
                        Send(context, File.ReadAllBytes(Path.Combine(_data, "previews", path.Substring("/previews/".Length))));
                    else if (path == "/check/")
                        Send(context, File.ReadAllBytes(Path.Combine(_data, "update.xml")));
                    else
                        context.Response.StatusCode = 404;
                }
            }
            catch (InvalidOperationException)
            {
                // No such tile or package.
                context.Response.StatusCode = 404;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                context.Response.StatusCode = 500;
            }
            Console.WriteLine(context.Response.StatusCode + " " + context.Request.Url);
            context.Response.Close();
        }

        private static int ToInt(string value)
        {
            return int.TryParse(value, out int number) ? number : 0;
        }

        private static CatalogueTile Find(string id)
        {
            return _tiles.First(t => t.Id.ToString() == id);
        }

        /// <summary>
        /// The key in the name or the description, without case; t=1 by score, t=2 by installs,
        /// else catalogue order; p a page of PageSize. Past the last page: an end mark.
        /// </summary>
        private static XElement Search(string key, int page, int order)
        {
            IEnumerable<CatalogueTile> found = _tiles.Where(t => t.Name.Contains(key, StringComparison.OrdinalIgnoreCase) || t.Desc.Contains(key, StringComparison.OrdinalIgnoreCase));
            if (order == 1)
                found = found.OrderByDescending(t => t.Score);
            else if (order == 2)
                found = found.OrderByDescending(t => t.Installs);
            List<CatalogueTile> list = found.ToList();
            if (page > 0 && page * PageSize >= list.Count)
                return new XElement("tiles", new XElement("end"));
            return new XElement("tiles", list.Skip(page * PageSize).Take(PageSize).Select(t => new XElement("tile",
                new XAttribute("name", t.Name), new XAttribute("publisher", t.Publisher), new XAttribute("desc", t.Desc),
                new XAttribute("preview", t.Preview(0)), new XAttribute("score", t.Score),
                new XAttribute("category", t.Category), new XAttribute("id", t.Id))));
        }

        private static XElement Overview(CatalogueTile t)
        {
            return new XElement("tiles", new XElement("tile",
                new XAttribute("name", t.Name), new XAttribute("publisher", t.Publisher), new XAttribute("desc", t.Desc),
                new XAttribute("preview", t.Preview(0)), new XAttribute("preview2", t.Preview(1)), new XAttribute("preview3", t.Preview(2)),
                new XAttribute("preview4", t.Preview(3)), new XAttribute("preview5", t.Preview(4)),
                new XAttribute("score", t.Score), new XAttribute("votes", t.Votes), new XAttribute("category", t.Category),
                new XAttribute("size", Zip(t.Folder).Length), new XAttribute("package", t.Package)));
        }

        private static XElement Vote(CatalogueTile t, int score)
        {
            t.ScoreSum += score;
            t.Votes++;
            return new XElement("score", new XAttribute("score", t.Score), new XAttribute("votes", t.Votes));
        }

        /// <summary>
        /// The tile folder as a zip, with its files at the root.
        /// </summary>
        private static byte[] Zip(string folder)
        {
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string file in Directory.GetFiles(folder))
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
            }
            return zip.ToArray();
        }

        private static void Send(HttpListenerContext context, XElement answer)
        {
            // No XML declaration: WebXmlHelper fetches a document twice when its first line names
            // an encoding, which would count a vote or an install twice.
            Send(context, Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting)));
        }

        private static void Send(HttpListenerContext context, byte[] body)
        {
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
