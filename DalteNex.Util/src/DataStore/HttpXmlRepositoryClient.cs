/*
 * Implements a page repository over HTTP by posting form arguments with a cmd field to one server
 * URL and reading an XML reply. Every command goes through AskServer, whose ClientXmlReader hides
 * the error, error-full and success elements, throws on a server error, and throws on disposal
 * when no success element was seen; each using block therefore doubles as the command's result
 * check. ValidateServer runs a hello exchange under a lock and caches the server's capabilities in
 * shared fields. Any failure clears the cached flag, so the next content transfer repeats the
 * handshake.
 */
namespace DalteNex.Util.DataStore {
    using System;
    using System.IO;
    using System.Xml;
    using System.Net;

    public class HttpXmlRepositoryClient : IRepositoryImplementation, IDisposable {
        public HttpXmlRepositoryClient(string serverUrl) {
            // _serverUrl is both the endpoint for every XML command and the base that direct
            // content paths are resolved against.
            _serverUrl = serverUrl;
        }

        public void Dispose() {
        }

        // ======================================================================
        // INTERFACE: IRepositoryImplementation

        public string DisplayTitle {
            get {
                return "HTTP Server: " + _serverUrl;
            }
        }

        public bool IsRepositoryAccessible {
            get {
                try  {
                    // Forcing repeats the hello exchange even when cached data is valid. Any
                    // exception, including a reply without a success element, is reported as false
                    // instead of propagating.
                    ValidateServer(true);
                } catch {
                    return false;
                }
                return true;
            }
        }

        public PageInfoCollectionReadOnly GetPageInfos() {
            try {
                // No handshake is needed here. Each page element yields one PageInfo whose content
                // id stays the attribute string, and the collection keeps entries sorted and drops
                // repeated ids.
                PageInfoCollection pageList = new PageInfoCollection();
                StringHash args = new StringHash();
                args["cmd"] = "list-pages";
                using (ClientXmlReader reader = AskServer(args)) {
                    while (reader.Read()) {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "page") {
                            pageList.Add(new PageInfo(
                                reader.GetAttribute("name"),
                                reader.GetAttribute("content-id")));
                        }
                    }
                }
                return pageList;
            } catch (Exception e) {
                Log.Write(LogLevel.Error, "repository not available: {0}", e);
                // A bare throw rethrows the original exception with its stack after logging; the
                // other commands follow the same pattern.
                throw;
            }
        }

        public Stream LoadPageContent(PageInfo pageInfo) {
            MemoryStream s = null;

            try {
                // Not forced: the handshake runs only when no valid capability data is cached, and
                // its result decides which transfer path below is taken.
                ValidateServer(false);

                // The direct path returns the response body at once, so the not-found check after
                // the try block applies only to the XML path.
                if (_getContentPath != null) {
                    /* use direct file content exchange */
                    Uri contentUri = new Uri(new Uri(_serverUrl), _getContentPath);
                    StringHash contentArgs = new StringHash();
                    contentArgs["name"] = pageInfo.Name;
                    contentArgs["content-id"] = pageInfo.ContentId.ToString();
                    HttpWebResponse response = Web.PostWebPage(
                        contentUri.ToString(), contentArgs);
                    return Web.ReadResponseComplete(response);

                } else {
                    /* use xml content exchange */
                    StringHash args = new StringHash();
                    args["cmd"] = "get-content";
                    args["name"] = pageInfo.Name;
                    args["content-id"] = pageInfo.ContentId.ToString();
                    using (ClientXmlReader reader = AskServer(args)) {
                        while (reader.Read()) {
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "page-data") {
                                // ReadString consumes the element's text, which is decoded into a
                                // read-only MemoryStream; if several page-data elements arrive,
                                // the last one wins.
                                string hex = reader.ReadString();
                                byte[] page = ByteForm.HexStringToBytes(hex);
                                s = new MemoryStream(page, false);
                            }
                        }
                    }
                }

            } catch (Exception e) {
                Log.Write(LogLevel.Error, "repository not available: {0}", e);
                throw;
            }

            // A successful reply with no page-data element means the server has no such page.
            if (s == null) {
                throw new PageNotFoundException(pageInfo); 
            }

            return s;
        }

        public Stream StartPageCreate(PageInfo pageInfo) {
            // Content is only buffered here and sent by EndPageCreate, which must receive this
            // same stream because it casts it back to MemoryStream and uploads its ToArray() copy.
            return new MemoryStream(); // client must save stuff in RAM
        }
        public void EndPageCreate(PageInfo pageInfo, Stream s) {
            try {
                ValidateServer(false);

                // The direct upload PUTs the raw bytes with name and content-id as arguments, and
                // the response is closed to release the connection.
                if (_putContentPath != null) {
                    /* use direct file content exchange */
                    Uri contentUri = new Uri(new Uri(_serverUrl), _putContentPath);
                    StringHash contentArgs = new StringHash();
                    contentArgs["name"] = pageInfo.Name;
                    contentArgs["content-id"] = pageInfo.ContentId.ToString();
                    HttpWebResponse contentResponse = Web.PutWebPage(
                        contentUri.ToString(), contentArgs, 
                        "binary/x-page-content", ((MemoryStream) s).ToArray());
                    contentResponse.Close();

                } else {
                    /* use xml content exchange */
                    StringHash args = new StringHash();
                    args["cmd"] = "put-content";
                    args["name"] = pageInfo.Name;
                    args["content-id"] = pageInfo.ContentId.ToString();
                    // The XML upload hex-encodes the whole buffer into the data argument, two
                    // characters per byte.
                    args["data"] = ByteForm.BytesToHexString(((MemoryStream) s).ToArray());
                    using (ClientXmlReader reader = AskServer(args)) {
                        // The reply is drained only so that ClientXmlReader sees its success or
                        // error elements; disposal then throws if success was missing.
                        while(reader.Read()) { /* ignore */ }
                    }
                }

            } catch (Exception e) {
                Log.Write(LogLevel.Error, "repository not available: {0}", e);
                throw;
            }
        }

        public void DeletePageByName(string pageName) {
            try {
                StringHash args = new StringHash();
                args["cmd"] = "delete-page";
                args["name"] = pageName;
                using (ClientXmlReader reader = AskServer(args)) {
                    while(reader.Read()) { /* ignore */ }
                }
            } catch (Exception e) {
                Log.Write(LogLevel.Error, "repository not available: {0}", e);
                throw;
            }
        }

        public bool CopyPage(PageInfo dst, PageInfo src) {
            // Relies on capability data from an earlier handshake; no handshake runs here, so
            // until one has seen the copy capability this returns false without contacting the
            // server.
            if (!_copyPageSupported) {
                Log.Trace("XML Client: CopyPage() not supported on this server");
                return false;
            }

            try {
                StringHash args = new StringHash();
                args["cmd"] = "copy-page";
                args["dst"] = dst.Name;
                args["dst-id"] = dst.ContentId.ToString();
                args["src"] = src.Name;
                args["src-id"] = src.ContentId.ToString();
                using (ClientXmlReader reader = AskServer(args)) {
                    while(reader.Read()) { /* ignore */ }
                }
            } catch (Exception e) {
                Log.Write(LogLevel.Error, "repository not available: {0}", e);
                throw;
            }
            return true;
        }

        public void Optimize() {
            try {
                StringHash args = new StringHash();
                args["cmd"] = "optimize";
                using (ClientXmlReader reader = AskServer(args)) {
                    while(reader.Read()) { /* ignore */ }
                }
            } catch (Exception e) {
                Log.Write(LogLevel.Error, "repository not available: {0}", e);
                throw;
            }
        }

        // ======================================================================
        // PRIVATE METHODS
        
        private ClientXmlReader AskServer(StringHash query) {
            // The whole reply is read into a string and the response is closed before parsing, so
            // the returned reader holds no network resources.
            HttpWebResponse response = Web.PostWebPage(_serverUrl, query);
            TextReader responseStream = Web.ReadResponseAsText(response);
            string responseString = responseStream.ReadToEnd();
            response.Close();
            // Trace output is capped at the first 1024 characters, followed by an ellipsis.
            if (Log.IsTracing) {
                Log.Trace("Server Response:\n{0}",
                    responseString.Length < 1024
                        ? responseString
                        : responseString.Substring(0, 1024) + "...");
            }
            XmlTextReader xmlReader = new XmlTextReader(new StringReader(responseString));
            // A null resolver keeps the reader from fetching external DTDs or entities referenced
            // by the reply.
            xmlReader.XmlResolver = null;
            return new ClientXmlReader(this, xmlReader);
        }

        private void ValidateServer(bool force) {
            // The lock serializes handshakes, so one thread's resets below cannot interleave with
            // another thread's parse of a hello reply.
            lock (this) {
                if (_isServerDataValid && !force) return;
                try {
                    // Capability fields are cleared first so a server that stops advertising a
                    // capability loses it; only elements found in this reply set them again.
                    _isServerDataValid = false;
                    _copyPageSupported = false;
                    _getContentPath = null;
                    _putContentPath = null;
                    StringHash args = new StringHash();
                    args["cmd"] = "hello";
                    using (ClientXmlReader reader = AskServer(args)) {
                        while (reader.Read()) {
                            Log.Write(LogLevel.Error,
                                "Hello Response: {1}: {0}", reader.Name, reader.NodeType);
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "server") {
                                // Only the server element marks the cached data valid. A reply
                                // without it leaves the flag false, so the next non-forced call
                                // repeats the hello.
                                _isServerDataValid = true;
                                _serverNodeId = reader.GetAttribute("node-id");
                            } else if (reader.NodeType == XmlNodeType.Element && reader.Name == "capability-page-content-direct-get") {
                                _getContentPath = reader.ReadString();
                            } else if (reader.NodeType == XmlNodeType.Element && reader.Name == "capability-page-content-direct-put") {
                                _putContentPath = reader.ReadString();
                            } else if (reader.NodeType == XmlNodeType.Element && reader.Name == "capability-copy-page") {
                                _copyPageSupported = true;
                            }
                        }
                    }
                } catch (Exception e) {
                    Log.Write(LogLevel.Error, "repository not available: {0}", e);
                    _isServerDataValid = false;
                    throw;
                }
            }
        }

        private string _serverUrl;
        /// <summary>
        /// Cleared by ValidateServer's reset, by any error element and by a reply without success;
        /// a cleared flag makes the next content transfer repeat the handshake.
        /// </summary>
        private bool _isServerDataValid;
        private string _serverNodeId;
        /// <summary>
        /// Paths relative to _serverUrl for direct content get and put; null means content travels
        /// hex-encoded inside XML.
        /// </summary>
        private string _getContentPath;
        private string _putContentPath;
        private bool _copyPageSupported;

        // #################################################################

        /** This class just wraps the XmlReader, except that it checks for
         * <error>...</error> and throws an exception if it finds one.
         **/
        private class ClientXmlReader : IDisposable {
            public ClientXmlReader(HttpXmlRepositoryClient client, XmlReader reader) {
                _reader = reader;
                _client = client;
            }
            /// <summary>
            /// Disposal is where a missing success element is detected: the client's cached server
            /// data is invalidated and an ApplicationException is thrown. When Read has already
            /// thrown for an error element, CloseDown has nulled the reader, so this returns early
            /// and does not throw a second time.
            /// </summary>
            public void Dispose() {
                if (_reader == null) return;

                _reader.Close();
                _reader = null;
                if (!Success) {
                    _client._isServerDataValid = false;
                    throw new ApplicationException(
                        string.Format(
                            "This doesn't look like a {0} HTTP repository server.\n\n"+
                            "Check the URL or aim your web browser at the URL to "+
                            "double-check.", Product.CompanyName));
                }
            }
            /// <summary>
            /// Steps over error-full, success and error elements itself and returns true only for
            /// other nodes, so callers never see protocol elements. An error element ends the reply
            /// with an exception whose message says Page Not Found only when an error-full element
            /// naming PageNotFoundException came earlier in the same reply.
            /// </summary>
            public bool Read() {
                while (_reader.Read()) {
                    if (_reader.NodeType == XmlNodeType.Element &&
                            _reader.Name == "error") {
                        string error = _reader.ReadString();
                        CloseDown();
                        if (_pageNotFoundException) {
                            throw new ApplicationException("Page Not Found: "+error);
                        } else {
                            throw new ApplicationException("Server-Side Error: "+error);
                        }
                    } else if (_reader.NodeType == XmlNodeType.Element &&
                            _reader.Name == "error-full") {
                        // only detect and store the type.
                        string detail = _reader.ReadString();
                        if (detail.IndexOf("PageNotFoundException") > 0)
                            _pageNotFoundException = true;
                    } else if (_reader.NodeType == XmlNodeType.Element &&
                            _reader.Name == "success") {
                        _success = true;
                    } else {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Invalidates the client's cached handshake and drops the reader, which leaves Dispose
            /// nothing more to do.
            /// </summary>
            private void CloseDown() {
                _client._isServerDataValid = false;
                _reader.Close();
                _reader = null;
            }
            public XmlNodeType NodeType {
                get { return _reader.NodeType; }
            }
            public string Name {
                get { return _reader.Name; }
            }
            public string Value {
                get { return _reader.Value; }
            }
            public string GetAttribute(string name) {
                return _reader.GetAttribute(name);
            }
            /// <summary>
            /// Reads the current element's text and moves the underlying reader past it.
            /// </summary>
            public string ReadString() {
                return _reader.ReadString();
            }
            public bool Success {
                get { return _success; }
            }

            private bool _success;
            private bool _pageNotFoundException;
            private XmlReader _reader;
            private HttpXmlRepositoryClient _client;
        } // end of class ClientXmlReader
    } // end of class HttpXmlRepositoryClient
}
