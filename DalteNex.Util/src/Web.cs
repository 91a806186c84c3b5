/*
 * Wraps HttpWebRequest for simple GET, POST and PUT calls. The public helpers all go through one
 * private PostWebPage. It appends query data, sends an HTTP/1.0 request without keep-alive and
 * with a 10-second timeout, writes any body with an explicit length, and returns the response only
 * when its status is 200. The ReadResponse helpers layer a wrapped stream, a text reader using the
 * response charset, or an XML reader over that response. EncodeQueryData builds the URL-encoded
 * strings used for both query strings and form bodies.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace DalteNex.Util
{
	/// <summary>
	/// Utility class for managing http resources.
	/// </summary>
	public sealed class Web
	{
		public Web()
		{
		}

		/// <summary>
		/// Multiplied by 1000 below, giving a request timeout of 10000 ms.
		/// </summary>
		private const int webServiceTimeoutSeconds = 10;

		public static HttpWebResponse GetWebPage(string url, StringHash getData)
		{
			return PostWebPage(url, "GET", getData, null, null, null);
		}

		public static HttpWebResponse PostWebPage(string url, StringHash postData)
		{
			// The form fields become an ASCII, URL-encoded body sent as
			// application/x-www-form-urlencoded.
			return PostWebPage(url, "POST", null, postData, "application/x-www-form-urlencoded", null);
		}

		/// <summary>
		/// Query values go into the URL while content is sent as the raw body with the given MIME
		/// type.
		/// </summary>
		public static HttpWebResponse PutWebPage(string url, StringHash getData, string mimeType, byte[] content)
		{
			return PostWebPage(url, "PUT", getData, null, mimeType, content);
		}

		public static Stream ReadResponseComplete(HttpWebResponse response)
		{
			return new SolidStream(response.GetResponseStream(), true, false, false);
		}

		public static TextReader ReadResponseAsText(HttpWebResponse response)
		{
			Encoding encoding = null;

			try
			{
				// If the response charset is not a known encoding name, GetEncoding throws. That
				// exception is swallowed, and the code falls back to UTF-8 below.
				encoding = Encoding.GetEncoding(response.CharacterSet);
			}
			catch
			{
			}

			if (encoding == null)
				encoding = Encoding.UTF8; // most likely assumption

			return new StreamReader(ReadResponseComplete(response), encoding);
		}

		public static XmlReader ReadResponseAsXml(HttpWebResponse response)
		{
			XmlTextReader xmlReader = new XmlTextReader(ReadResponseAsText(response));
			// Whitespace-only nodes are skipped, so callers see only content nodes.
			xmlReader.WhitespaceHandling = WhitespaceHandling.None;
			return xmlReader;
		}

		private static HttpWebResponse PostWebPage(string url, string method, StringHash getData, StringHash postData, string contentType, byte[] content)
		{
			Log.Write(LogLevel.TRACE, "{1}: {0}", url, method);

			// The query is appended after a question mark; for two pairs this gives
			// url?k1=v1&k2=v2.
			if (getData != null)
				url = url + "?" + EncodeQueryData(getData);

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.AllowAutoRedirect = true;
			request.KeepAlive = false;
			request.ProtocolVersion = HttpVersion.Version10; // avoids problems with lack of "Content-Length" header on version 1.1
			request.Pipelined = false;
			request.Method = method;
			request.SendChunked = false;
			request.UserAgent = Product.Current.Name;
			request.Timeout = webServiceTimeoutSeconds * 1000; // ms

			// set post content type
			if (contentType != null)
				request.ContentType = contentType;

			// Form data, when given, replaces any content argument as the request body.
			if (postData != null)
				content = Encoding.ASCII.GetBytes(EncodeQueryData(postData));

			if (content != null)
			{
				// emit content
                request.ContentLength = content.Length;
				Stream writer = new SolidStream(request.GetRequestStream(), false, true, false);
				writer.Write(content, 0, content.Length);
				writer.Flush();
				writer.Close();
			}

			HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			// Any status other than 200 OK closes the response and throws with its status
			// description. The caller owns and must close a response that is returned.
			if (response.StatusCode != HttpStatusCode.OK)
			{
				response.Close();
				throw new Exception(response.StatusDescription);
			}

			return response;
		}

		private static string EncodeQueryData(StringHash query)
		{
			System.Text.StringBuilder buffer = new System.Text.StringBuilder();
			// A null query yields an empty string. Otherwise, each pair is written as key=value,
			// with an ampersand only between pairs.
			if (query != null)
			{
				bool first = true;
				foreach (StringHash.Pair pair in query)
				{
					if (! first)
						buffer.Append("&");
					first = false;
					buffer.Append(Internet.UrlEncode(pair.Key));
					buffer.Append("=");
					buffer.Append(Internet.UrlEncode(pair.Value));
				}
			}
			
			return buffer.ToString();
		}
	}
}
