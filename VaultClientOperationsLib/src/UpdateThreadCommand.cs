using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// One command for UpdateThread. CommandObject holds the data matching Type.
	/// </summary>
	internal class UpdateThreadCommand
	{
		internal readonly long ID;
		internal readonly UpdateThreadCommandType Type;
		internal readonly bool WantResult;
		internal readonly object CommandObject;

		internal UpdateThreadCommand(long id, UpdateThreadCommandType type, bool wantResult, object commandObject)
		{
			ID = id;
			Type = type;
			WantResult = wantResult;
			CommandObject = commandObject;
		}
	}

	/// <summary>
	/// Rebuild the hidden baseline of File from the delta in TempFile.
	/// </summary>
	internal class UpdateHiddenFileOnlyData
	{
		internal readonly ClientInstance ClientInstance;
		internal readonly VaultRequestGetFile Request;
		internal readonly VaultClientFile File;
		internal readonly string TempFile;

		internal UpdateHiddenFileOnlyData(ClientInstance ci, VaultRequestGetFile request, VaultClientFile file, string tempFile)
		{
			ClientInstance = ci;
			Request = request;
			File = file;
			TempFile = tempFile;
		}
	}

	/// <summary>
	/// Rebuild the hidden baseline, then the working file from it.
	/// </summary>
	internal class UpdateHiddenAndWorkingFileData : UpdateHiddenFileOnlyData
	{
		internal readonly MergeType Merge;
		internal readonly MakeWritableType MakeWritable;
		internal readonly SetFileTimeType SetFileTime;
		internal readonly OverwritePrompt PromptData;

		internal UpdateHiddenAndWorkingFileData(ClientInstance ci, VaultRequestGetFile request, VaultClientFile file, string tempFile, MergeType merge, MakeWritableType makeWritable, SetFileTimeType setFileTime, OverwritePrompt promptData)
			: base(ci, request, file, tempFile)
		{
			Merge = merge;
			MakeWritable = makeWritable;
			SetFileTime = setFileTime;
			PromptData = promptData;
		}
	}

	/// <summary>
	/// Rebuild the working file from the baseline already held; nothing was downloaded.
	/// </summary>
	internal class UpdateWorkingFileOnlyData : UpdateHiddenAndWorkingFileData
	{
		internal UpdateWorkingFileOnlyData(ClientInstance ci, VaultRequestGetFile request, VaultClientFile file, MergeType merge, MakeWritableType makeWritable, SetFileTimeType setFileTime)
			: base(ci, request, file, null, merge, makeWritable, setFileTime, null)
		{
		}
	}
}
