namespace DalteNex.VersionControl.SimpleLocal {
	/// <summary>
	/// Summary description for LocalFileProvider.
	/// </summary>
	public class LocalFileProvider : SimpleLocalProviderBase {
		/// <summary>
		/// Adds only a display name and a connection editor to the shared simple local provider
		/// behaviour.
		/// </summary>
		public LocalFileProvider() {
		}

		public override string Name {
			get {
				return "Local Filesystem (no version control)";
			}
		}

		public override IConnectionEditor ConnectionEditor {
			get {
				return new LocalFileConnectionUI();
			}
		}
	}
}
