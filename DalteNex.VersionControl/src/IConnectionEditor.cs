using System.Windows.Forms;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// "Usable" implementation of a provider connection paramater editor/manager
	/// </summary>
	public interface IConnectionEditor
	{
		/// <summary>
		/// Set the form to generally safe and amenable default settings
		/// </summary>
		void SetToDefaults();

		/// <summary>
		/// Enable and disable controls relevant to the current widget selection criteria
		/// </summary>
		/// <returns></returns>
		bool SetEnabledness();

		/// <summary>
		/// Set the form to represent the contents of the specified connection parameter object
		/// </summary>
		/// <param name="connection">the connection to represent</param>
		void SetFromConnection(IProviderConnectionParameters connection);

		/// <summary>
		/// Fill in the provided connection parameter object with information from the form as the user has modified it
		/// </summary>
		/// <returns>the connection that was gotten from the form</returns>
		IProviderConnectionParameters GetConnection();
	}
}
