//csharp
using System;
using System.Runtime.Serialization;
using System.Xml;

using DalteNex.Util;

namespace DalteNex.VersionControl
{
	///<summary>
	/// A change, or a Versioned instance of the current local file.
	/// Provider Changes are designed to be unambiguous - i.e., they should
	/// always refer to exactly the same version of the file.  A non-source file
	/// that needs to be updated with every local change would carry some kind
	/// of notion of "update to latest local" or "install client file" that would
	/// make every one of this type of change different whenever the file is
	/// changed. In other words, the same change should not yield the same hash.
	///</summary>
	///<remarks>
	///<para>
	/// Must be unique within configuration, and
	/// stable across sessions.  Two changes in the same configuration
	/// are the same if they have the same change number.  Equals() takes
	/// advantage of this for consistency in comparing changes.
	///</para>
	///<para>
	/// To keep a list of the changes in a class, I recommend that you store the change
	/// numbers and use Change.Find to retrieve them (or use a static dictionary to store
	/// the actual changes).  That way you don't end up accidentally re-creating
	/// discarded changes - which IIRC is how I ended up with 40k+ extraneous
	/// changes.
	///</para>
	///</remarks>
	[Serializable]
	public sealed class Change : IComparable, ISerializable, IXmlExportable
	{
		private string _message = "";
		private DateTime _timestamp = DateTime.MinValue;
		private string _author = "";
		private int _id = -1;

		public Change()
		{
		}

		///<summary>Timestamp in UTC if localTime is set to false.</summary>
		public Change(string author, DateTime timestamp, bool localTime, string text, int id)
		{
			this.Author = author;
			if (localTime) this.TimeStampLocal = timestamp; else this.TimeStampGmt = timestamp;
			this.Message = Parse.TrimLines(text).Trim();
			this.Id = id;
		}

		private Change(SerializationInfo s, StreamingContext context) :
			this()
		{
			_message = s.GetString("message");
			_timestamp = s.GetDateTime("timestamp");
			_author = String.Intern(s.GetString("author"));
			_id = s.GetInt32("id");
		}

		public void GetObjectData(SerializationInfo s, StreamingContext context)
		{
			s.AddValue("message", _message);
			s.AddValue("timestamp", _timestamp);
			s.AddValue("author", _author);
			s.AddValue("id", _id);
		}

		public void ExportXml(XmlWriter writer)
		{
			writer.WriteStartElement("change");
			writer.WriteAttributeString("id", XmlConvert.ToString(Id));
			writer.WriteAttributeString("timestamp", Transform.ConvertToXml(TimeStampGmt));
			writer.WriteAttributeString("author", Author);
			writer.WriteString(Message);
			writer.WriteEndElement();
		}

		public object[] GetReportData(int config_id)
		{
			object[] data = new object[6];
			// The row key is the configuration id XORed with the change id. For example, 5 ^ 3
			// gives 6.
			data[0] = config_id ^ GetHashCode();
			data[1] = config_id;
			data[2] = GetHashCode();
			data[3] = Parse.FormatUTCDateTimeForDatabase(TimeStampGmt);
			data[4] = Author;
			data[5] = Message;
			return data;
		}

		public static int MaxMessageLength = int.MaxValue;

		///<summary>Gets the change description in multiple lines</summary>
		public string Message
		{
			get { return _message; }
			set
			{
				if (value == null)
				{
					_message = "";
				}
				else
				{
					// The message is cut to MaxMessageLength characters before trimming, so the
					// result can be shorter than the limit.
					_message = value.Substring(0,
						MaxMessageLength < value.Length ? MaxMessageLength : value.Length
						).Trim();

					if (MaxMessageLength < value.Length)
						Log.Trace("Change description truncated from {0} to {1}",
							value.Length.ToString(), MaxMessageLength.ToString());
				}
			}
		}

		///<summary>Gets a change description in a single line</summary>
		public string MessageInOneLine
		{
			get
			{
				// Tabs and line breaks become spaces. A single pass collapses only pairs of
				// spaces, so for example four spaces become two.
				return Message.Replace('\n', ' ').Replace('\t', ' ').Replace('\r', ' ')
					.Replace("  ", " ");
			}
		}

		///<summary>Timestamp of change</summary>
		public DateTime TimeStampGmt
		{
			get { return _timestamp; }
			set { _timestamp = value; }
		}

		///<summary>Timestamp of change, in local time</summary>
		public DateTime TimeStampLocal
		{
			get { return TimeStampGmt.ToLocalTime(); }
			set { TimeStampGmt = value.ToUniversalTime(); }
		}

		///<summary>Author of change</summary>
		public string Author
		{
			get { return _author; }
			set { _author = String.Intern(value); }
		}

		///<summary>Unique, persistent change number (must not change after changeset is created)</summary>
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		// ----------------------------------------------------------------------
		// Public functions
		// ----------------------------------------------------------------------

		///<summary>
		/// Updates this object by copying attributes from source.
		/// Equality must be preserved, as it is in other "Changes".
		///</summary>
		internal void UpdateFrom(Change source)
		{
			_message = source._message;
			_timestamp = source._timestamp;
			_author = source._author;
			_id = source._id;
		}

		public override string ToString()
		{
			return String.Format("{0}: {1} {2}: {3}", _id,
				TimeStampGmt, Author, Message);
		}

		/// <summary>
		/// Hash and equality use only Id, so changes with identical text but different ids stay
		/// distinct. Equals throws if the argument is not a Change.
		/// </summary>
		public override int GetHashCode()
		{
			return _id;
		}

		public override bool Equals(object x)
		{
			return _id == ((Change)x)._id;
		}

		// Negative: this object is earlier in time than the argument
		public int CompareTo(object x)
		{
			// In case timestamps are equal to the second, fall back
			// on change numbers.
			int diff = _timestamp.CompareTo(((Change)x)._timestamp);
			if (diff == 0) diff = _id.CompareTo(((Change)x)._id);
			return diff;
		}
		
	} // class Change



	///<summary>Used for generating difference reports.  Represents the attribution
	/// of one text line.</summary>
	public class Annotation
	{
		public string text;		//<<The line's text.
		public int current_line;	//<<current line number of text.
		private int previous_line;	//<<previous line number of text.
		public ProviderFileVersionCollection changes;	//<<List of previous versions of this line.

		//Text property (string text)
		public string Text {get{return text;}}

		//LineNumber property (int current_line)
		public int LineNumber {get{return current_line;}}

		//Versions property (ProviderFileVersionCollection changes)
		public ProviderFileVersionCollectionReadOnly Versions
			{ get { return changes; } }
		
		/// <summary>
		/// Versions run newest first. Every line of versions[0] is credited to each version whose
		/// diff touches it, with the line number mapped back through each diff in turn. Lines that
		/// no diff touches fall back to the oldest version.
		/// </summary>
		public static Annotation[] FromVersions(ProviderFileVersionCollectionReadOnly versions)
		{
			if (versions == null || versions.Count == 0)
				return new Annotation[0];

			LinkedLineCollectionReadOnly content = versions[0].LoadContentAsLinkedLine();
			Annotation[] annotations = new Annotation[content.Count];

			for (int i = 0; i < annotations.Length; i++)
			{
				annotations[i] = new Annotation();
				annotations[i].text = content[i].Text;
				annotations[i].current_line = i + 1;
				annotations[i].previous_line = i + 1;
				annotations[i].changes = new ProviderFileVersionCollection();
			}

			if (versions.Count == 1)
			{
				foreach (Annotation note in annotations)
					note.changes.Add(versions[0]);
			}
			else
			{
				foreach (ProviderFileVersion version in versions)
				{
					if (version.Diffs != null && version.Diffs.Count > 0)
					{
						int lineOffset = 0, diffOffset = 0, diffCount = version.Diffs.Count;

						foreach (Annotation note in annotations)
						{
							// Diffs are assumed to be sorted by newLineStart. Annotations are
							// visited in line order, so each diff is consumed once.
							if (diffOffset < diffCount &&
								note.previous_line >= version.Diffs[diffOffset].newLineStart)
							{
								LineDiff diff = version.Diffs[diffOffset];
								
								if (note.previous_line <= diff.newLineEnd)
								{
									note.changes.Add(version);
									// Don't increment the line offset
								}
								else
								{
									// Lines after a passed diff shift by removed minus added. For
									// example, 5 removed and 2 added moves later lines down by 3
									// in the older version.
									lineOffset += diff.NumRemoved - diff.NumAdded;
									++diffOffset;
								}
							}

							// The offset is applied to every line, including lines inside the
							// diff, so their position in the older version is also tracked.
							note.previous_line += lineOffset;
						}
					}
				}

				ProviderFileVersion older = versions[versions.Count - 1];

				foreach (Annotation note in annotations)
				{
					if (note.changes.Count == 0)
						note.changes.Add(older);
				}
			}
			return annotations;
		}
	}


} // namespace
