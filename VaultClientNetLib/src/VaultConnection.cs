using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using VaultLib;
using VaultService = VaultClientNetLib.ClientService.VaultService;

namespace VaultClientNetLib {
	/// <summary>
	/// One session with a Vault server: the web-service proxy with the session token in its
	/// VaultAuth header, plus the plain HTTP transfers of file contents, which are framed by
	/// VaultStreamHeader. Calls whose callers read no status throw a SoapException carrying the
	/// status message when the server answers with a status other than Success.
	/// </summary>
	public class VaultConnection {
		public enum AccessLevelType { Client, Admin }

		/// <summary>
		/// Receives the percentage (0-100) of the bytes transferred so far.
		/// </summary>
		public delegate void ProgressUpdateFunc(int percent);

		private const int _bufferSize = 32768;

		private VaultService _service = null;
		private string _url = null;
		private string _username = null;
		private AccessLevelType _accessLevel;
		private volatile bool _abort = false;

		public VaultConnection(AccessLevelType accessLevel) {
			_accessLevel = accessLevel;
		}

		#region status messages

		/// <summary>
		/// The host name, which the server records with check-outs made from this machine.
		/// </summary>
		public static string MachineID {
			get { return Environment.MachineName; }
		}

		/// <summary>
		/// "Name (code)" for a VaultStatusCode value, followed by its description where
		/// SoapExceptionStrings has one, e.g. "FailNotValidLogin (1000): user doesn't exist ...".
		/// </summary>
		public static string GetSoapExceptionMessage(int status) {
			string name = status.ToString();
			foreach (FieldInfo field in typeof(VaultStatusCode).GetFields(BindingFlags.Public | BindingFlags.Static)) {
				if (field.IsLiteral && (int)field.GetValue(null) == status) {
					name = field.Name;
					break;
				}
			}
			string message = string.Format(Resources.SoapExceptionStrings.GetString("StatusMessage"), name, status);
			string text = Resources.SoapExceptionStrings.GetString(name);
			return (text == null) ? message : message + ": " + text;
		}

		public static string GetSoapExceptionMessage(Exception e) {
			int status = GetSoapExceptionStatusCodeInt(e);
			return (status == VaultStatusCode.InvalidCode) ? e.Message : GetSoapExceptionMessage(status);
		}

		/// <summary>
		/// The status a SoapException carries as "(code)" in its message, the form
		/// GetSoapExceptionMessage writes; InvalidCode for any other exception.
		/// </summary>
		public static int GetSoapExceptionStatusCodeInt(Exception e) {
			if (e is SoapException) {
				Match m = Regex.Match(e.Message, @"\((-?\d+)\)");
				if (m.Success) {
					return int.Parse(m.Groups[1].Value);
				}
			}
			return VaultStatusCode.InvalidCode;
		}

		private static void CheckStatus(int status) {
			if (status != VaultStatusCode.Success) {
				throw new SoapException(GetSoapExceptionMessage(status), SoapException.ServerFaultCode);
			}
		}

		#endregion

		#region session

		public string Username {
			get { return _username; }
		}

		public bool Connected {
			get { return _service != null; }
		}

		/// <summary>
		/// url is the service folder, e.g. http://host/VaultService.
		/// </summary>
		public void Login(string url, string username, string password) {
			VaultService service = new VaultService();
			service.Url = url.TrimEnd('/') + "/VaultService.asmx";
			string token = null;
			CheckStatus(service.Login(username, password, (int)_accessLevel, ref token));
			service.VaultAuthValue = new VaultAuth();
			service.VaultAuthValue.Token = token;
			_service = service;
			_url = url.TrimEnd('/');
			_username = username;
		}

		public void Abort() {
			_abort = true;
		}

		public void ClearAbortState() {
			_abort = false;
		}

		public void TestAbort() {
			if (_abort) {
				throw new ConnectionAbortException();
			}
		}

		private VaultService Service {
			get {
				if (_service == null) {
					throw new InvalidOperationException(Resources.ExceptionStrings.GetString("NotConnected"));
				}
				return _service;
			}
		}

		#endregion

		#region repository

		public void ListRepositories(ref VaultRepositoryInfo[] repositories) {
			CheckStatus(Service.ListRepositories(ref repositories));
		}

		public void GetRepositoryStructure(int repID, long baseRevision, ref VaultRepositoryDelta delta) {
			CheckStatus(Service.GetRepositoryStructure(repID, baseRevision, ref delta));
		}

		public void GetRepositoryOptions(int repID, ref VaultRepositoryOptions options) {
			CheckStatus(Service.GetRepositoryOptions(repID, ref options));
		}

		public void GetCheckOutList(int repID, ref VaultCheckOutItem[] checkOuts) {
			CheckStatus(Service.GetCheckOutList(repID, ref checkOuts));
		}

		public void ListCloakedObjects(int repID, ref VaultNameValueCollection list) {
			string[][] nameValues = null;
			CheckStatus(Service.ListCloakedObjects(repID, ref nameValues));
			list = new VaultNameValueCollection(nameValues);
		}

		public void CloakObject(int repID, string repositoryPath) {
			CheckStatus(Service.CloakObject(repID, repositoryPath));
		}

		public void UnCloakObject(int repID, string repositoryPath) {
			CheckStatus(Service.UnCloakObject(repID, repositoryPath));
		}

		public int FindVersionsByCRCs(int repID, ref VaultVersionByCRCRequest[] requests) {
			return Service.FindVersionsByCRCs(repID, ref requests);
		}

		public void UndoCheckOut(int repID, ref VaultRequestUndoCheckOut[] requests) {
			CheckStatus(Service.UndoCheckOut(repID, ref requests));
		}

		#endregion

		#region history

		public void HistoryBegin(VaultHistoryQueryRequest request, int rowLimit, ref int rowsRetrieved, ref string queryToken) {
			CheckStatus(Service.BeginHistoryQuery(request, rowLimit, ref rowsRetrieved, ref queryToken));
		}

		public void HistoryFetch(string queryToken, int start, int end, ref VaultHistoryItem[] items) {
			CheckStatus(Service.GetHistoryQueryItems(queryToken, start, end, ref items));
		}

		public void HistoryEnd(string queryToken) {
			CheckStatus(Service.EndHistoryQuery(queryToken));
		}

		#endregion

		#region download

		public void BeginDownloadFiles(int repID, ref VaultRequestGetFile[] requests, ref string downloadID) {
			CheckStatus(Service.BeginDownloadFiles(repID, ref requests, ref downloadID));
		}

		public void BeginDownloadLabelFiles(int repID, string labelItemPath, long labelID, ref VaultRequestGetFile[] requests, ref string downloadID) {
			CheckStatus(Service.BeginDownloadLabelFiles(repID, labelItemPath, labelID, ref requests, ref downloadID));
		}

		public void EndDownloadFiles(string downloadID) {
			CheckStatus(Service.EndDownloadFiles(downloadID));
		}

		/// <summary>
		/// Opens the HTTP stream that carries the files of a download begun with
		/// BeginDownloadFiles. The caller closes the response.
		/// </summary>
		public HttpWebResponse GetDownloadFileStream(string downloadID) {
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url + "/VaultGetFile.aspx?downloadid=" + Uri.EscapeDataString(downloadID));
			request.Method = "GET";
			return (HttpWebResponse)request.GetResponse();
		}

		/// <summary>
		/// Copies the next file of a download stream into dest: one or more parts, each a
		/// VaultStreamHeader followed by DataSizeBytes bytes, numbered 1..TotalParts under one file
		/// token. Returns false when the stream ends before a new file starts.
		/// </summary>
		public bool ReadDownloadFileFromStream(Stream source, Stream dest, out string fileToken, long totalBytes, ref long runningTotalBytes, ProgressUpdateFunc progress) {
			fileToken = null;
			byte[] buffer = new byte[_bufferSize];
			VaultStreamHeader header = new VaultStreamHeader();
			do {
				TestAbort();
				try {
					header.ReadFromStream(source);
				} catch (EndOfStreamException) {
					if (fileToken == null) {
						return false;
					}
					throw;
				}
				if (fileToken != null && header.FileToken != fileToken) {
					throw new IOException(string.Format(Resources.ExceptionStrings.GetString("DownloadPartMismatch"), fileToken, header.FileToken));
				}
				fileToken = header.FileToken;

				long remaining = header.DataSizeBytes;
				while (remaining > 0) {
					TestAbort();
					int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
					if (read <= 0) {
						throw new EndOfStreamException();
					}
					dest.Write(buffer, 0, read);
					remaining -= read;
					runningTotalBytes += read;
					if (progress != null && totalBytes > 0) {
						progress((int)(Math.Min(runningTotalBytes, totalBytes) * 100 / totalBytes));
					}
				}
			} while (header.PartNumber < header.TotalParts);
			return true;
		}

		#endregion

		#region transactions

		public int BeginTx(int repID, ref VaultRequestItem[] requests, ref string txID, string comment) {
			return Service.BeginTx(repID, ref requests, ref txID, comment);
		}

		public int BeginTx_VSSImport(int repID, DateTime importDate, int importUserID, ref VaultRequestItem[] requests, ref string txID, string comment) {
			return Service.BeginTx_VSSImport(repID, importDate, importUserID, ref requests, ref txID, comment);
		}

		/// <summary>
		/// commit 1 commits, 0 rolls back. revID and txDate receive the new revision and its time.
		/// </summary>
		public int EndTx(string txID, ref long revID, ref VaultResponseItem[] responses, int commit, ref DateTime txDate) {
			VaultDateTime serverDate = txDate;
			int ret = Service.EndTx(txID, ref revID, ref responses, commit, ref serverDate);
			if ((object)serverDate != null) {
				txDate = serverDate;
			}
			return ret;
		}

		/// <summary>
		/// Uploads length bytes of source as the contents for fileToken within transaction txID,
		/// framed like a download (one VaultStreamHeader, one part). Returns the server's VaultError
		/// header, or null when the upload was accepted.
		/// </summary>
		public string UploadFile(string txID, string fileToken, Stream source, long length, byte[] buffer, long totalBytes, ref long runningTotalBytes, ProgressUpdateFunc progress) {
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url + "/VaultPutFile.aspx?txid=" + Uri.EscapeDataString(txID) + "&token=" + Uri.EscapeDataString(fileToken));
			request.Method = "POST";
			request.ContentType = "application/octet-stream";
			Stream body = request.GetRequestStream();
			try {
				new VaultStreamHeader(length, fileToken, 1, 1).WriteToStream(body);
				int read;
				while ((read = source.Read(buffer, 0, buffer.Length)) > 0) {
					TestAbort();
					body.Write(buffer, 0, read);
					runningTotalBytes += read;
					if (progress != null && totalBytes > 0) {
						progress((int)(Math.Min(runningTotalBytes, totalBytes) * 100 / totalBytes));
					}
				}
			} finally {
				body.Close();
			}
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			try {
				return response.Headers[VaultServiceHeaders.VaultError];
			} finally {
				response.Close();
			}
		}

		#endregion
	}
}
