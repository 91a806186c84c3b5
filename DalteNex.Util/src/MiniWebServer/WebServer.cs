using System;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.IO;
using System.Text;
using System.Collections;

namespace DalteNex.Util.MiniWebServer
{
	/// <summary>
	/// All handlers must support HandlesPath(), Serialize() and implement *one* of WriteResponse().
	/// (In most cases GetMimeType() will be right, too.)  For text handlers, use WebPageTextHandlerBase
	/// (or WebPageXmlHandlerBase or WebPageHtmlHandlerBase) instead.
	/// </summary>
	public interface IWebPageHandler
	{
		/// <summary>
		/// Determine if this page handler handles the given path
		/// </summary>
		/// <param name="path">http path</param>
		/// <returns>true if it does</returns>
		bool HandlesPath (string path);

		/// <summary>
		/// Determine if this page handler needs to do serialized access
		/// </summary>
		/// <param name="path">http path</param>
		/// <returns>true to serialize calls to WriteResponse for this page</returns>
		bool Serialize (string path);

		/// <summary>
		/// What mime type to send back as the HTTP response
		/// </summary>
		/// <param name="path">http path</param>
		/// <returns>mime header</returns>
		string GetMimeType (string path);

		/// <summary>
		/// What HTTP code (403, 404, 200, etc) to send back
		/// </summary>
		/// <param name="path">http path</param>
		/// <param name="requestMimeHeader">httpheader</param>
		/// <param name="requestQuery">http ?query</param>
		/// <returns>HTTP code</returns>
		int GetHttpResponseCode (string path, StringHash requestMimeHeader, StringHash requestQuery);

		/// <summary>
		/// Do something after the initial headers are written
		/// </summary>
		/// <param name="writer">the writer to use for content</param>
		/// <param name="requestMimeHeader">the request mime header</param>
		/// <param name="requestQuery">the request query</param>
		void WriteResponse (Stream writer, StringHash requestMimeHeader, StringHash requestQuery);
	}

	/// <summary>
	/// This base writes UTF-8 text through a TextWriter; subclasses give only the text subtype and
	/// the text body.
	/// </summary>
	public abstract class WebPageTextHandlerBase : IWebPageHandler
	{
		/// <summary>
		/// Determine if this page handler handles the given path
		/// </summary>
		/// <param name="path">http path</param>
		/// <returns>true if it does</returns>
		public abstract bool HandlesPath (string path);

		/// <summary>
		/// Determine if this page handler needs to do serialized access
		/// </summary>
		/// <param name="path">http path</param>
		/// <returns>true to serialize calls to WriteResponse for this page</returns>
		public abstract bool Serialize (string path);

		/// <summary>
		/// What mime type to send back as the HTTP response
		/// </summary>
		/// <param name="path">http path</param>
		/// <returns>subtype</returns>
		protected abstract string GetTextMimeType (string path);

		/// <summary>
		/// What HTTP code (403, 404, 200, etc) to send back
		/// </summary>
		/// <param name="path">http path</param>
		/// <param name="requestMimeHeader">httpheader</param>
		/// <param name="requestQuery">http ?query</param>
		/// <returns>HTTP code</returns>
		public virtual int GetHttpResponseCode (string path, StringHash requestMimeHeader, StringHash requestQuery)
		{
			return 200;
		}

		/// <summary>
		/// What mime type to send back as the HTTP response
		/// </summary>
		/// <param name="path">http path</param>
		/// <returns>mime header</returns>
		public string GetMimeType (string path)
		{
			return String.Format ("text/{0}", GetTextMimeType (path));
		}

		/// <summary>
		/// Write the response for this request
		/// </summary>
		/// <param name="writer">stream to write to</param>
		/// <param name="requestMimeHeader">for request</param>
		/// <param name="requestQuery">for request</param>
		public void WriteResponse (Stream writer, StringHash requestMimeHeader, StringHash requestQuery)
		{
			TextWriter tw = new StreamWriter (writer, Encoding.UTF8);
			try {
				WriteResponse (tw, requestMimeHeader, requestQuery);
			} finally {
				// The writer is flushed but not closed, so the socket stream stays open for the
				// caller to close.
				tw.Flush ();
			}
		}

		protected abstract void WriteResponse (TextWriter writer, StringHash requestMimeHeader, StringHash requestQuery);
	}

	public abstract class WebPageHtmlHandlerBase : WebPageTextHandlerBase
	{
		/// <summary>
		/// What mime type to send back as the HTTP response
		/// </summary>
		/// <param name="path">http path</param>
		/// <returns>Must be one of the valid MIME text subtypes</returns>
		protected override string GetTextMimeType (string path)
		{
			return "html";
		}
	}

	/// <summary>
	/// Base class for page handler that just writes XML
	/// </summary>
	public abstract class WebPageXmlHandlerBase : WebPageTextHandlerBase
	{
		/// <summary>
		/// What mime type to send back as the HTTP response
		/// </summary>
		/// <param name="path">http path</param>
		/// <returns>Must be one of the valid MIME text subtypes</returns>
		protected override string GetTextMimeType (string path)
		{
			return "xml";
		}

		protected override void WriteResponse (TextWriter writer, StringHash requestMimeHeader, StringHash requestQuery)
		{
			XmlTextWriter xw = new XmlTextWriter (writer);
			try {
				xw.Formatting = Formatting.None;
				// The document is declared standalone; subclasses write only the elements between
				// the start and end of the document.
				xw.WriteStartDocument (true);
				WriteResponse (xw, requestMimeHeader, requestQuery);
				xw.WriteEndDocument ();
			} finally {
				xw.Flush ();
			}
		}
		protected abstract void WriteResponse (XmlWriter writer, StringHash requestMimeHeader, StringHash requestQuery);
	}

	/// <summary>
	/// A small web server for internal use inside applications
	/// Serves graphs and other internal info in a human-readable format.
	/// </summary>
	public class WebServer : IDisposable
	{
		/// <summary>
		/// Create the server
		/// </summary>
		/// <param name="port">port to listen on</param>
		/// <param name="maxConnections">maximum number of simultaneous connections</param>
		public WebServer (int port, int maxConnections)
		{
			_port = port;
			// The listener binds only to the first address that "localhost" resolves to, so it
			// cannot be reached from other hosts.
			_tcpListener = new TcpListener (Dns.GetHostEntry ("localhost").AddressList[0], _port);
			_tcpListener.Start ();
			_pool = new ThreadPool ("WebServerClientPool", maxConnections, 0);
			_listenerThread = new Thread (new ThreadStart (ServerMain));
			_listenerThread.IsBackground = true;
			_listenerThread.Name = "HTTPD:" + _port;
			_listenerThread.Start ();
		}

		/// <summary>
		/// Add a page handler to the server
		/// </summary>
		/// <param name="handler">handler to add</param>
		public void AddPageHandler (IWebPageHandler handler)
		{
			_pageHandlers.Add (handler);
		}

		#region disposal
		/// <summary>
		/// Release the TCP listen resource and stop the thread pool.
		/// </summary>
		public void Dispose ()
		{
			if (_listenerThread != null) {
				_listenerThread.Abort ();
				_listenerThread = null;
			}
			if (_tcpListener != null) {
				_tcpListener.Stop ();
				_tcpListener = null;
			}
			_pool.Dispose ();
		}
		#endregion

		#region internals
		/// <summary>
		/// maintain a connection to the client
		/// </summary>
		void ServerMain ()
		{
			while (true) {
				try {
					Log.Write (LogLevel.TRACE, "HTTPD: waiting for client connection");
					TcpClient tclient = _tcpListener.AcceptTcpClient ();
					// Linger is turned on, so closing the socket waits up to 60 seconds for unsent
					// reply data.
					tclient.LingerState = new LingerOption (true, 60);
					Log.Write (LogLevel.TRACE, "HTTPD: accepted client connection");
					_pool.AddJob (new ThreadPool.JobCallback (ClientConnectionJob), tclient);
				} catch (ThreadAbortException) {
					break;
				} catch (Exception ex) {
					Log.Write (LogLevel.ERROR, "HTTPD-ERROR: Server thread had error: {0}", ex);
				}
			}
		}

		/// <summary>
		/// Process a request from the client asynchronously
		/// </summary>
		/// <param name="clientTcp">TcpClient</param>
		void ClientConnectionJob (object clientTcp, IProgressProvider provider)
		{
			TcpClient tclient = (TcpClient) clientTcp;
			StreamReader sr = null;
			Stream str = null;
			StringHash queryStrings = new StringHash ();
			try {
				str = new SolidStream (tclient.GetStream (), true, true, false);
				sr = new StreamReader (str, System.Text.Encoding.UTF8);
				string method = sr.ReadLine ();
				// The request line must have exactly three space-separated parts: method, path and
				// protocol.
				string[] methodLine = method.Split (' ');
				if (methodLine.Length != 3) {
					throw new ApplicationException ("incorrect GET/POST line");
				}
				Log.Write (LogLevel.DEBUG, "HTTPD: got request: `{0}` `{1}` `{2}`", methodLine[0], methodLine[1], methodLine[2]);
				bool isPost = methodLine[0].ToLower () == "post";

				// save path and optional queries
				string filePath = methodLine[1];
				string critstr = null;
				int qidx = filePath.IndexOf ('?');
				if (qidx >= 0) {
					critstr = filePath.Substring (qidx + 1);
					filePath = filePath.Substring (0, qidx);
				}

				// get the handler
				IWebPageHandler handler = null;
				// Handlers are tried in the order they were added, and the first match is used;
				// the 404 handler matches any path, so it is used only as the fallback.
				foreach (IWebPageHandler h in _pageHandlers) {
					if (h.HandlesPath (filePath)) {
						handler = h;
						break;
					}
				}
				if (handler == null) {
					handler = _pageHandler_404;
				}

				// read the MIME headers
				StringHash mimeHeader = new StringHash ();
				string ln;
				// Header lines are read up to the blank line. Names are made lower case and a
				// repeated header keeps the last value; lines without a name before the colon are
				// skipped.
				while ((ln = sr.ReadLine ().Trim ()).Length > 0) {
					int x = ln.IndexOf (':');
					if (x > 0) {
						string head = ln.Substring (0, x).Trim ().ToLower ();
						string val = ln.Substring (x + 1).Trim ();
						Log.Write (LogLevel.DEBUG, "HTTPD: got MIME: {0}={1}", head, val);
						mimeHeader[head] = val;
					}
				}

				// read the POST contents, if POST
				if (isPost) {
					// A POST without a content-length header fails here, and the failure is
					// logged.
					int contentLen = int.Parse (mimeHeader["content-length"]);
					if (contentLen < 0) {
						throw new ApplicationException ("incorrect Content-Length");
					}
					string queryData = ReadContent (sr, contentLen);
					queryStrings.Add (StringHash.FromString (queryData, "=", "&", false, false));
				}

				// merge in the critstr, if any
				if (critstr != null) {
					// POST body fields are added before the URL query fields.
					queryStrings.Add (StringHash.FromString (critstr, "=", "&", false, false));
				}

				// dump query, mime headers
				if (Log.LogLevelThreshold >= LogLevel.DEBUG) {
					foreach (StringHash.Pair pr in queryStrings) {
						string rr = pr.Value;
						if (rr.Length > 1024) {
							rr = rr.Substring (0, 1024) + ".....";
						}
						Log.Write (LogLevel.DEBUG, "HTTPD: request: {0}: {1}", pr.Key, rr);
					}
				}

				// Send the response type in string format
				int hrv = handler.GetHttpResponseCode (filePath, mimeHeader, queryStrings);
				// Any code of 400 or above gets the reason text "Error", e.g. both 404 and 500.
				bool isError = hrv / 100 >= 4;
				Streams.WriteLine (str, "HTTP/1.1 {0} {1}", hrv, isError ? "Error" : "OK");

				// MIME headers to response...
				Streams.WriteLine (str, "Server: {0} v{1}", Product.CompanyName, Product.Current.Version);
				Streams.WriteLine (str, "Date: {0}", DateTime.Now);
				Streams.WriteLine (str, "Connection: close");
				Streams.WriteLine (str, "Pragma: no-cache");
				Streams.WriteLine (str, "Content-Type: {0}", handler.GetMimeType (filePath));
				Streams.WriteLine (str, "");
				Log.Write (LogLevel.TRACE, "HTTPD: wrote response MIME header");

				// all keep-alive etc is NOT supported (for keep-alives, loop this part of the code)
				bool sync = handler.Serialize (filePath);
				if (sync) {
					// Handlers that ask for serialization run one request at a time, locked on the
					// handler object.
					Monitor.Enter (handler);
				}
				try {
					handler.WriteResponse (str, mimeHeader, queryStrings);
				} finally {
					if (sync) {
						Monitor.Exit (handler);
					}
				}
				Log.Write (LogLevel.TRACE, "HTTPD: wrote response");
			} catch (ThreadAbortException) {
				return;
			} catch (Exception ex) {
				Log.Write (LogLevel.ERROR, "HTTPD-ERROR: Server thread had error: {0}", ex);
			} finally {
				if (sr != null)
					sr.Close ();
				if (str != null)
					str.Close ();
				tclient.Close ();
			}
		}

		/// <summary>
		/// Read the request body in pieces, so storage grows only with the data actually received
		/// </summary>
		/// <param name="sr">reader for the request</param>
		/// <param name="length">number of bytes to read</param>
		/// <returns>the body</returns>
		private static string ReadContent (StreamReader sr, int length)
		{
			StringBuilder sb = new StringBuilder ();
			// The buffer is capped at 4096 characters, so a large declared length does not by
			// itself allocate a large buffer.
			char[] buf = new char[Math.Min (length, 4096)];
			int bytesRead = 0;
			Encoder enc = Encoding.UTF8.GetEncoder ();
			while (bytesRead < length) {
				// The length counts bytes; the characters decoded through the UTF-8 reader are
				// measured back in UTF-8 bytes.
				int n = sr.Read (buf, 0, Math.Min (buf.Length, length - bytesRead));
				if (n <= 0) {
					// A connection that closes before the stated length is reached ends the
					// request with an exception.
					throw new EndOfStreamException ();
				}
				bytesRead += enc.GetByteCount (buf, 0, n, false);
				sb.Append (buf, 0, n);
			}
			return sb.ToString ();
		}
		#endregion

		#region variables
		/// <summary>
		/// Pages to use
		/// </summary>
		ArrayList _pageHandlers = new ArrayList ();

		/// <summary>
		/// 404 handler for errors
		/// </summary>
		static IWebPageHandler _pageHandler_404 = new PageHandler_404 ();

		/// <summary>
		/// The port to listen on
		/// </summary>
		int _port;
		/// <summary>
		/// The thread which listens for incoming connections and spawns new connections
		/// </summary>
		Thread _listenerThread;
		/// <summary>
		/// Listener for incoming connections
		/// </summary>
		TcpListener _tcpListener;
		/// <summary>
		/// ThreadPool for client connections
		/// </summary>
		ThreadPool _pool;
		#endregion

		#region PageHandler_404
		/// <summary>
		/// Default handler for 404 page
		/// </summary>
		class PageHandler_404 : WebPageHtmlHandlerBase
		{
			public override bool HandlesPath (string path)
			{
				return true;
			}
			public override bool Serialize (string path)
			{
				return false;
			}
			public override int GetHttpResponseCode (string path, StringHash requestMimeHeader, StringHash requestQuery)
			{
				return 404;
			}
			protected override void WriteResponse (TextWriter writer, StringHash requestMimeHeader, StringHash requestQuery)
			{
				writer.WriteLine ("<html><head>");
				writer.WriteLine ("<title>Page Not Found</title>");
				writer.WriteLine ("</head><body>");
				writer.WriteLine ("<h1>Page Not Found</h1>");
				writer.WriteLine ("<p>Check the URL.</p>");
				writer.WriteLine ("</body></html>");
			}
		}
		#endregion 404
	}
}
