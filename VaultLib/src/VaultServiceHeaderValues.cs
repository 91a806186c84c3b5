/*
 * String constants for a service header name and a header value.
 */
namespace VaultLib
{
	public class VaultServiceHeaders
	{
		public const string VaultError = "VaultError";
		public VaultServiceHeaders()
		{
		}
	}

	public class VaultServiceHeaderValues
	{
		public const string UploadRequestTooBig = "UploadRequestTooBig";

	}
}
