/*
 * Serves a repository over HTTP through an internal WebServer. Requests to paths ending in .xml
 * carry a cmd query value and get back an XML response element, with page bytes hex-encoded. The
 * paths /get-page and /put-page stream raw page bytes instead, and any other path gets an HTML
 * help page. The proxy owns both the WebServer and the Repository it is given, and its Dispose
 * releases both. The nested handlers reach the repository through the proxy's private _repo field.
 */
namespace DalteNex.Util.DataStore
{
	using System;
	using System.IO;
	using System.Net.Sockets;
	using System.Xml;

	using DalteNex.Util;
	using DalteNex.Util.MiniWebServer;

	/// <summary>
	/// An http server implementation that wraps a repository.  The data is
	/// XML encoded.
	/// </summary>
	public class HttpXmlRepositoryServerProxy : WebPageXmlHandlerBase, IDisposable
	{
		public void Dispose()
		{
			// The web server is disposed first, then the repository passed to the constructor, so
			// the proxy takes ownership of that repository.
			_webServer.Dispose();
			_repo.Dispose();
		}

		private Repository _repo;
		private WebServer _webServer;

		public HttpXmlRepositoryServerProxy(int port, int maxConnections, Repository repository)
		{
			_repo = repository;

			// The WebServer is built from the given port and maxConnections. Four handlers are
			// added: this XML command handler, the raw download and upload handlers, and a
			// catch-all help page whose HandlesPath accepts every path.
			_webServer = new WebServer(port, maxConnections);
			_webServer.AddPageHandler(this); // we handle xml output on URIs ending in ".xml"
			_webServer.AddPageHandler(new DirectContentDownloadPageHandler(this)); // but we also have a direct binary download handler
			_webServer.AddPageHandler(new DirectContentUploadPageHandler(this)); // and an upload handler
			_webServer.AddPageHandler(new CatchAllPageHandler()); // catchall that explains installation
		}

		public override bool HandlesPath(string path)
		{
			// Matching is by suffix only, so /proxy.xml and /a/b.xml both come here, and the
			// comparison is case-sensitive.
			return path.EndsWith(".xml");
		}

		public override bool Serialize(string path)
		{
			return false;
		}

		/// <summary>
		/// The query's cmd value picks one branch, and every answer sits inside one response
		/// element that the finally block closes. A branch that completes appends an empty success
		/// element. Any exception, including an unknown command, is logged and reported as
		/// error-full and error elements instead.
		/// </summary>
		protected override void WriteResponse(XmlWriter xmlWriter, StringHash requestMimeHeader, StringHash request)
		{
			xmlWriter.WriteStartElement("response");
			try
			{
				string cmd = request["cmd"];

				if (cmd == null)
				{
					// A missing cmd writes an error and returns early. No success element follows,
					// but the finally block still closes the response.
					xmlWriter.WriteElementString("error", "No command given.");
					return;
				}
				else if (cmd == "hello")
				{
					xmlWriter.WriteStartElement("server");
					// node-id is the hash code of the machine string written in uppercase hex; for
					// example, 255 becomes FF.
					xmlWriter.WriteAttributeString("node-id", Product.UniqueMachineString.GetHashCode().ToString("X"));
					xmlWriter.WriteAttributeString("vendor", Product.CompanyName);
					xmlWriter.WriteAttributeString("build-date", Transform.ConvertToXml(Product.BuildDate));
					{
						xmlWriter.WriteStartElement("capabilities");
						{
							// Lists copy-page as a capability, matching the copy-page command
							// handled further down.
							xmlWriter.WriteElementString("capability-copy-page", "true");
						}
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteEndElement();
				}
				else if (cmd == "list-pages")
				{
					xmlWriter.WriteStartElement("page-list");
					foreach (PageInfo page in _repo.GetPageList(int.MaxValue, null))
					{
						xmlWriter.WriteStartElement("page");
						// Outgoing names are escaped with Repository.EscapePageName, which mirrors
						// the UnescapePageName calls applied to incoming names in the other
						// commands.
						xmlWriter.WriteAttributeString("name", Repository.EscapePageName(page.Name));
						xmlWriter.WriteAttributeString("content-id", page.ContentId.ToString());
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteEndElement();
				}
				else if (cmd == "put-content")
				{
					// The target page is built from the unescaped name and the content-id query
					// value.
					PageInfo page = new PageInfo(Repository.UnescapePageName(request["name"]), request["content-id"]);
					Stream writer = _repo.GetPageWriter(page);
					if (writer == null)
					{
						// A null writer leads to deleting the page by name and requesting a writer
						// again, so an existing page is replaced rather than written into.
						_repo.DeletePage(page.Name);
						writer = _repo.GetPageWriter(page);
					}
					try
					{
						// The page bytes arrive hex-encoded in the data query value and are
						// written in one call. The finally closes the writer even if decoding
						// throws.
						byte[] data = ByteForm.HexStringToBytes(request["data"]);
						writer.Write(data, 0, data.Length);
					}
					finally
					{
						writer.Close();
					}
				}
				else if (cmd == "get-content")
				{
					Stream reader = _repo.LoadPageStream(new PageInfo(Repository.UnescapePageName(request["name"]), request["content-id"]));
					try
					{
						xmlWriter.WriteStartElement("page-data");
						// Reads in 512-byte chunks and appends each as hex text inside one
						// page-data element. A 1300-byte page yields chunks of 512, 512 and 276
						// bytes, then Read returns 0 and the loop ends.
						byte[] buffer = new byte[512];
						while (true)
						{
							int count = reader.Read(buffer, 0, buffer.Length);
							if (count <= 0)
								break;
							xmlWriter.WriteString(ByteForm.BytesToHexString(buffer, 0, count));
						}
						xmlWriter.WriteEndElement();
					}
					finally
					{
						reader.Close();
					}
				}
				else if (cmd == "delete-page")
				{
					_repo.DeletePage(Repository.UnescapePageName(request["name"]));
				}
				else if (cmd == "optimize")
				{
					_repo.Optimize();
				}
				else if (cmd == "copy-page")
				{
					// CopyPage takes the destination before the source, so dst and dst-id are
					// passed first.
					_repo.CopyPage(new PageInfo(Repository.UnescapePageName(request["dst"]), request["dst-id"]), 
						new PageInfo(Repository.UnescapePageName(request["src"]), request["src-id"]));
				}
				else
				{
					// Unknown commands throw, so the catch reports them like any other failure.
					throw new ApplicationException("Unknown command: " + cmd);
				}

				xmlWriter.WriteElementString("success", ""); // if completes, send success
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.TRACE, "Server Exception: {0}", e);
				// Writing the error may itself fail, so any exception here is swallowed, letting
				// the finally still close the element.
				try
				{
					xmlWriter.WriteElementString("error-full", e.ToString());
					xmlWriter.WriteElementString("error", e.Message);
				}
				catch
				{
				}
			}
			finally
			{
				xmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// Returns a INTERNAL stream file (stored in the .attic) to the user for download
		/// </summary>
		private class DirectContentDownloadPageHandler : IWebPageHandler
		{
			/// <summary>
			/// Back-reference used only to reach the proxy's repository.
			/// </summary>
			private HttpXmlRepositoryServerProxy _server;
			public DirectContentDownloadPageHandler(HttpXmlRepositoryServerProxy server)
			{
				_server = server;
			}

			public bool HandlesPath(string path)
			{
				// Exact match on the path /get-page, unlike the proxy's suffix rule.
				return path == "/get-page";
			}

			public bool Serialize(string path)
			{
				return false;
			}

			public string GetMimeType(string path)
			{
				return "application/x-page-content";
			}

			public int GetHttpResponseCode(string path, StringHash requestMimeHeader, StringHash requestQuery)
			{
				return 200;
			}

			/// <summary>
			/// Copies the raw page bytes named by the name and content-id query values straight
			/// into the client stream, with no hex encoding. CopyStream takes the destination
			/// first, as in the upload handler. The page stream is closed afterwards, even on
			/// failure.
			/// </summary>
			public void WriteResponse(Stream writer, StringHash requestMimeHeader, StringHash requestQuery)
			{
				Stream reader = _server._repo.LoadPageStream(new PageInfo(Repository.UnescapePageName(requestQuery["name"]), requestQuery["content-id"]));
				try
				{
					Streams.CopyStream(writer, reader);
				}
				finally
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Uploads a INTERNAL stream file (stored in the .attic)
		/// </summary>
		private class DirectContentUploadPageHandler : IWebPageHandler
		{
			private HttpXmlRepositoryServerProxy _server;
			public DirectContentUploadPageHandler(HttpXmlRepositoryServerProxy server)
			{
				_server = server;
			}

			public bool HandlesPath(string path)
			{
				return path == "/put-page";
			}

			public bool Serialize(string path)
			{
				return false;
			}

			public string GetMimeType(string path)
			{
				return "application/x-page-content-ack";
			}

			public int GetHttpResponseCode(string path, StringHash requestMimeHeader, StringHash requestQuery)
			{
				return 200;
			}

			public void WriteResponse(Stream client, StringHash requestMimeHeader, StringHash requestQuery)
			{
				// Same replace-on-null rule as the put-content command: a null writer means the
				// page is deleted and a writer is requested again.
				PageInfo page = new PageInfo(Repository.UnescapePageName(requestQuery["name"]), requestQuery["content-id"]);
				Stream writer = _server._repo.GetPageWriter(page);
				if (writer == null)
				{
					Log.Trace("Having to delete existing page!");
					_server._repo.DeletePage(page.Name);
					writer = _server._repo.GetPageWriter(page);
				}
				try
				{
					// The request body read from client is copied into the page stream.
					Streams.CopyStream(writer, client);
				}
				finally
				{
					// The acknowledgement line is written to the client whether or not the copy
					// succeeded, and before the page stream is closed.
					Streams.WriteLine(client,"Write complete.");
					writer.Close();
				}
			}
		}

		/// <summary>
		/// Fallback handler that answers every path with an HTML page describing the server and the
		/// proxy.xml URL to use.
		/// </summary>
		private class CatchAllPageHandler : WebPageHtmlHandlerBase
		{
			public override bool HandlesPath(string path)
			{
				return true; // catch everything
			}

			public override bool Serialize(string path)
			{
				return false;
			}

			protected override void WriteResponse(TextWriter writer, StringHash requestMimeHeader, StringHash requestQuery)
			{
				writer.WriteLine("<html><head>");
				writer.WriteLine("<title>{0} v{1}</title>", Product.Current.Name, Product.Current.Version);
				writer.WriteLine("</head><body>");
				writer.WriteLine("<style>* { font-family: Verdana; font-size: 10pt; } </style>");
				// Format slots: 0 is the company name, 1 the product name, 2 the installation
				// directory, 3 the version and 4 the request's host header. The shown URL
				// therefore uses the host the client addressed.
				writer.Write("<h2>{1} v{3}</h2>" +
					"<h3>What is this?</h3>" +
					"<p>" +
					"The {1} is an HTTP server used as a data respository for various" +
					" {0} products including Code Reviewer." +
					"</p>" +

					"<h3>How does it work?</h3>" +
					"<p>" +
					"The server is installed as a service.  It normally runs automatically on system start-up, but you" +
					" can reconfigure this as with all services." +
					"</p>" +
					"<p>" +
					"From {0} products, the server is referenced by URL to the \"/proxy.xml\" path. For this server, the URL you need is:" +
					"</p>" +
					"<p>" +
					"<tt>http://{4}/proxy.xml</tt>" +
					"</p>" +

					"<h3>How is it configured?</h3>" +
					"<p>" +
					"Configure the using the \"configuration.xml\" file located in the installation directory:" +
					"</p>" +
					"<p>" +
					"<tt>{2}configuration.xml</tt>" +
					"</p>" +
					"<p>" +
					"Refer to the comments inside that file for documentation." +
					"</p>",
					Product.CompanyName, Product.Current.Name, Product.Current.InstallationDirectory, Product.Current.Version, requestMimeHeader["host"]);
				writer.WriteLine("</body></html>");
			}
		}
	}
}
