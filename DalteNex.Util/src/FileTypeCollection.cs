using System;

namespace DalteNex.Util
{
	/// <summary>
	/// A collection of <see cref="IFileType"/> objects
	/// </summary>
	public class FileTypeCollection: System.Collections.CollectionBase
	{
		/// <summary>
		/// Create an emtpy collection
		/// </summary>
		public FileTypeCollection()
		{
		}

		/// <summary>
		/// Create a populated collection, using the contents of a <see cref="FileTypeCollection"/>
		/// </summary>
		/// <param name="c"></param>
		public FileTypeCollection( FileTypeCollection c )
		{
			// Copies the references, not the items, so both collections share the same objects.
			InnerList.AddRange( c );
		}

		/// <summary>
		/// Create a populated collection from an arry of <see cref="IFileType"/>
		/// </summary>
		/// <param name="c"></param>
		public FileTypeCollection( IFileType[] c )
		{
			InnerList.AddRange( c );
		}

		/// <summary>
		/// Add a IFileType object
		/// </summary>
		/// <param name="row"></param>
		public void Add( IFileType row )
		{
			InnerList.Add( row );
		}

		/// <summary>
		/// Add another collection of <see cref="IFileType"/> Objects
		/// </summary>
		/// <param name="c"></param>
		public void AddRange( FileTypeCollection c )
		{
			InnerList.AddRange( c );
		}

		/// <summary>
		/// Access the contents of this collection by subscript
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		public IFileType this[int x] 
		{
			get 
			{ 
				// The cast cannot fail for items added through this class, since every add path
				// accepts only IFileType; an index outside 0..Count-1 throws
				// ArgumentOutOfRangeException.
				return ( IFileType )InnerList[x]; 
			}
		}

		/// <summary>
		/// Does this collection contain the specified <see cref="IFileType"/> object?
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public bool Contains( IFileType t )
		{
			// Matching uses Equals, so with default reference equality only the same instance
			// counts.
			return InnerList.Contains( t );
		}

		/// <summary>
		/// Return the array index of the specified <see cref="IFileType"/> Object
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		public int IndexOf( IFileType row )
		{
			// Returns -1 when absent, and the first position when added more than once.
			return InnerList.IndexOf( row );
		}

		/// <summary>
		/// Sort the contents of this collection
		/// </summary>
		public void Sort()
		{
			// Uses each item's IComparable implementation; an item without one, or two items of
			// differing types that cannot compare, makes ArrayList.Sort throw
			// InvalidOperationException.
			InnerList.Sort();
		}

        /// <summary>
        /// Find an IFileType by name
        /// </summary>
        /// <param name="name">The item to find</param>
        /// <returns>The item or null</returns>
        public IFileType FindByName( string name )
        {
            // Returns the first match in list order, so with duplicate names the lowest index
            // wins; comparison is ordinal and case-sensitive, and a null name matches only an item
            // whose Name is null.
            foreach( IFileType ft in this )
            {
                if ( ft.Name == name )
                    return ft;
            }

            return null;
        }
	}
}
