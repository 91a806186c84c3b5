/*
 * Defines the contract for a mini web server page handler. HandlesPath selects the handler for a
 * request path, GetMimeType and GetHttpResponseCode describe the reply, and WriteResponse writes
 * the body to the client stream, which must be closed before it returns.
 */
namespace DalteNex.Util.MiniWebServer
{
	using System.IO;

	using DalteNex.Util;

	public interface IWebPageHandler
	{
		/// <summary>
		/// Returns true if this component can handle the given resource.
		/// </summary>
		bool HandlesPath(string path);

		/// <summary>
		/// Returns true if the serializer needs a hit if it is not already active.
		/// </summary>
		bool Serialize(string path);

		/// <summary>
		/// Gets the mime type of the page.
		/// </summary>
		string GetMimeType(string path);

		/// <summary>
		/// Gets the http response code for the page.
		/// </summary>
		int GetHttpResponseCode(string path, StringHash requestMimeHeader, StringHash requestQuery);

		/// <summary>
		/// Generates the response for the given resource.
		/// All network streams must be closed by the time the function returns.
		/// </summary>
		void WriteResponse(Stream client, StringHash requestMimeHeader, StringHash requestQuery);
	}
}
