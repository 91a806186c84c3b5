using System;
using System.Reflection;
using System.Collections;

using DalteNex.Util;
using System.Windows.Forms;
using DalteNex.Resources;


namespace DalteNex.GuiUtil
{
	
	/// <summary>
	/// Registry of all user options.
	/// </summary>
	public class Options
	{
		private static ArrayList allOptionSets = new ArrayList();
		private static ArrayList allOptions = new ArrayList();

        public static ICollection AllOptions { get { return allOptions; } }

		// Get an option.
		public static Option GetOption(string fullName)
		{
			foreach (Option opt in allOptions)
				if (opt.FullName == fullName) return opt;

			return null;
		}// GetOption

		public static Option GetOption(IOptionSet optionset, string memberName)
		{
			foreach (Option opt in allOptions)
				if (opt.Set == optionset && opt.Name == memberName) return opt;

			return null;
		}// GetOption

		public static IOptionSet GetOptionSet(Type type)
		{
			foreach (IOptionSet opt in allOptionSets)
				if (opt.GetType().GUID == type.GUID) return opt;

			return null;
		}// GetOptionSet

		public static ICollection GetOptionsInSet(IOptionSet optionset)
		{
			ArrayList opts = new ArrayList();
			foreach (Option option in allOptions)
			{
				if (option.Set == optionset)
				{
					opts.Add(option);
				}
			}// foreach

			return opts;
		}// GetOptionsInSet

		public static bool Loaded
		{
			get
			{
				// Loaded becomes true once any option exists, even if Load threw partway.
				return allOptions.Count > 0;
			}
		}// Loaded
		
		// Functions
		public static void Load()
		{
			Type UserOptionType;
			
			try
			{
				UserOptionType = typeof(UserOptionAttribute);

				//
				// Find all types that implement the IOptionSet interface
				// and cache them in the static array
				//
				foreach (Type type in Introspection.GetClassesByInterface(typeof(IOptionSet)))
				{
					// Instanciate a class of this option set
					IOptionSet optionset = (IOptionSet)type.GetConstructor(new Type[0]).Invoke(new object[0]);
					allOptionSets.Add(optionset);

					foreach (MemberInfo member in type.GetMembers())
					{
						// Only fields and methods are scanned; properties marked with the
						// attribute are never registered.
						if (0 != (member.MemberType & (MemberTypes.Field | MemberTypes.Method)))
						{
							foreach (object attr in member.GetCustomAttributes(true))
							{
								// Matches by type GUID rather than reference equality, and also
								// accepts subclasses, so derived attribute types still register
								// their member as an option.
								if (attr.GetType().GUID == UserOptionType.GUID || attr.GetType().IsSubclassOf(UserOptionType))
								{
									UserOptionAttribute opAttr = (UserOptionAttribute)attr;

									// A missing title falls back to the member name, and a missing
									// description falls back to the resulting title.
									string title = opAttr.Title == null ? member.Name : opAttr.Title;
									string desc  = opAttr.Description == null ? title : opAttr.Description;

									Option op = new Option(title, desc, optionset, member.Name);
									// Each option loads its stored value as it is registered, so a
									// failing load aborts the rest of the scan.
									op.Load();
									allOptions.Add(op);
								}
							}
						}// if (isfield or ismethod)
					}// foeach (member)
				}// foreach (IOptionSet implementation)
			}// try

			catch (Exception)
			{
				// Rethrow for sure.
				throw;
			}
		}// Load
		
		//
		// Save All option sets.
		//
		public static void Save()
		{
			foreach (Option opt in allOptions)
			{
				opt.Save();				
			}
			return;
		}// Save

	}// class Options
}// namespace
