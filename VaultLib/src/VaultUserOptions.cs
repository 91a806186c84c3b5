/*
 * Stores a user's options as name/value string pairs in two parallel arrays, where nameList[i]
 * pairs with valueList[i]. Add, RemoveAt and SetOption rebuild or update both arrays together to
 * keep that pairing. Lookups by name use Array.IndexOf, so they act on the first matching name.
 * The typed getters parse the stored string on each call.
 */
using System;

namespace VaultLib
{
    /// <summary>
    /// Lookup Options for a user.
    /// </summary>
    public class VaultUserOptions
    {
		/// <summary>
		/// Both arrays are public, so assigning either one directly can break the equal-length
		/// pairing that every other member relies on.
		/// </summary>
		public String[] nameList = new String[0];
		public String[] valueList = new String[0];

        public VaultUserOptions()
        {
        }

        /// <summary>
        /// Grows each array by one and appends the new pair. Duplicates are not checked, so adding
        /// an existing name creates a second entry that name lookups never reach. Returns the new
        /// pair's index; for example, 2 when two pairs already existed.
        /// </summary>
        public Int32 Add(String optionName, String optionValue)
        {
            String[] newOptions = new String[nameList.Length+1];
            nameList.CopyTo(newOptions, 0);
            
			newOptions.SetValue(optionName, nameList.Length);
            nameList = newOptions;
            
			newOptions = new String[valueList.Length+1];
            valueList.CopyTo(newOptions, 0);
            
			newOptions.SetValue(optionValue, valueList.Length);
            valueList = newOptions;
            
			return (valueList.Length - 1);
        }

        public Int32 Count
        {
            get
            {
                return (nameList.Length);
            }
            // Assigning Count has no effect; the count always comes from nameList.
            set
            {
            }
        }

		public void Remove(String optionName)
		{
			Int32 index = Array.IndexOf(nameList, optionName);
			if (index >= 0)
			{
				RemoveAt(index);
			}
		}

        public String GetNameAt(Int32 index)
        {
           // Array.GetValue throws IndexOutOfRangeException for an index outside the array.
           return (String)nameList.GetValue(index);
        }

        public String GetValueAt(Int32 index)
        {
            return (String)valueList.GetValue(index);
        }

        public Int32 GetValueAtAsInt(Int32 index)
        {
            // A stored value that is not a valid integer makes Int32.Parse throw FormatException,
            // and a null value makes it throw ArgumentNullException.
            return Int32.Parse((String)valueList.GetValue(index));
        }

        public Boolean GetValueAtAsBool(Int32 index)
        {
            return Boolean.Parse((String)valueList.GetValue(index));
        }

        public void RemoveAt(Int32 index)
        {
            // Out-of-range indexes are ignored. Each array is rebuilt one shorter by copying the
            // items before and after the index; for example, removing index 1 of 3 copies item 0,
            // then moves item 2 into position 1.
            if (index < nameList.Length && index >= 0)
            {
                String[] newOptions = new String[nameList.Length-1];
                Array.Copy(nameList, 0, newOptions, 0, index);
                Array.Copy(nameList, index+1, newOptions, index, nameList.Length-index-1);
                nameList = newOptions;

                newOptions = new String[valueList.Length-1];
                Array.Copy(valueList, 0, newOptions, 0, index);
                Array.Copy(valueList, index+1, newOptions, index, valueList.Length-index-1);
                valueList = newOptions;
            }
        }

        public String GetOption(String optionName)
        {
            Int32 index = Array.IndexOf(nameList, optionName);
            if (index != -1)
            {
                return ((String)valueList.GetValue(index));
            }

            // A missing option gives an empty string, which looks the same as an option stored
            // with an empty value unless HasOption is checked.
            return "";
        }

        public Int32 GetOptionAsInt(String optionName)
        {
            Int32 index = Array.IndexOf(nameList, optionName);
            if (index != -1)
            {
                return (Int32.Parse((String)valueList.GetValue(index)));
            }

            // A missing option gives -1, the same result as an option stored as "-1".
            return -1;
        }        

		public Boolean HasOption(String optionName)
		{
			Int32 index = Array.IndexOf(nameList, optionName);
			if (index != -1)
			{
				return true;
			}

			return false;
		}

        public Boolean GetOptionAsBool(String optionName)
        {
            Int32 index = Array.IndexOf(nameList, optionName);
            if (index != -1)
            {
                return (Boolean.Parse((String)valueList.GetValue(index)));
            }

            return false;
        }

        /// <summary>
        /// For an existing name, the value is updated in place at that name's index. Otherwise the
        /// pair is appended through Add.
        /// </summary>
        public void SetOption(String optionName, String optionValue)
        {
            Int32 index = Array.IndexOf(nameList, optionName);
            if (index == -1)
            {
                Add(optionName, optionValue);
            }
            else
            {
                nameList.SetValue(optionName, index);
                valueList.SetValue(optionValue, index);
            }
        }
    }
}
