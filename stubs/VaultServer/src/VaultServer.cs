// Stand-in for the Vault server (the vendor's IIS web services, which can't be had here), for the
// Vault provider's scan: log in, list repositories, fetch the tree, folder history, file downloads.
//
//   VaultServer.exe <port> <store folder> <user> <password>
//
// serves one repository, named after the store folder (layout in VaultStore.cs), at
// http://127.0.0.1:<port>/VaultService (a Vault connection's server setting: localhost:<port>):
//   VaultService.asmx              SOAP 1.1 document/literal, the web methods below with the
//                                  namespace and signatures of VaultClientNetLib ClientService/VaultService.cs,
//                                  VaultLib's types serialised with XmlSerializer
//   VaultGetFile.aspx?downloadid=  the files of a download, each framed by a VaultStreamHeader and
//                                  sent as a VCDIFF delta against an empty source
// Only the web methods the client's scan calls are served; others answer with a SOAP fault.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using VaultLib;
using Proxy = VaultClientNetLib.ClientService.VaultService;

namespace VaultServer
{
	public class VaultServer
	{
		private const string Ns = "http://www.dorlaren.com/schemas/vault";
		private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		private const int RepID = 1;

		private HttpListener _listener = new HttpListener();
		private string _store;
		private string _user;
		private string _password;
		private Hashtable _sessions = Hashtable.Synchronized(new Hashtable());
		private Hashtable _queries = Hashtable.Synchronized(new Hashtable());
		private Hashtable _downloads = Hashtable.Synchronized(new Hashtable());
		private static Hashtable _serializers = Hashtable.Synchronized(new Hashtable());
		private static FileCRC32 _crcEngine = new FileCRC32();

		public static int Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.Error.WriteLine("usage: VaultServer <port> <store folder> <user> <password>");
				return 1;
			}
			VaultServer server = new VaultServer(int.Parse(args[0]), args[1], args[2], args[3]);
			server.Start();
			Console.WriteLine("Vault server stand-in: http://127.0.0.1:{0}/VaultService, repository {1}", args[0], new VaultStore(args[1]).Name);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		public VaultServer(int port, string store, string user, string password)
		{
			_store = Path.GetFullPath(store);
			_user = user;
			_password = password;
			_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			_listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
		}

		public void Start()
		{
			_listener.Start();
			Thread thread = new Thread(new ThreadStart(Listen));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			_listener.Close();
		}

		private void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(new WaitCallback(Handle), context);
			}
		}

		private void Handle(object state)
		{
			HttpListenerContext context = (HttpListenerContext)state;
			try
			{
				string path = context.Request.Url.AbsolutePath;
				if (path.EndsWith("/VaultService.asmx") && context.Request.HttpMethod == "POST")
				{
					HandleSoap(context);
				}
				else if (path.EndsWith("/VaultGetFile.aspx"))
				{
					HandleDownload(context, context.Request.QueryString["downloadid"]);
				}
				else
				{
					context.Response.StatusCode = 404;
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("VaultServer: {0}", e);
				try
				{
					context.Response.StatusCode = 500;
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				context.Response.Close();
			}
		}

		#region SOAP

		/// <summary>
		/// The request and response serializers of a web method, from the proxy's signature:
		/// in and ref parameters go in, the result ("&lt;Method&gt;Result") and ref parameters come back.
		/// </summary>
		private static XmlSerializer[] GetSerializers(MethodInfo method)
		{
			XmlSerializer[] serializers = (XmlSerializer[])_serializers[method.Name];
			if (serializers == null)
			{
				ArrayList input = new ArrayList();
				ArrayList output = new ArrayList();
				output.Add(Member(method.Name + "Result", method.ReturnType));
				foreach (ParameterInfo p in method.GetParameters())
				{
					Type type = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
					if (!p.IsOut)
					{
						input.Add(Member(p.Name, type));
					}
					if (p.ParameterType.IsByRef)
					{
						output.Add(Member(p.Name, type));
					}
				}
				XmlReflectionImporter importer = new XmlReflectionImporter(Ns);
				XmlMembersMapping request = importer.ImportMembersMapping(method.Name, Ns, (XmlReflectionMember[])input.ToArray(typeof(XmlReflectionMember)), true);
				XmlMembersMapping response = importer.ImportMembersMapping(method.Name + "Response", Ns, (XmlReflectionMember[])output.ToArray(typeof(XmlReflectionMember)), true);
				// Request and response may carry the same types, so each gets its own key.
				request.SetKey(method.Name + ":request");
				response.SetKey(method.Name + ":response");
				serializers = XmlSerializer.FromMappings(new XmlMapping[] { request, response });
				_serializers[method.Name] = serializers;
			}
			return serializers;
		}

		private static XmlReflectionMember Member(string name, Type type)
		{
			XmlReflectionMember member = new XmlReflectionMember();
			member.MemberName = name;
			member.MemberType = type;
			return member;
		}

		private void HandleSoap(HttpListenerContext context)
		{
			XmlDocument request = new XmlDocument();
			request.Load(context.Request.InputStream);
			XmlNamespaceManager nsm = new XmlNamespaceManager(request.NameTable);
			nsm.AddNamespace("soap", SoapNs);
			nsm.AddNamespace("v", Ns);
			XmlElement body = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", nsm);
			XmlNode token = request.SelectSingleNode("/soap:Envelope/soap:Header/v:VaultAuth/v:Token", nsm);

			MemoryStream output = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(false);
			XmlWriter writer = XmlWriter.Create(output, settings);
			writer.WriteStartDocument();
			writer.WriteStartElement("soap", "Envelope", SoapNs);
			writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
			writer.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
			writer.WriteStartElement("soap", "Body", SoapNs);

			MethodInfo proxyMethod = (body == null || body.NamespaceURI != Ns) ? null : typeof(Proxy).GetMethod(body.LocalName);
			MethodInfo method = (proxyMethod == null) ? null : GetType().GetMethod(body.LocalName, BindingFlags.Instance | BindingFlags.NonPublic);
			if (method == null)
			{
				context.Response.StatusCode = 500;
				writer.WriteStartElement("soap", "Fault", SoapNs);
				writer.WriteElementString("faultcode", "soap:Client");
				writer.WriteElementString("faultstring", "Web method not served: " + ((body == null) ? "(none)" : body.LocalName));
				writer.WriteEndElement();
			}
			else
			{
				XmlSerializer[] serializers = GetSerializers(proxyMethod);
				XmlNodeReader reader = new XmlNodeReader(body);
				reader.MoveToContent();
				object[] values = (object[])serializers[0].Deserialize(reader);
				ParameterInfo[] parameters = method.GetParameters();
				object[] args = new object[parameters.Length];
				int n = 0;
				for (int i = 0; i < parameters.Length; i++)
				{
					if (!parameters[i].IsOut)
					{
						args[i] = values[n++];
					}
				}
				int status;
				lock (this)
				{
					status = (method.Name == "Login" || (token != null && _sessions.ContainsKey(token.InnerText))) ? (int)method.Invoke(this, args) : VaultStatusCode.FailInvalidSessionToken;
				}
				ArrayList results = new ArrayList();
				results.Add(status);
				for (int i = 0; i < parameters.Length; i++)
				{
					if (parameters[i].ParameterType.IsByRef)
					{
						results.Add(args[i]);
					}
				}
				serializers[1].Serialize(writer, results.ToArray());
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = output.Length;
			output.WriteTo(context.Response.OutputStream);
		}

		#endregion

		#region web methods (the proxy's signatures)

		/// <summary>
		/// This stub accepts only the single user and password given on the command line and
		/// ignores accessLevel, whereas the Vault server checks the login against its own user
		/// accounts.
		/// </summary>
		private int Login(string login, string password, int accessLevel, ref string authToken)
		{
			if (login != _user || password != _password)
			{
				return VaultStatusCode.FailNotValidLogin;
			}
			authToken = Guid.NewGuid().ToString("N");
			_sessions[authToken] = login;
			return VaultStatusCode.Success;
		}

		/// <summary>
		/// This stub always reports exactly one repository, rebuilt from the store folder on each
		/// call, whereas the Vault server lists all of the repositories it hosts.
		/// </summary>
		private int ListRepositories(ref VaultRepositoryInfo[] repositories)
		{
			VaultStore store = new VaultStore(_store);
			VaultRepositoryInfo info = new VaultRepositoryInfo();
			info.RepID = RepID;
			info.UniqueRepID = store.UniqueID;
			info.RepName = store.Name;
			info.RevID = store.Revision;
			info.RootVersion = store.Revision;
			info.FileCount = store.FileCount;
			info.FolderCount = store.FolderCount;
			repositories = new VaultRepositoryInfo[] { info };
			return VaultStatusCode.Success;
		}

		private int GetRepositoryStructure(int repID, long baseRevision, ref VaultRepositoryDelta delta)
		{
			if (repID != RepID)
			{
				return VaultStatusCode.FailDBNoValidRepository;
			}
			delta = new VaultStore(_store).GetDelta(baseRevision);
			return VaultStatusCode.Success;
		}

		/// <summary>
		/// This stub sets only RepID and leaves every other option at its default, whereas the
		/// Vault server returns the options stored for the repository.
		/// </summary>
		private int GetRepositoryOptions(int repID, ref VaultRepositoryOptions options)
		{
			options = new VaultRepositoryOptions();
			options.RepID = repID;
			return VaultStatusCode.Success;
		}

		/// <summary>
		/// This stub always answers with no check-outs for any repID, whereas the Vault server
		/// lists the files that users have checked out.
		/// </summary>
		private int GetCheckOutList(int repID, ref VaultCheckOutItem[] checkOuts)
		{
			checkOuts = new VaultCheckOutItem[0];
			return VaultStatusCode.Success;
		}

		/// <summary>
		/// This stub always reports nothing cloaked, as two empty arrays, whereas the Vault server
		/// returns the objects that are cloaked.
		/// </summary>
		private int ListCloakedObjects(int repID, ref string[][] nameValues)
		{
			nameValues = new string[][] { new string[0], new string[0] };
			return VaultStatusCode.Success;
		}

		private int BeginHistoryQuery(VaultHistoryQueryRequest request, int rowLimit, ref int rowsRetrieved, ref string queryToken)
		{
			VaultHistoryItem[] items = new VaultStore(_store).GetHistory(request.TopName, request.Recursive, rowLimit);
			queryToken = Guid.NewGuid().ToString("N");
			_queries[queryToken] = items;
			rowsRetrieved = items.Length;
			return VaultStatusCode.Success;
		}

		private int GetHistoryQueryItems(string queryToken, int start, int end, ref VaultHistoryItem[] items)
		{
			VaultHistoryItem[] all = (VaultHistoryItem[])_queries[queryToken];
			if (all == null)
			{
				return VaultStatusCode.FailHistoryQueryNotFound;
			}
			end = Math.Min(end, all.Length - 1);
			items = new VaultHistoryItem[Math.Max(0, end - start + 1)];
			Array.Copy(all, start, items, 0, items.Length);
			return VaultStatusCode.Success;
		}

		private int EndHistoryQuery(string queryToken)
		{
			_queries.Remove(queryToken);
			return VaultStatusCode.Success;
		}

		/// <summary>
		/// Each request gets its response in place; the files (target version, or the latest one
		/// when no target is given) wait under the download id for VaultGetFile.aspx.
		/// </summary>
		private int BeginDownloadFiles(int repID, ref VaultRequestGetFile[] requests, ref string downloadID)
		{
			VaultStore store = new VaultStore(_store);
			ArrayList files = new ArrayList();
			foreach (VaultRequestGetFile request in requests)
			{
				VaultStore.Entry entry = store.FindByObjVerID(request.TargetObjVerID);
				if (request.TargetObjVerID == 0)
				{
					for (long objVerID = 1; store.FindByObjVerID(objVerID) != null; objVerID++)
					{
						if (store.GetID(store.FindByObjVerID(objVerID).Path) == request.ObjID)
						{
							entry = store.FindByObjVerID(objVerID);
						}
					}
				}
				if (entry == null || store.GetID(entry.Path) != request.ObjID)
				{
					request.Response = new VaultResponseGetFile(VaultStatusCode.FailObjectVersionLookup);
					continue;
				}
				byte[] contents = store.GetContents(entry);
				byte[] delta = MakeDelta(contents);
				VaultResponseGetFile response = new VaultResponseGetFile(VaultStatusCode.Success);
				response.FileToken = Guid.NewGuid().ToString("N");
				response.FileLength = contents.Length;
				response.FileDeltaLength = delta.Length;
				response.FileCRC = _crcEngine.GetCRC(contents);
				response.EOL = VaultEOLForm.None;
				response.ID = request.ObjID;
				response.ObjVerID = entry.ObjVerID;
				response.Version = entry.Version;
				response.TxDate = new VaultDateTime(entry.Date.Ticks);
				response.ModifiedDate = new VaultDateTime(entry.Date.Ticks);
				request.Response = response;
				files.Add(new object[] { response.FileToken, delta });
			}
			downloadID = Guid.NewGuid().ToString("N");
			_downloads[downloadID] = files;
			return VaultStatusCode.Success;
		}

		private int EndDownloadFiles(string downloadID)
		{
			_downloads.Remove(downloadID);
			return VaultStatusCode.Success;
		}

		#endregion

		#region downloads

		private static byte[] MakeDelta(byte[] contents)
		{
			MemoryStream delta = new MemoryStream();
			VCDiff.VCDiff differ = new VCDiff.VCDiff();
			differ.SetTarget(new MemoryStream(contents));
			differ.SetSource();
			differ.SetDelta(delta);
			if (!differ.Create())
			{
				throw new InvalidOperationException(differ.ErrorMessage);
			}
			return delta.ToArray();
		}

		private void HandleDownload(HttpListenerContext context, string downloadID)
		{
			ArrayList files = (downloadID == null) ? null : (ArrayList)_downloads[downloadID];
			if (files == null)
			{
				context.Response.StatusCode = 404;
				return;
			}
			context.Response.ContentType = "application/octet-stream";
			Stream output = context.Response.OutputStream;
			foreach (object[] file in files)
			{
				byte[] delta = (byte[])file[1];
				new VaultStreamHeader(delta.Length, (string)file[0], 1, 1).WriteToStream(output);
				output.Write(delta, 0, delta.Length);
			}
		}

		#endregion
	}
}
