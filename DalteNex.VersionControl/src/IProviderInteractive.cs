namespace DalteNex.VersionControl
{
	/// <summary>
	/// A Provider with a means by which the client can prompt a person running the program to enter
	/// connection parameters.
	/// </summary>
	public interface IProviderInteractive : IProvider
	{
		/// <summary>
		/// A control that can be programatically configured
		/// </summary>
		IConnectionEditor ConnectionEditor
		{
			// Editor used to prompt the user for connection parameters.
			get;
		}
	}
}
