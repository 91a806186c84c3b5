/*
 * Wraps a DateTime together with a flag that says whether the stored clock reading is local or
 * UTC, using the LocalKind and UtcKind codes rather than DateTime.Kind. Ticks links the two: its
 * getter always yields UTC ticks, converting local readings, and its setter takes UTC ticks and
 * stores a local reading. Binary serialization writes those UTC ticks and restores a local value.
 * XmlSerializer goes through Ticks, the only public read-write instance property. Arithmetic keeps
 * the source's flag, while comparisons and subtraction use the raw stored readings.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultDateTime : IComparable, System.Runtime.Serialization.ISerializable
	{
		private int _kind = LocalKind;
		
		private VaultDateTime(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext sc)
		{
			_kind = LocalKind;
			// The stream holds UTC ticks, and new DateTime(long) has Kind Unspecified, which
			// ToLocalTime treats as UTC, so the result is the same instant as a local reading.
			_dt = new DateTime(si.GetInt64("ticks")).ToLocalTime();
		}
					
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext sc)
		{
			// Writes Ticks, which is UTC ticks whatever the flag, so a UtcKind value comes back
			// from the stream as a LocalKind value for the same instant.
			si.AddValue("ticks", Ticks);
		}

		public static int LocalKind = 1;
		public static int UtcKind = 2;

		[System.Xml.Serialization.XmlIgnore]
		protected DateTime _dt = VaultDate.EmptyDateTime();

		[System.Xml.Serialization.XmlIgnore]
		public static VaultDateTime MaxValue { get { return new VaultDateTime(DateTime.MaxValue, LocalKind); } }

		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultDateTime() { }

		/// <summary>
		/// Stores dt and kind as given with no conversion, so the caller must pass a kind that
		/// matches the reading in dt.
		/// </summary>
		public VaultDateTime(DateTime dt, int kind)
		{
			_kind = kind;
			_dt = dt;
		}

		/// <summary>
		/// A local date at midnight.
		/// </summary>
		public VaultDateTime(int year, int month, int day)
		{
			_kind = LocalKind;
			_dt = new DateTime(year, month, day);
		}

		/// <summary>
		/// Takes UTC ticks, as the binary Write methods store them (Ticks, ToUniversalDateTime).
		/// </summary>
		public VaultDateTime(long utcTicks)
		{
			// The DateTime built here has Kind Unspecified. Ticks returns it unchanged, and
			// ToLocalTime converts it as if from UTC.
			_kind = UtcKind;
			_dt = new DateTime(utcTicks);
		}

		public static implicit operator DateTime(VaultDateTime vdt)
		{
			return vdt._dt;
		}

		public static implicit operator VaultDateTime(DateTime dt)
		{
			// DateTimeKind.Utc maps to UtcKind, while Local and Unspecified both map to LocalKind.
			return new VaultDateTime(dt, (dt.Kind == DateTimeKind.Utc) ? UtcKind : LocalKind);
		}

		//---METHODS---------------------------------------------------------------------------------------------------//
		public DateTime GetDateTime() { return _dt; }

		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public long Ticks
		{
			get
			{
				if (_kind == UtcKind)
					return _dt.Ticks;

				// For a LocalKind reading of 12:00 in a zone at UTC+2, ToUniversalTime gives 10:00
				// and those ticks are returned. Unspecified readings, such as those from the
				// year/month/day constructor, are treated as local here.
				return _dt.ToUniversalTime().Ticks;
			}
			set
			{
				// The value is taken as UTC ticks. Setting the ticks of 10:00 UTC in a UTC+2 zone
				// stores 12:00 local, and reading Ticks afterwards converts back and returns the
				// same number.
				_kind = LocalKind;
				_dt = new DateTime(value).ToLocalTime();
			}
		}

		//---METHODS---------------------------------------------------------------------------------------------------//
		public VaultDateTime ToLocalTime()
		{
			// Returns this same instance when it is already local, so the caller shares it rather
			// than getting a copy.
			if (_kind == LocalKind)
				return this;

			return new VaultDateTime(_dt.ToLocalTime(), LocalKind);
		}

		public VaultDateTime ToUniversalTime()
		{
			if (_kind == UtcKind)
				return this;

			return new VaultDateTime(_dt.ToUniversalTime(), UtcKind);
		}

		public DateTime ToUniversalDateTime()
		{
			if (_kind == UtcKind)
				return _dt;

			return _dt.ToUniversalTime();
		}

		[System.Xml.Serialization.XmlIgnore]
		public int Year { get { return _dt.Year; } }

		[System.Xml.Serialization.XmlIgnore]
		public int Month { get { return _dt.Month; } }

		[System.Xml.Serialization.XmlIgnore]
		public int Day { get { return _dt.Day; } }

		public DayOfWeek DayOfWeek { get { return _dt.DayOfWeek; } }

		[System.Xml.Serialization.XmlIgnore]
		public int DayOfYear { get { return _dt.DayOfYear; } }

		[System.Xml.Serialization.XmlIgnore]
		public int Hour { get { return _dt.Hour; } }

		[System.Xml.Serialization.XmlIgnore]
		public int Minute { get { return _dt.Minute; } }

		[System.Xml.Serialization.XmlIgnore]
		public int Second { get { return _dt.Second; } }

		//---IComparable Members---------------------------------------------------------------------------------------//
		public int CompareTo(object obj)
		{
			// The cast is unchecked: a non-VaultDateTime argument throws InvalidCastException, and
			// null throws when its field is read. DateTime comparison ignores Kind, so a UtcKind
			// and a LocalKind value are ordered by their raw readings, not by instant.
			VaultDateTime vdt = (VaultDateTime)obj;
			return _dt.CompareTo(vdt._dt);
		}

		public static int Compare(VaultDateTime dt1, VaultDateTime dt2)
		{
			return DateTime.Compare(dt1._dt, dt2._dt);
		}

		public VaultDateTime AddDays(double days)
		{
			return new VaultDateTime(_dt.AddDays(days), _kind);
		}

		public VaultDateTime Subtract(TimeSpan ts)
		{
			return new VaultDateTime(_dt.Subtract(ts), _kind);
		}

		public TimeSpan Subtract(VaultDateTime other)
		{
			return _dt.Subtract(other._dt);
		}

		public static VaultDateTime Today { get { return new VaultDateTime(DateTime.Today, LocalKind); } }

		public static VaultDateTime MinValue { get { return new VaultDateTime(DateTime.MinValue, LocalKind); } }

		public static VaultDateTime Now { get { return new VaultDateTime(DateTime.Now, LocalKind); } }

		/// <summary>
		/// UtcNow is the only static factory that flags its value UtcKind.
		/// </summary>
		public static VaultDateTime UtcNow { get { return new VaultDateTime(DateTime.UtcNow, UtcKind); } }

		public static VaultDateTime Parse(string s)
		{
			// DateTime.Parse yields a Local or Unspecified reading unless special styles are
			// given, and either one is flagged LocalKind here.
			return new VaultDateTime(DateTime.Parse(s), LocalKind);
		}

		public override string ToString()
		{
			return _dt.ToString();
		}

		public string ToString(string s)
		{
			return _dt.ToString(s);
		}

		public static bool operator<(VaultDateTime v1, VaultDateTime v2)
		{
			return v1.CompareTo(v2) < 0;
		}

		public static bool operator>(VaultDateTime v1, VaultDateTime v2)
		{
			return v1.CompareTo(v2) > 0;
		}

		public static bool operator<=(VaultDateTime v1, VaultDateTime v2)
		{
			return v1.CompareTo(v2) <= 0;
		}

		public static bool operator>=(VaultDateTime v1, VaultDateTime v2)
		{
			return v1.CompareTo(v2) >= 0;
		}

		public static bool operator==(VaultDateTime v1, VaultDateTime v2)
		{
			// Two nulls are equal and a single null is unequal; the readings are compared only
			// when both are present. The relational operators above call CompareTo directly and
			// need non-null operands.
			if (object.ReferenceEquals(v1, null) || object.ReferenceEquals(v2, null))
				return object.ReferenceEquals(v1, v2);
			return v1.CompareTo(v2) == 0;
		}

		public static bool operator!=(VaultDateTime v1, VaultDateTime v2)
		{
			if (object.ReferenceEquals(v1, null) || object.ReferenceEquals(v2, null))
				return !object.ReferenceEquals(v1, v2);
			return v1.CompareTo(v2) != 0;
		}

		/// <summary>
		/// Subtracts the raw readings, as Subtract(VaultDateTime) does, without aligning the two
		/// kinds first.
		/// </summary>
		public static TimeSpan operator-(VaultDateTime v1, VaultDateTime v2)
		{
			return v1.Subtract(v2);
		}

		public string ToShortDateString()
		{
			return _dt.ToShortDateString();
		}

		public string ToLongDateString()
		{
			return _dt.ToLongDateString();
		}

		public string ToShortTimeString()
		{
			return _dt.ToShortTimeString();
		}

		public DateTime Date { get { return _dt.Date; } }

		public VaultDateTime AddSeconds(double seconds)
		{
			return new VaultDateTime(_dt.AddSeconds(seconds), _kind);
		}

		public VaultDateTime AddMilliseconds(double milliseconds)
		{
			return new VaultDateTime(_dt.AddMilliseconds(milliseconds), _kind);
		}
	}
}
