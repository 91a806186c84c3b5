/*
 * Extends NameValueCollection with two ways to move its contents in and out. One is a jagged array
 * whose first row holds keys and second row the matching values. The other is a binary layout
 * written by WriteVersion2 and read back by ReadVersion2. The array-taking constructors build the
 * base collection first and then load the pairs through SetNameValuesByArray.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Resources;
using System.Reflection;

namespace VaultLib
{
	[System.Serializable]
	public class VaultNameValueCollection : System.Collections.Specialized.NameValueCollection
	{
		public VaultNameValueCollection(int capacity, IHashCodeProvider hashProvider, IComparer comparer) : base(capacity, hashProvider, comparer){}

		public VaultNameValueCollection(int capacity, NameValueCollection col) : base(capacity, col){}

		public VaultNameValueCollection(int capacity) : base(capacity){}

		public VaultNameValueCollection(IHashCodeProvider hashProvider, IComparer comparer) : base(hashProvider, comparer){}

		public VaultNameValueCollection(NameValueCollection col) : base(col) {}

		public VaultNameValueCollection() {}

		/// <summary>
		/// Each array-taking constructor passes its other arguments to the matching base
		/// constructor and then loads the pairs. Entries copied from a given col are discarded by
		/// the Clear in SetNameValuesByArray.
		/// </summary>
		public VaultNameValueCollection(string[][] arNameValues, int capacity, IHashCodeProvider hashProvider, IComparer comparer) : base(capacity, hashProvider, comparer)
		{
			SetNameValuesByArray(arNameValues);
		}

		public VaultNameValueCollection(string[][] arNameValues, int capacity, NameValueCollection col) : base(capacity, col)
		{
			SetNameValuesByArray(arNameValues);
		}
		
		public VaultNameValueCollection(string[][] arNameValues, int capacity) : base(capacity)
		{
			SetNameValuesByArray(arNameValues);
		}

		public VaultNameValueCollection(string[][] arNameValues, IHashCodeProvider hashProvider, IComparer comparer) : base(hashProvider, comparer)
		{
			SetNameValuesByArray(arNameValues);
		}

		public VaultNameValueCollection(string[][] arNameValues, NameValueCollection col) : base(col)
		{
			SetNameValuesByArray(arNameValues);
		}

		public VaultNameValueCollection(string[][] arNameValues)
		{
			SetNameValuesByArray(arNameValues);
		}

		public void SetNameValuesByArray(string[][] arNameValues)
		{
			// Input that is not exactly two non-null rows, null included, just empties the
			// collection. Two rows of different lengths throw instead. For {{"a","b"},{"1","2"}}
			// the result is a=1, b=2. A key repeated in row 0 has its values merged by Add rather
			// than replaced.
			if (arNameValues != null && arNameValues.Length == 2 && arNameValues[0] != null && arNameValues[1] != null)
			{
				if ( arNameValues[0].Length == arNameValues[1].Length)
				{
					int length = arNameValues[0].Length;

					this.Clear();
					for(int i=0; i < length; ++i)
						Add( arNameValues[0][i], arNameValues[1][i] );
				}
				else
				{
					// The three lengths are written to the console before the exception, whose
					// message comes from the assembly's string resources.
					System.Console.Out.WriteLine("Invalid Array: arNameValues.Length "+arNameValues.Length);
					System.Console.Out.WriteLine("Invalid Array: arNameValues[0].Length "+arNameValues[0].Length);
					System.Console.Out.WriteLine("Invalid Array: arNameValues[1].Length "+arNameValues[1].Length);
					ResourceManager resManager = new ResourceManager("VaultLib.StringResources.VaultLib", Assembly.GetExecutingAssembly());
					throw new ArgumentOutOfRangeException("arNameValues", resManager.GetString("InvalidVaultNameValueCollectionArray"));
				}
			}
			else
			{
				this.Clear();
			}
		}

		/// <summary>
		/// Returns a two-row array of keys, then values. On an empty collection both rows stay null
		/// rather than becoming empty arrays.
		/// </summary>
		public string[][] GetNameValuesArray()
		{
			string[][] nameValueList = new string[2][];

			if (this.AllKeys.Length > 0)
			{
				nameValueList[0]  = this.AllKeys;

				int nLength = nameValueList[0].Length;
				nameValueList[1] = new string[nLength];

				for (int i=0; i < nLength; i++)
				{
					// Reading by index keeps each value aligned with its key in AllKeys order.
					nameValueList[1][i] = this[i];
				}
			}
			
			return nameValueList;
		}

		/// <summary>
		/// Layout: an Int32 key count, then for each key its string and a Boolean flag. The value
		/// string follows only when the flag is true, so null values survive the round trip.
		/// </summary>
		public void WriteVersion2(BinaryWriter bw)
		{
			bool HasValue = false;
			bw.Write(this.AllKeys.Length);
			for (int i = 0; i < this.AllKeys.Length; i++)
			{
				bw.Write(this.AllKeys[i]);

				string strValue =  this[i];

				HasValue = (strValue != null) ? true : false;
				bw.Write(HasValue);
				if(HasValue)
				{
					bw.Write(strValue );
				}
			}
		}

		/// <summary>
		/// Replaces the current contents by reading the WriteVersion2 layout in the same order. A
		/// short stream makes BinaryReader throw partway, leaving only the entries read so far.
		/// </summary>
		public void ReadVersion2(BinaryReader br)
		{
			this.Clear();
			int cChildren = br.ReadInt32();
			for (int i = 0; i < cChildren; i++)
			{
				string key = br.ReadString();
				string val = null;
				if(br.ReadBoolean()) // has a value
				{
					val = br.ReadString();
				}
				Add(key, val );
			}
		}
	}
}
