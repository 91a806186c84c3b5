/*
 * Holds one blame region as a plain serializable record: the originating version, the first line
 * and line count for the left and right sides with their texts, and who made the change, when and
 * with what comment. Numeric fields start at -1 or 0; strings and arrays start empty rather than
 * null.
 */
using System;

namespace VaultLib
{
    [Serializable]
    public class VaultBlameRegionResponse 
    {
        public long OriginatingVersion = -1;

        public int LeftFirstLine = -1;
        public int LeftCountLines = -1;
        public int RightFirstLine = -1;
        public int RightCountLines = -1;

        public string UserName = "";
        public long ObjverID = 0;
        public string Comment = "";

        public string[] LeftLines = new string[0];
        public string[] RightLines = new string[0];

        public VaultDateTime TxDate = VaultDate.EmptyDate();
        public int Version = 0;
    }
}
