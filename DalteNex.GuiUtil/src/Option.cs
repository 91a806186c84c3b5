/*
 * Ties one public field or property of an IOptionSet object, found by reflection, to a typed
 * setting that can be turned into text, written to a binary stream, stored in the current user's
 * registry, and shown in menus or form controls. The constructor picks one of twelve value kinds
 * from the member's declared type. ValueAsString is the shared text form that Serialize, the
 * registry methods and the control ties build on. Members marked SecretAttribute are stored under
 * a hashed name, with a sealed value, in a separate key. That key is derived from Product strings
 * and created once by SecretInit into static fields shared by all options. Setting Value raises
 * OptionChanged only when the text form changes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.Win32;

using DalteNex.Util;
using DalteNex.Resources;

namespace DalteNex.GuiUtil
{

public class Option
{
	// option types
	private enum OptionType {Integer, Double, String, Color, Boolean, ByteArray, StringArray, DateTime, TimeSpan, Font, NameValuePairs, StringHash};
	/// <summary>
	/// Separates the items of a string array, and the pairs of a name/value collection, in their
	/// text forms; an item or value that itself contains this character is split apart when read
	/// back.
	/// </summary>
	private const char splitterCharacter = '\x10';
	/// <summary>
	/// Separates a key from its value inside one name/value pair.
	/// </summary>
	private const char splitterCharacter2 = '\x11';
	/// <summary>
	/// Subkey under HKCU\Software that holds the application key, and the parent used by the last
	/// fallback for the secret key.
	/// </summary>
	private const string CompanyNameForOptions = "PriraTro, LLC";

	// tag-along fields
	private IOptionSet baseObject;
	private string memberName;
	private object defaultValue;
	private string displayName;
	private string description;
	/// <summary>
	/// Text form as last loaded from or saved to the registry; Save compares against it to skip
	/// unchanged writes. It is null until the first successful load or save, so the first Save
	/// always writes.
	/// </summary>
	public string OriginalValue;

	public string DisplayName {get {return displayName;}}
	public string Description {get {return description;}}
	public string Name {get {return memberName;}}
	/// <summary>
	/// Registry value name for non-secret options: for example, member "Width" on a set of type
	/// "A.B" gives "A.B.Width".
	/// </summary>
	public string FullName {get {return baseObject.GetType().FullName + '.' + memberName;}}
	public IOptionSet Set {get {return baseObject;}}
	public object[] Attributes {get {return memberInfo.GetCustomAttributes(true);}}
	public bool HasAttribute(System.Type attrType) {return memberInfo.IsDefined(attrType, true);}

	// type-related fields
	private OptionType type;

	// secret-related fields
	private System.Reflection.MemberInfo memberInfo;
	private System.Reflection.FieldInfo fieldInfo;
	private System.Reflection.PropertyInfo propInfo;
	private bool saveSecret;
	/// <summary>
	/// These four statics are filled together by SecretInit and shared by every Option instance.
	/// </summary>
	private static RegistryKey secretRegKey;
	private static RegistryKey appRegKey;
	private static byte[] localSecretKey;
	private static uint[] localTeaKey;

	// properties
	public bool IsSecret {get {return saveSecret;}}
	public bool IsInteger {get {return type == OptionType.Integer;}}
	public bool IsDouble {get {return type == OptionType.Double;}}
	public bool IsString {get {return type == OptionType.String;}}
	public bool IsColor {get {return type == OptionType.Color;}}
	public bool IsBoolean {get {return type == OptionType.Boolean;}}
	public bool IsStringArray {get {return type == OptionType.StringArray;}}
	public bool IsByteArray {get {return type == OptionType.ByteArray;}}
	public bool IsDateTime {get {return type == OptionType.DateTime;}}
	public bool IsTimeSpan {get {return type == OptionType.TimeSpan;}}
	public bool IsFont {get {return type == OptionType.Font;}}
	public bool IsNameValuePairs {get {return type == OptionType.NameValuePairs;}}


	// constructors

	public Option(string displayName_, string description_, IOptionSet baseObject_, string memberName_)
	{
		baseObject = baseObject_;
		memberName = memberName_;
		displayName = displayName_;
		description = description_;
		OriginalValue = null;

		// set the member info
		fieldInfo = baseObject.GetType().GetField(memberName);
		propInfo = baseObject.GetType().GetProperty(memberName);
		if ((fieldInfo == null) && (propInfo == null))
			throw new Exception("\"" + memberName + "\" does not name a public field or property");
		memberInfo = (fieldInfo != null) ? fieldInfo : (MemberInfo)propInfo;

		// save the default value
		defaultValue = Value;

		// inspect attributes
		saveSecret = HasAttribute(typeof(SecretAttribute));

		// determine type
		string typeName = (fieldInfo != null) ? fieldInfo.FieldType.FullName : propInfo.PropertyType.FullName;
		// Matches on the exact declared type name, so any other type, such as long or an enum,
		// throws here.
		switch (typeName)
		{
			case "System.Int32" : type = OptionType.Integer; break;
			case "System.Double" : type = OptionType.Double; break;
			case "System.String" : type = OptionType.String; break;
			case "System.Drawing.Color" : type = OptionType.Color; break;
			case "System.Boolean" : type = OptionType.Boolean; break;
			case "System.Byte[]" : type = OptionType.ByteArray; break;
			case "System.Collections.Specialized.StringCollection" : type = OptionType.StringArray; break;
			case "System.DateTime" : type = OptionType.DateTime; break;
			case "System.TimeSpan" : type = OptionType.TimeSpan; break;
			case "System.Drawing.Font" : type = OptionType.Font; break;
			case "System.Collections.Specialized.NameValueCollection" : type = OptionType.NameValuePairs; break;
			case "DalteNex.Util.StringHash" : type = OptionType.StringHash; break;
			default : throw new Exception("\"" + memberName + "\" is of type \"" + typeName + "\" which is not one of the supported types.");
		}
	}

	public string ToString(bool full)
	{
		if (full == false)
			return ToString();
		
		// For example, "A.B.Width -- Width -- 42".
		return(FullName + " -- " + DisplayName + " -- " + ValueAsString);
	}

	public object Value
	{
		get {return (fieldInfo != null) ? fieldInfo.GetValue(baseObject) : propInfo.GetValue(baseObject, null);}
		set {
			// Change detection compares text forms, so assigning an equal value, such as 5 over 5,
			// raises no event.
			string oldvalue = ValueAsString;
			if (fieldInfo != null)
				fieldInfo.SetValue(baseObject, value);
			else
				propInfo.SetValue(baseObject, value, null);
			if (oldvalue != ValueAsString)
				InvokeValueChanged(null);
		}
	}
	/// <summary>
	/// Goes through Value, so listeners are told only if the default differs from the current text
	/// form.
	/// </summary>
	public void SetToDefault() {Value = defaultValue;}

	public string ValueAsString
	{
		get
		{
			switch (type)
			{
				case OptionType.Boolean : return ((bool)Value == false) ? "false" : "true";
				case OptionType.ByteArray : return ByteForm.BytesToString((byte[])Value);
				case OptionType.Color : return ColorTranslator.ToHtml((Color)Value);
				// Stored as raw ticks; the DateTime kind is not kept, and the setter rebuilds from
				// ticks alone.
				case OptionType.DateTime : return ((DateTime)Value).Ticks.ToString();
				case OptionType.Integer : return ((int)Value).ToString();
				// Invariant culture keeps the decimal point as "." whatever the user's locale,
				// matching the parse in the setter.
				case OptionType.Double : return ((double)Value).ToString(CultureInfo.InvariantCulture);
				case OptionType.String : return (string)Value;
				case OptionType.TimeSpan : return ((TimeSpan)Value).Ticks.ToString(CultureInfo.InvariantCulture);
				case OptionType.Font :
				{
					Font font = (Font)Value;
					// Fields are family^size^unit^style^charset; the setter reads them back by
					// these same positions.
					return string.Format("{0}^{1}^{2}^{3}^{4}", font.FontFamily.Name, font.Size, (int)font.Unit, (int)font.Style, font.GdiCharSet);
				}

				case OptionType.NameValuePairs :
				{
					StringBuilder toret = new StringBuilder();
					// Each pair is written as key, second splitter, value, first splitter. The
					// final first splitter is then removed, so {a=1, b=2} becomes a, splitter2, 1,
					// splitter, b, splitter2, 2. An empty collection gives an empty string.
					foreach (string key in ((NameValueCollection)Value).AllKeys)
						toret.AppendFormat("{0}{3}{1}{2}", key, ((NameValueCollection)Value)[key], splitterCharacter, splitterCharacter2);
					if (toret.Length > 1)
						toret.Remove(toret.Length - 1, 1);
					return toret.ToString();
				}

				case OptionType.StringArray :
					return Parse.Join((StringCollection)Value, splitterCharacter.ToString());
				case OptionType.StringHash :
					return ((StringHash)Value).ToSerializableString();
			}
			return "<shouldn't get here>";
		}
		set
		{
			switch (type)
			{
				// Only the exact text "true" gives true; "True" or "1" give false.
				case OptionType.Boolean : Value = value.Equals("true"); break;
				case OptionType.ByteArray : Value = ByteForm.StringToBytes(value); break;
				case OptionType.Color : Value = ColorTranslator.FromHtml(value); break;
				// Parse failures throw FormatException out of this setter; Load catches it and
				// falls back to the default.
				case OptionType.DateTime : Value = new DateTime(Int64.Parse(value)); break;
				case OptionType.Integer : Value = Int32.Parse(value, CultureInfo.InvariantCulture); break;
				case OptionType.Double : Value = Double.Parse(value, CultureInfo.InvariantCulture); break;
				case OptionType.String : Value = value; break;
				case OptionType.TimeSpan : Value = new TimeSpan(Int64.Parse(value, CultureInfo.InvariantCulture)); break;
				case OptionType.Font :
				{
					string[] tokens = value.Split('^');
					// Style is token 3 and unit token 2, because the Font constructor takes style
					// before unit while the getter wrote unit first.
					Value = new Font(tokens[0], float.Parse(tokens[1]), (FontStyle)int.Parse(tokens[3]), (GraphicsUnit)int.Parse(tokens[2]), byte.Parse(tokens[4]));
					break;
				}

				case OptionType.NameValuePairs :
				{
					NameValueCollection nvc = new NameValueCollection();
					string[] pairs = value.Split(splitterCharacter);
					for (int i = 0; i < pairs.Length; i++)
					{
						string[] pair = pairs[i].Split(splitterCharacter2);
						// Pairs with an empty key, or with no second splitter or more than one,
						// are silently dropped.
						if ((pair.Length == 2) && (pair[0].Length > 0))
							nvc.Add(pair[0], pair[1]);
					}
					Value = nvc;
					break;
				}

				case OptionType.StringArray :
					StringCollection sc = new StringCollection();
					// Split on an empty string returns one empty item, so this check makes "" give
					// an empty collection instead of a one-item one.
					if (value.Length > 0)
						sc.AddRange(value.Split(splitterCharacter));
					Value = sc;
					break;
				case OptionType.StringHash :
					Value = StringHash.FromSerializableString(value);
					break;
			}
		}
	}
	/// <summary>
	/// These casts throw InvalidCastException when the option is not of the matching kind.
	/// </summary>
	public int ValueAsInteger {get {return (int)Value;} set {Value = value;}}
	public bool ValueAsBoolean {get {return (bool)Value;} set {Value = value;}}

	/// <summary>
	/// User-facing text, unlike ValueAsString, which is the stored form; for example, a name/value
	/// collection shows as "a=1, b=2".
	/// </summary>
	public override string ToString()
	{
		switch (type)
		{
			case OptionType.Integer :
			case OptionType.Double :
			case OptionType.String :
			case OptionType.Color :
			case OptionType.Boolean :
			case OptionType.ByteArray : return ValueAsString;

			case OptionType.DateTime : return Parse.FormatUtcDatetimeForUser((DateTime)Value);
			case OptionType.TimeSpan : return Parse.GetTimeDifferenceString((TimeSpan)Value);
			case OptionType.Font : return string.Format("{0}, {1}pt", ((Font)Value).FontFamily, ((Font)Value).SizeInPoints);

			case OptionType.NameValuePairs :
			{
				StringBuilder toret = new StringBuilder();
				foreach (string key in ((NameValueCollection)Value).AllKeys)
					toret.AppendFormat("{0}={1}, ", key, ((NameValueCollection)Value)[key]);
				// Drops the trailing ", " left after the last pair.
				if (toret.Length > 2)
					toret.Remove(toret.Length - 2, 2);
				return toret.ToString();
			}

			case OptionType.StringArray :
			{
				StringBuilder toret = new StringBuilder();
				foreach (string thestring in (StringCollection)Value)
					toret.Append(thestring + ", ");
				if (toret.Length > 2)
					toret.Remove(toret.Length - 2, 2);
				return toret.ToString();
			}
		}
		return "shouldn't get here";
	}

	/// <summary>
	/// Only string, integer and double options can pass; every other kind returns false, so
	/// SetByDialog rejects any edit to them. Integers are parsed with the current culture, doubles
	/// with the invariant culture.
	/// </summary>
	public bool ValidInput(string input)
	{
		switch (type)
		{
			case OptionType.String : return true;
			case OptionType.Integer :
				try {int.Parse(input);}
				catch (Exception) {return false;}
				return true;
			case OptionType.Double :
				try {double.Parse(input, CultureInfo.InvariantCulture);}
				catch (Exception) {return false;}
				return true;
		}
		return false;
	}

	/// <summary>
	/// Booleans, byte arrays, integers and doubles are written in binary form; every other kind is
	/// written as the length-prefixed string of ValueAsString. Unserialize must read the same
	/// options, of the same kinds, in the same order.
	/// </summary>
	public void Serialize(BinaryWriter writer)
	{
		switch (type)
		{
			case OptionType.Boolean : writer.Write((bool)Value); break;
			case OptionType.ByteArray :
				// The length is written first so Unserialize knows how many bytes to read.
				writer.Write(((byte[])Value).Length);
				writer.Write((byte[])Value);
				break;
			case OptionType.Integer : writer.Write((int)Value); break;
			case OptionType.Double : writer.Write((double)Value); break;
			case OptionType.String :
			case OptionType.Color :
			case OptionType.StringArray :
			case OptionType.DateTime :
			case OptionType.TimeSpan :
			case OptionType.Font :
			case OptionType.NameValuePairs :
			case OptionType.StringHash :
				writer.Write(ValueAsString);
				break;
		}
	}
	public void Unserialize(BinaryReader reader)
	{
		switch (type)
		{
			case OptionType.Boolean : Value = reader.ReadBoolean(); break;
			case OptionType.ByteArray :
				int length = reader.ReadInt32();
				// BinaryReader.ReadBytes returns fewer bytes than asked if the stream ends early.
				Value = reader.ReadBytes(length);
				break;
			case OptionType.Integer : Value = reader.ReadInt32(); break;
			case OptionType.Double : Value = reader.ReadDouble(); break;
			case OptionType.String :
			case OptionType.Color :
			case OptionType.StringArray :
			case OptionType.DateTime :
			case OptionType.TimeSpan :
			case OptionType.Font :
			case OptionType.NameValuePairs :
			case OptionType.StringHash :
				ValueAsString = reader.ReadString();
				break;
		}
	}

	/// <summary>
	/// Runs its body only while localSecretKey is null, so the keys and registry handles are
	/// created once per process. The secret key's parent is tried at three locations in turn, and
	/// the first CreateSubKey chain that succeeds wins. If all three fail, a message box is shown
	/// and the exception is rethrown, leaving appRegKey unset.
	/// </summary>
	private static void SecretInit()
	{
		if (localSecretKey == null)
		{
			// The left operand is already a string, so both Id terms are appended as text rather
			// than added as numbers.
			localSecretKey = Hashing.MD5(Hashing.MD5(Product.UniqueMachineString + Product.UniqueUserString + (uint)Product.Current.Id + Product.Current.Id));
			localTeaKey = TEA.CreateKey(localSecretKey);
			try
			{
				secretRegKey = Registry.CurrentUser
					.CreateSubKey("Software")
					.CreateSubKey("Policies")
					.CreateSubKey("Microsoft")
					.CreateSubKey(Parse.FromGuid(localSecretKey));
			}
			catch
			{
				try
				{
					secretRegKey = Registry.CurrentUser
						.CreateSubKey("Software")
						.CreateSubKey("Microsoft")
						.CreateSubKey("Shared Tools")
						.CreateSubKey(Parse.FromGuid(localSecretKey));
				}
				catch
				{
					try
					{
						secretRegKey = Registry.CurrentUser
							.CreateSubKey("Software")
							.CreateSubKey(CompanyNameForOptions)
							.CreateSubKey("COM")
							.CreateSubKey(Parse.FromGuid(localSecretKey));
					}
					catch
					{
						MessageBox.Show("Unable to create user preferences key in the registery:\n\n" + "HKEY_CURRENT_USER\\Software\\" + CompanyNameForOptions + "\n\n" + "Please contact customer support at " + Product.Current.SupportEmail + " or " + Product.Current.SupportPhone + ".", "Cannot Access Preferences");
						throw;
					}
				}
			}
			// The using disposes only the company key; appRegKey stays open for the life of the
			// process.
			using (RegistryKey hkeyCompany = Registry.CurrentUser.CreateSubKey("Software").CreateSubKey(CompanyNameForOptions))
				appRegKey = hkeyCompany.CreateSubKey(Product.Current.Name);
		}
	}

	private static RegistryKey ApplicationRegKey
	{
		get {SecretInit(); return appRegKey;}
	}
	private static RegistryKey SecretRegKey
	{
		get {SecretInit(); return secretRegKey;}
	}

	/// <summary>
	/// These use localTeaKey, which SecretInit sets; callers reach SecretRegKey first so that it
	/// exists.
	/// </summary>
	private static byte[] LocalEnvelopeSeal(byte[] data) {return TEA.EnvelopeSeal(data, localTeaKey);}
	private static byte[] LocalEnvelopeOpen(byte[] data) {return TEA.EnvelopeOpen(data, localTeaKey);}


	/// <summary>
	/// Secret options use the GUID-formatted MD5 of FullName, so the stored name differs from the
	/// member's name.
	/// </summary>
	private string RegName
	{
		get
		{
			if (IsSecret == false)
				return FullName;
			else
				return Parse.FromGuid(Hashing.MD5(FullName));
		}
	}
	private string RegValue
	{
		get
		{
			// The text is encoded as UTF-16 bytes, sealed with the local key, then stored as
			// ByteForm text; the setter reverses each step in the opposite order.
			if (IsSecret == true)
				return ByteForm.BytesToString(LocalEnvelopeSeal(System.Text.Encoding.Unicode.GetBytes(ValueAsString)));
			else
				return ValueAsString;
		}
		set
		{
			if (IsSecret == true)
				ValueAsString = System.Text.Encoding.Unicode.GetString(LocalEnvelopeOpen(ByteForm.StringToBytes(value)));
			else
				ValueAsString = value;
		}
	}

	/// <summary>
	/// Any failure while reading, converting or opening a secret value deletes the stored value and
	/// resets the option to its default, so a bad entry is not read again on the next load.
	/// </summary>
	public void Load()
	{
		try
		{
			object regitem = null;
			// Secret options are read only from the secret key; all others are read from the
			// application key.
			if (IsSecret == true)
				regitem = SecretRegKey.GetValue(RegName);
			else
			{
				if (regitem == null)
					regitem = ApplicationRegKey.GetValue(RegName);
				// Falls back to a value stored under a name in which "BrivoRo" stands for
				// "DalteNex.Common", so settings saved under that name are still found.
				if ((regitem == null) && (RegName.IndexOf("DalteNex.Common") >= 0))
					regitem = ApplicationRegKey.GetValue(RegName.Replace("DalteNex.Common", "BrivoRo"));
			}
			// A missing value leaves OriginalValue as it was, so a later Save still writes the
			// default.
			if (regitem == null)
				SetToDefault();
			else
			{
				RegValue = regitem.ToString();
				// Recorded after conversion, so the comparison in Save matches the exact text
				// form.
				OriginalValue = ValueAsString;
			}
		}
		catch (Exception)
		{
			try
			{
				if (IsSecret == true)
					SecretRegKey.DeleteValue(RegName, false);
				else
				{
					// Non-secret values are also removed through RegistryUtils under
					// Product.Current.ApplicationKey, as well as from the application key.
					RegistryUtils.DeleteValue(RegistryRoot.CurrentUser, Product.Current.ApplicationKey, RegName);
					ApplicationRegKey.DeleteValue(RegName, false);
				}
			}
			catch (Exception) {}
			SetToDefault();
		}
	}

	public void Save()
	{
		// Skips the write only when the value was loaded or saved before and its text form has not
		// changed since.
		if ((OriginalValue != null) && (OriginalValue == ValueAsString))
			return;
		SaveLegacy();
	}

	/// <summary>
	/// Writes unconditionally. The receiver SecretRegKey is evaluated before the argument RegValue,
	/// so SecretInit runs before the value is sealed. On failure the stored value is deleted and
	/// OriginalValue is left unchanged, so the next Save tries again.
	/// </summary>
	internal void SaveLegacy()
	{
		try
		{
			if (IsSecret == true)
				SecretRegKey.SetValue(RegName, RegValue);
			else
				ApplicationRegKey.SetValue(RegName, RegValue);
			OriginalValue = ValueAsString;
		}
		catch (Exception)
		{
			try
			{
				if (IsSecret == true)
					SecretRegKey.DeleteValue(RegName, false);
				else
					ApplicationRegKey.DeleteValue(RegName, false);
			}
			catch (Exception) {}
		}
	}


	public delegate void OptionChangedHandler (object sender, Option option);

	/// <summary>
	/// Menu item that carries its option, so the popup handler can find the option to refresh.
	/// </summary>
	class OptionMenuItem : MenuItem
	{
		public Option option;
	}

	/// <summary>
	/// Refreshes check marks each time the menu pops up. It compares type GUIDs, so only items
	/// whose type is exactly OptionMenuItem are updated.
	/// </summary>
	private static void PrepareAllOptionItems(object sender, EventArgs e)
	{
		foreach (MenuItem menuitem in ((Menu)sender).MenuItems)
		{
			if (menuitem.GetType().GUID == typeof(OptionMenuItem).GUID)
				((OptionMenuItem)menuitem).option.PrepareMenuItem(menuitem);
		}
	}
	/// <summary>
	/// Only boolean options show state, as a check mark; other kinds leave the item unchanged.
	/// </summary>
	private void PrepareMenuItem(MenuItem menuitem)
	{
		switch (type)
		{
			case OptionType.Boolean :
				menuitem.Checked = (bool)this.Value;
				break;
		}
		return;
	}
	/// <summary>
	/// A click toggles a boolean option through Value, which raises OptionChanged; for other kinds
	/// a click does nothing.
	/// </summary>
	private void SelectMenuItem(object sender, EventArgs e)
	{
		switch (type)
		{
			case OptionType.Boolean :
				this.Value = !((bool)this.Value);
				break;
		}
		return;
	}

	public MenuItem CreateMenuItem()
	{
		OptionMenuItem toret = new OptionMenuItem();
		toret.option = this;
		toret.Text = this.DisplayName;
		toret.Click += new EventHandler(SelectMenuItem);
		return toret;
	}

	/// <summary>
	/// A null option returns null and leaves the menu untouched; otherwise the item is appended at
	/// the end.
	/// </summary>
	public static MenuItem AddMenuItem(Option option, Menu menu)
	{
		if (option == null)
			return null;
		MenuItem toret = option.CreateMenuItem();
		toret.Index = menu.MenuItems.Count;
		menu.MenuItems.Add(toret);
		return toret;
	}

	/// <summary>
	/// Call this for any menu holding option items, or their check marks never refresh. A MainMenu
	/// has no popup to hook and is ignored, and any other Menu subclass throws.
	/// </summary>
	public static void MenuHasOptionItems(Menu menu)
	{
		if (menu.GetType().GUID == typeof(ContextMenu).GUID)
			((ContextMenu)menu).Popup += new EventHandler(PrepareAllOptionItems);
		else if (menu.GetType().GUID == typeof(MainMenu).GUID)
			return;
		else if (menu.GetType().GUID == typeof(MenuItem).GUID)
			((MenuItem)menu).Popup += new EventHandler(PrepareAllOptionItems);
		else
			throw new Exception("unrecognized 'Menu' subclass");
	}

	/// <summary>
	/// The prompt starts with the current text form; input that fails ValidInput leaves the value
	/// unchanged and shows an error.
	/// </summary>
	public void SetByDialog(Form parent)
	{
		string newValue = ValueAsString;
		if (Prompt.Show(parent, "Set " + DisplayName, Description, ref newValue))
		{
			if (ValidInput(newValue))
				this.ValueAsString = newValue;
			else
				MessageBox.Show(parent, "Invalid input: " + newValue, "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	private OptionChangedHandler optionChangedHandler;
	public event OptionChangedHandler OptionChanged
	{
		// Synchronized accessors lock on the instance while the handler list is changed.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add
		{
			optionChangedHandler += value;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove
		{
			optionChangedHandler -= value;
		}
	}
	/// <summary>
	/// The Value setter passes null as sender; other callers may pass their own.
	/// </summary>
	public void InvokeValueChanged(object sender)
	{
		if (optionChangedHandler != null)
			optionChangedHandler(sender, this);
	}

	/// <summary>
	/// Copies values between controls on a single form and their options. The first tie fixes the
	/// form, hooks its Closed event and creates the shared tooltip; a tie from another form throws.
	/// </summary>
	public class WidgetSet
	{
		private ArrayList tieList = new ArrayList();
		private Form form;
		private ToolTip tooltip;
		private IOptionSet optionset;
		private Hashtable enablers = new Hashtable();

		public WidgetSet(IOptionSet optionSet)
		{
			optionset = optionSet;
		}

		public void AttachCheckbox(CheckBox checkbox, string optionName)
		{
			AddTie(new BooleanTie(checkbox, Options.GetOption(optionset, optionName)));
		}
		public void AttachTextBox(Control label, TextBox textbox, string optionName)
		{
			AddTie(new StringTie(label, textbox, Options.GetOption(optionset, optionName)));
		}
		public void AttachInteger(Control label, NumericUpDown updown, string optionName)
		{
			AddTie(new UpDownIntegerTie(label, updown, Options.GetOption(optionset, optionName)));
		}
        public void AttachComboBox(Control label, ComboBox combo, string optionName)
        {
            AddTie(new ComboTie(label, combo, Options.GetOption(optionset, optionName)));
        }
		/// <summary>
		/// The editor's Enabled state follows the checkbox. Each editor can be declared once,
		/// because Hashtable.Add throws on a duplicate key, and each call adds a handler that
		/// recomputes every declared editor.
		/// </summary>
		public void DeclareEnabler(CheckBox checkbox, Control editor)
		{
			enablers.Add(editor, checkbox);
			checkbox.CheckedChanged += new EventHandler(RedoEnableds);
			editor.Enabled = checkbox.Checked;
		}

		/// <summary>
		/// Copies each control into its option, then saves; Save skips options whose text form did
		/// not change.
		/// </summary>
		public void ApplyChanges()
		{
			foreach (OptionControlTie tie in tieList)
			{
				tie.SetOptionFromControl();
				tie.option.Save();
			}
		}

		/// <summary>
		/// Resets the controls from the options' current values; the registry is not touched.
		/// </summary>
		public void RevertChanges()
		{
			foreach (OptionControlTie tie in tieList)
				tie.SetControlFromOption();
		}

		private void AddTie(OptionControlTie tie)
		{
			// A control must already be placed on its form when attached, because the form is
			// found through TopLevelControl.
			if (form == null)
			{
				form = tie.ParentForm;
				form.Closed += new EventHandler(OptionFormClosed);
				tooltip = new ToolTip();
				tooltip.ShowAlways = true;
				tooltip.AutomaticDelay = 500;
				tooltip.AutoPopDelay = 10000;
				tooltip.ReshowDelay = 0;
			}
			else if (form != tie.ParentForm)
				throw new Exception("adding controls from two different forms to the same WidgetSet");
			tieList.Add(tie);
			// The control shows the option's value as soon as it is attached.
			tie.SetControlFromOption();
			// A tooltip is added only when the description is non-empty and differs from the
			// display name.
			if (tie.option.Description != null && tie.option.Description.Length > 0 && tie.option.Description != tie.option.DisplayName)
				tooltip.SetToolTip(tie.control, tie.option.Description);
		}

		private void OptionFormClosed(object sender, EventArgs e)
		{
			// Any result other than OK discards the control edits: the options keep their values.
			if (form.DialogResult == DialogResult.OK)
				ApplyChanges();
		}

		private void RedoEnableds(object sender, EventArgs e)
		{
			foreach (Control control in enablers.Keys)
				control.Enabled = ((CheckBox)enablers[control]).Checked;
		}

		// base class for all widget ties
		private abstract class OptionControlTie
		{
			public Control control;
			public Option option;

			public abstract void SetControlFromOption();
			public abstract void SetOptionFromControl();

			protected OptionControlTie(Control widget, Option opt)
			{
				control = widget;
				option = opt;
			}

			public Form ParentForm {get {return (Form)control.TopLevelControl;}}
		}

		// widget tie classes for various options and widgets

		private class BooleanTie : OptionControlTie
		{
			public BooleanTie(Control widget, Option opt) : base(widget, opt) {}
			/// <summary>
			/// Also sets the checkbox caption to the option's display name.
			/// </summary>
			public override void SetControlFromOption()
			{
				((CheckBox)control).Text = option.DisplayName;
				((CheckBox)control).Checked = option.ValueAsBoolean;
			}
			public override void SetOptionFromControl()
			{
				option.ValueAsBoolean = ((CheckBox)control).Checked;
			}
		}

		private abstract class AssociatedLabelTie : OptionControlTie
		{
			protected AssociatedLabelTie(Control label, Control widget, Option opt) : base(widget, opt)
			{
				// A null label is allowed; otherwise its text becomes, for example, "Width:".
				if (label != null)
					label.Text = opt.DisplayName + ":";
			}
		}

		private class UpDownIntegerTie : AssociatedLabelTie
		{
			public UpDownIntegerTie(Control label, Control widget, Option opt) : base(label, widget, opt) {}
			public override void SetControlFromOption()
			{
				((NumericUpDown)control).Value = option.ValueAsInteger;
			}
			public override void SetOptionFromControl()
			{
				// Casting the decimal to int truncates toward zero, so 2.7 becomes 2.
				option.ValueAsInteger = (int)((NumericUpDown)control).Value;
			}
		}

		private class StringTie : AssociatedLabelTie
		{
			public StringTie(Control label, Control widget, Option opt) : base(label, widget, opt) {}
			public override void SetControlFromOption()
			{
				((TextBox)control).Text = option.ValueAsString;
			}
			public override void SetOptionFromControl()
			{
				// Goes through the text form, so a non-string option parses the text, and bad text
				// throws from ApplyChanges.
				option.ValueAsString = ((TextBox)control).Text;
			}
		}

		private class ComboTie : AssociatedLabelTie
		{
			public ComboTie(Control label, Control widget, Option opt) : base(label, widget, opt) {}
			/// <summary>
			/// Uses the combo's Text, so the value need not match a list item.
			/// </summary>
			public override void SetControlFromOption()
			{
				((ComboBox)control).Text = option.ValueAsString;
			}
			public override void SetOptionFromControl()
			{
				option.ValueAsString = ((ComboBox)control).Text;
			}
		}
	}
}
}
