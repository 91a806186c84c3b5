/*
 * Declares a SOAP header that carries one token string, serialized as XML in a fixed schema
 * namespace.
 */
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace VaultLib
{
	/// <summary>
	/// Summary description for Auth.
	/// </summary>
	[XmlRoot( IsNullable=false, Namespace="http://www.dorlaren.com/schemas/vault" )]
	[XmlType( Namespace="http://www.dorlaren.com/schemas/vault" )]
	public class VaultAuth : SoapHeader
	{
		public string Token;
	}
}
