/*
 * Two enums that XmlSerializer writes by member name under the given schema namespace.
 */
namespace VaultClientNetLib.DragnetService {
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public enum AccessType {
		Public,
		Private
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	public enum DbStatus {
		Active,
		Inactive
	}
}
