/*
 * Identifies a repository page by name and content id. Equality, hashing and ordering all use
 * ContentId alone, so two entries with the same id but different names count as the same page.
 */
namespace DalteNex.Util.DataStore {
    using System;

    public class PageInfo : IComparable {
    	public string Name;
    	public IComparable ContentId;

        public PageInfo(string name, IComparable contentId) {
            Name = name;
            ContentId = contentId;
        }

        public override int GetHashCode() {
            return ContentId.GetHashCode();
        }

        public override bool Equals(object x) {
            return ContentId.CompareTo(((PageInfo) x).ContentId) == 0;
        }

        public override string ToString() {
            return string.Format("{0}: {1}", Name, ContentId);
        }

        public int CompareTo(object x) {
            return ContentId.CompareTo(((PageInfo) x).ContentId);
        }
    }
}
