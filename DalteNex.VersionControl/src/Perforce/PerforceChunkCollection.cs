/*
 * Holds PerforceChunk items in order and reads their Data back, either one run of same-typed
 * chunks at a time or all joined together.
 */
using System;
using System.Text;
using System.Collections;
using DalteNex.Util;

namespace DalteNex.VersionControl.Perforce 
{
	internal class PerforceChunkCollection : CollectionBase 
	{
		public PerforceChunkCollection() 
		{
		}

		public PerforceChunkCollection(IEnumerator e) 
		{
			while (e.MoveNext()) 
			{
				InnerList.Add(e.Current);
			}
		}

		public PerforceChunkCollection(IEnumerable e) : this(e.GetEnumerator()) 
		{
		}

		public PerforceChunk this[int k] 
		{
			get 
			{
				return (PerforceChunk)InnerList[k];
			}
		}

		/// <summary>
		/// Out-of-range index or wrong type gives "" with the index unchanged; otherwise the index
		/// moves past the whole run, e.g. types A,A,B from index 0 with A joins both and leaves
		/// index 2.
		/// </summary>
		public void CollectDataByType(out string data, ref int chunkIndex, PerforceChunkType type) 
		{
			if (chunkIndex < 0 || chunkIndex >= this.Count || this[chunkIndex].Type != type) 
			{
				data = "";
				return;
			} 
			if (chunkIndex + 1 == this.Count || this[chunkIndex + 1].Type != type) 
			{
				data = this[chunkIndex++].Data;
				return;
			} 
			StringBuilder sb = new StringBuilder();
			while (chunkIndex < this.Count && this[chunkIndex].Type == type) 
			{
				sb.Append(this[chunkIndex++].Data);
			} 
			data = sb.ToString();
		}

		public string GetCombinedChunkData() 
		{
			StringBuilder sb = new StringBuilder();
			foreach (PerforceChunk chunk in this) 
			{
				sb.Append(chunk.Data);
			}
			return sb.ToString();
		}

		public void LogContents() 
		{
			foreach (PerforceChunk chunk in this) 
			{
				// Only the first character of the chunk type's name is logged.
				Log.Write(LogLevel.Debug, "chunk ({1}): {0}", chunk, chunk.Type.ToString()[0]);
			}
		}
	}
}
