/*
 * Describes one file in a delta: the shared base fields plus merge mode, line-ending setting,
 * length and CRC, all of which Write emits to a binary stream.
 */
using System;
using System.IO;

namespace VaultLib
{
	/// <summary>
	/// Summary description for VaultFileDelta.
	/// </summary>
    [Serializable]
    public class VaultFileDelta : VaultFSObjectDelta
	{
		public VaultFileDelta()
            : base()
		{
		}

		public int Mergeable
		{
			set	{ _nMergeable	= value;	}
			get	{ return _nMergeable;		}
		}

		public int EOL
		{
			set {_nEOL = value;					}
			get {return _nEOL;					}
		}

		public long FileLength
		{
			set {_nFileLength = value;			}
			get	{return _nFileLength;			}
		}

		public uint FileCRC
		{
			set	{_nFileCRC = value;				}
			get {return _nFileCRC;				}
        }

        /// <summary>
        /// Writes a fixed-order record with the base fields first, then Mergeable, EOL, length and
        /// CRC, so a reader must consume them in the same order and widths. A null name goes out as
        /// an empty string, since BinaryWriter rejects a null string.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(_nID);
            bw.Write(_nObjVersion);
            bw.Write(_nObjVerID);
            bw.Write(_strName == null ? "" : _strName);
            bw.Write(_strName2 == null ? "" : _strName2);
            bw.Write(_dctChange);
            bw.Write(_dtModifiedDate.Ticks);
            bw.Write(_dtTxDate.Ticks);
            bw.Write(_nRefCount);
            bw.Write(_nPinFromObjVerID);
            bw.Write(_bSnapshot);
            bw.Write(_bBranched);
            bw.Write(_bVirtual);
            bw.Write(_nMergeable);
            bw.Write(_nEOL);
            bw.Write(_nFileLength);
            bw.Write(_nFileCRC);
        }

        protected int _nMergeable   = 1;
        protected int _nEOL         = 2;
        protected long _nFileLength = 0;
        protected uint _nFileCRC    = 0xFFFFFFFF;
	}
}
