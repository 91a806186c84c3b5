using System;

using DalteNex.Util;
using SourceSafeTypeLib;

namespace DalteNex.VersionControl.SourceSafe
    {
    /// <summary>
    /// A single version entry of a SourceSafe item.
    /// </summary>
    class VssVersion
        {
        public string Comment;
        public DateTime Date;
        public string Label;
        public string Type; // for SourceSafe: the first words of the action
        public string Author;
        public int VersionNumber; // -1 for labels
        public string VersionString;
        public bool IsLabel;
        void LogIVSSVersion(IVSSVersion version)
            {
            Log.Trace("using IVSSVersion: Action -- {0}; Comment -- {1}; Date -- {2}; Label -- {3}; LabelComment -- {4}; Username -- {5}; VersionNumber -- {6}; VSSItem.Name -- {7}",
                version.Action, version.Comment, version.Date.ToString(), version.Label, version.LabelComment, version.Username,
                version.VersionNumber.ToString(), version.VSSItem.Name);
            }
        public VssVersion(IVSSVersion version)
            {
            // Action text is lowercased and reduced below to at most its first two words, cut
            // earlier at any '$' or quote.
            Type = version.Action.Trim().ToLower();
            IsLabel = Type.StartsWith("labeled");
            Date = version.Date.ToUniversalTime();
            Label = string.Intern(version.Label);
            Author = string.Intern(version.Username);
            // Labels carry no version of their own and use -1.
            VersionNumber = IsLabel ? -1 : version.VersionNumber;
            // Interned because the same strings repeat across many versions.
            VersionString = string.Intern(VersionNumber.ToString());
            if (Type.IndexOf("$") > 0)
                Type = Type.Substring(0, Type.IndexOf("$")).Trim();
            if (Type.IndexOf("'") > 0)
                Type = Type.Substring(0, Type.IndexOf("'")).Trim();
            int firstSpace = Type.IndexOf(' ');
            int secondSpace = (firstSpace > 0 ? Type.IndexOf(' ', firstSpace + 1) : -1);
            if (secondSpace > 0)
                Type = Type.Substring(0, secondSpace);
            Type = string.Intern(Type);
            string c = version.Comment;
            if (c != null && c.Length == 0)
                c = null;
            string lc = version.LabelComment;
            if (lc != null && lc.Length == 0)
                lc = null;

            // The comment always begins with the full action text; the user comment, or failing
            // that the label comment, follows on a new line.
            if (c == null)
                {
                if (lc == null)
                    Comment = version.Action;
                else
                    Comment = version.Action + "\n" + lc;
                }
            else
                Comment = version.Action + "\n" + c;
            }
        }

    /// <summary>
    /// Exception thrown when the SourceSafe database can't be found
    /// </summary>
    public class VssDatabaseNotFoundException : VssException
        {
        /// <summary>
        /// Factory method with generic inner exception
        /// </summary>
        /// <param name="inner">generic inner exception</param>
        public VssDatabaseNotFoundException(Exception inner)
            : base("Can't open the SourceSafe database: " + inner.Message, inner) { }
        }
    /// <summary>
    /// Exception thrown when the SourceSafe database can't be found for a specific user
    /// </summary>
    public class VssDatabaseUserNotFoundException : VssException
        {
        /// <summary>
        /// Factory method with generic inner exception
        /// </summary>
        /// <param name="inner">generic inner exception</param>
        public VssDatabaseUserNotFoundException(Exception inner)
            : base("Can't open the SourceSafe database: " + inner.Message, inner) { }
        }
    /// <summary>
    /// Exception thrown when the SourceSafe database needs a password and recieves a bad one
    /// </summary>
    public class VssDatabaseBadPasswordException : VssException
        {
        /// <summary>
        /// Factory method with generic inner exception
        /// </summary>
        /// <param name="inner">generic inner exception</param>
        public VssDatabaseBadPasswordException(Exception inner)
            : base("Can't open the SourceSafe database: " + inner.Message, inner) { }
        }
    /// <summary>
    /// Exception thrown when the SourceSafe database does not contain a specified file
    /// </summary>
    public class VssItemNotFoundException : VssException
        {
        /// <summary>
        /// Factory method with generic inner exception
        /// </summary>
        /// <param name="inner">generic inner exception</param>
        public VssItemNotFoundException(Exception inner)
            : base("SourceSafe file not found: " + inner.Message, inner) { }
        }
    }
