/*
 * Defines the storage back-end a repository works through: listing page infos, streaming page
 * content out, deleting by name, copying, and optimizing. Page creation is split between
 * StartPageCreate, which returns a stream, and EndPageCreate, which takes a page info and a stream
 * back.
 */
namespace DalteNex.Util.DataStore
{
	using System;
	using System.IO;

	/// <summary>
	/// The storage back-end of a repository.
	/// </summary>
	public interface IRepositoryImplementation : IDisposable
	{
		/// <summary>
		/// Gets the title to display for the repository.
		/// </summary>
		string DisplayTitle { get; }

		/// <summary>
		/// Returns true if the repository can be accessed.
		/// </summary>
		bool IsRepositoryAccessible { get; }

		PageInfoCollectionReadOnly GetPageInfos();

		Stream LoadPageContent(PageInfo pageInfo);

		Stream StartPageCreate(PageInfo pageInfo);

		void EndPageCreate(PageInfo pageInfo, Stream s);

		void DeletePageByName(string pageName);

		bool CopyPage(PageInfo dst, PageInfo src);

		void Optimize();
	}
}
