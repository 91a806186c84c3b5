/*
 * Builds a progress message at normal level whose text is the "Label" resource string filled with
 * a repository path and a label name.
 */
namespace VaultClientOperationsLib
{
	//##############################################################################
	//##############################################################################
	public class ProgressMessageLabel : ProgressMessage
	{
		//##############################################################################
		public ProgressMessageLabel(string repositoryFileOrFolder, string labelName) :base(MessageLevel.Normal)
		{
			// Formatted once here: the path fills {0} and the label name fills {1}. Any higher
			// placeholder in the resource string would make string.Format throw.
			this._formatString = string.Format(Resources.ProgressMessages.GetString("Label"),repositoryFileOrFolder,labelName);
		}


	} // public class ProgressMessageLabel : ProgressMessage
} // namespace VaultClientOperationsLib
