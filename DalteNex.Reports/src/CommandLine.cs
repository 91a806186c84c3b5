using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;

namespace DalteNex.Reports {
	/// <summary>
	/// Marks the string[] field that receives the words that are not options.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class CommandLineArgumentsAttribute : Attribute {
	}

	/// <summary>
	/// An option without an argument: when given, the field gets Value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class CommandLineOptionValueAttribute : Attribute {
		public object Value;
		public string ShortName;
		public string LongName;
		public string Description;

		public CommandLineOptionValueAttribute(object value, string shortName, string longName, string description) {
			Value = value;
			ShortName = shortName;
			LongName = longName;
			Description = description;
		}
	}

	/// <summary>
	/// An option that takes one argument ("-c VALUE", "--odbc VALUE" or "--odbc=VALUE"), stored into a string field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class CommandLineOptionParamAttribute : Attribute {
		public string ShortName;
		public string LongName;
		public string Description;

		public CommandLineOptionParamAttribute(string shortName, string longName, string description) {
			ShortName = shortName;
			LongName = longName;
			Description = description;
		}
	}

	/// <summary>
	/// Fills the public fields of an options object from the command line, by their attributes.
	/// Fields whose option is not given keep their initializers.
	/// </summary>
	public sealed class CommandLine {
		private CommandLine() {}

		/// <summary>
		/// Parses this process's own command line (without the program name).
		/// </summary>
		/// <exception cref="ApplicationException">an unknown option, or a missing value</exception>
		public static void ParseCommandLine(object options) {
			string[] args = Environment.GetCommandLineArgs();
			string[] words = new string[Math.Max(0, args.Length - 1)];
			Array.Copy(args, 1, words, 0, words.Length);
			ParseCommandLine(options, words);
		}

		public static void ParseCommandLine(object options, string[] args) {
			ArrayList arguments = new ArrayList();
			FieldInfo argumentsField = null;
			foreach (FieldInfo field in options.GetType().GetFields()) {
				if (field.IsDefined(typeof(CommandLineArgumentsAttribute), true)) {
					argumentsField = field;
				}
			}

			for (int i = 0; i < args.Length; i++) {
				string arg = args[i];
				if (arg.Length < 2 || arg[0] != '-') {
					arguments.Add(arg);
					continue;
				}

				bool isLong = arg.StartsWith("--");
				string name = arg.Substring(isLong ? 2 : 1);
				string value = null;
				if (isLong && name.IndexOf('=') >= 0) {
					value = name.Substring(name.IndexOf('=') + 1);
					name = name.Substring(0, name.IndexOf('='));
				}

				object attr;
				FieldInfo optionField = FindOption(options, name, isLong, out attr);
				if (optionField == null) {
					throw new ApplicationException("Unknown option: " + arg);
				}

				if (attr is CommandLineOptionValueAttribute) {
					if (value != null) {
						throw new ApplicationException("Option takes no value: " + arg);
					}
					optionField.SetValue(options, ((CommandLineOptionValueAttribute) attr).Value);
				} else {
					if (value == null) {
						if (i + 1 >= args.Length) {
							throw new ApplicationException("Missing value for option: " + arg);
						}
						value = args[++i];
					}
					optionField.SetValue(options, value);
				}
			}

			// never null, so callers can read Arguments.Length
			if (argumentsField != null) {
				argumentsField.SetValue(options, (string[]) arguments.ToArray(typeof(string)));
			}
		}

		private static FieldInfo FindOption(object options, string name, bool isLong, out object found) {
			foreach (FieldInfo field in options.GetType().GetFields()) {
				foreach (object attr in field.GetCustomAttributes(true)) {
					string shortName, longName;
					if (attr is CommandLineOptionValueAttribute) {
						shortName = ((CommandLineOptionValueAttribute) attr).ShortName;
						longName = ((CommandLineOptionValueAttribute) attr).LongName;
					} else if (attr is CommandLineOptionParamAttribute) {
						shortName = ((CommandLineOptionParamAttribute) attr).ShortName;
						longName = ((CommandLineOptionParamAttribute) attr).LongName;
					} else {
						continue;
					}
					if (name == (isLong ? longName : shortName)) {
						found = attr;
						return field;
					}
				}
			}
			found = null;
			return null;
		}

		/// <summary>
		/// The usage text: each option with its short and long name and its description.
		/// </summary>
		public static string GetUsageStatement(object options) {
			StringBuilder usage = new StringBuilder();
			usage.AppendFormat("Usage: {0} [options] [arguments]\n\nOptions:\n", Path.GetFileName(Environment.GetCommandLineArgs()[0]));
			foreach (FieldInfo field in options.GetType().GetFields()) {
				foreach (object attr in field.GetCustomAttributes(true)) {
					if (attr is CommandLineOptionValueAttribute) {
						CommandLineOptionValueAttribute option = (CommandLineOptionValueAttribute) attr;
						usage.AppendFormat("  {0,-28}{1}\n", "-" + option.ShortName + ", --" + option.LongName, option.Description);
					} else if (attr is CommandLineOptionParamAttribute) {
						CommandLineOptionParamAttribute option = (CommandLineOptionParamAttribute) attr;
						usage.AppendFormat("  {0,-28}{1}\n", "-" + option.ShortName + ", --" + option.LongName + " VALUE", option.Description);
					}
				}
			}
			return usage.ToString();
		}
	}
}
