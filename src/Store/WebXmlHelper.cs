/*
 * Downloads a text document over HTTP through the system proxy with the default credentials and
 * returns it as one string. The XML encoding declaration on the first line, if present, picks the
 * decoder.
 */
using System;
using System.IO;
using System.Text;
using System.Net;

namespace MetroSidebar.Store
{
public class WebXmlHelper
{
	public static System.Net.WebProxy Proxy;
	
	/// <summary>
	/// Returns an empty string for a null or empty URL and on any failure. An empty response also
	/// returns an empty string, because ReadLine gives null and Contains then throws into the
	/// catch.
	/// </summary>
	public static string GetXml(string url, bool parseUrl)
	{
		if (string.IsNullOrEmpty(url)) {
			return string.Empty;
		}
		using System.Net.WebClient webClient = new System.Net.WebClient();
		System.Net.IWebProxy systemWebProxy = System.Net.WebRequest.GetSystemWebProxy();
		systemWebProxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
		webClient.UseDefaultCredentials = true;
		webClient.Proxy = systemWebProxy;
		webClient.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 8.0) (compatible; MSIE 8.0; Windows NT 5.1;)";
		System.IO.StreamReader streamReader = null;
		try {
			streamReader = new System.IO.StreamReader(webClient.OpenRead(url));
			string firstLine = streamReader.ReadLine();
			// A declaration such as encoding="utf-8" or encoding='utf-8' gives the name starting 10
			// characters after "encoding", up to the next quote.
			if (firstLine.Contains("encoding")) {
				string encodingName = firstLine.Substring(firstLine.IndexOf("encoding") + 10);
				encodingName = encodingName.Substring(0, encodingName.IndexOfAny(new[] { '"', '\'' }));
				streamReader.Close();
				// Opens a second request, because the first reader has already consumed bytes with
				// the wrong encoding. The new reader starts from the top and reads the declaration
				// line again, so firstLine is cleared to avoid duplicating it.
				streamReader = new StreamReader(webClient.OpenRead(url), Encoding.GetEncoding(encodingName));
				firstLine = "";
			} else if (!streamReader.EndOfStream) {
				// ReadLine dropped the first line's break.
				firstLine += "\n";
			}
		
			if (parseUrl)
			{
				// The URL is appended straight after the content with no separator.
				return firstLine + streamReader.ReadToEnd() + url;
			}
			return firstLine + streamReader.ReadToEnd();
		}catch {
			return string.Empty;
		} finally {
			if (streamReader != null) streamReader.Close();
		}
		
	}
}
}
