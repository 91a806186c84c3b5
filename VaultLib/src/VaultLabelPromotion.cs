using System;
using System.IO;

namespace VaultLib
{
    /// <summary>
    /// When a label is promoted, the DBMS moves the label state out
    /// of the system into a space where a) It never changes again and
    /// b) It's never split over multiple rows.
    /// 
    /// This class carries what is essentially a serialized form of these
    /// promotion records out of the DB and back on reversion.
    /// </summary>
	[Serializable()]
	public class VaultLabelPromotion
	{
		protected Int64 _nLabelID = 0;
		protected Int32 _nUserID = 0;
		protected String _strUserLogin = String.Empty;
		/// <summary>
		/// Starts as the empty date, but Write reads Ticks from it, so setting it to null makes
		/// Write throw.
		/// </summary>
		protected VaultDateTime _dtModDate = VaultDate.EmptyDate();
		protected String _strLabel = String.Empty;
		protected String _strOldLabel = String.Empty;
		protected VaultLabelPromotionItem[] _vlpiItems = null;

		public VaultLabelPromotion(){}

		public VaultLabelPromotion(Int64 labelid, Int32 userid, String userlogin, VaultDateTime moddate, 
			String label, String oldlabel)
		{
			_nLabelID = labelid;
			_nUserID = userid;
			_strUserLogin = userlogin;
			_dtModDate = moddate;
			_strLabel = label;
			_strOldLabel = oldlabel;
		}

		/// <summary>
		/// LabelID
		/// </summary>
		public Int64 LabelID
		{
			get
			{
				return _nLabelID;
			}
			set
			{
				_nLabelID = value;
			}
		}

		/// <summary>
		/// UserID
		/// </summary>
		public Int32 UserID
		{
			get
			{
				return _nUserID;
			}
			set
			{
				_nUserID = value;
			}
		}

		/// <summary>
		/// At the time of the promotion, who promtoed the label
		/// </summary>
		public String UserLogin
		{
			get
			{
				return _strUserLogin;
			}
			set
			{
				_strUserLogin = value;
			}
		}

		/// <summary>
		/// When the label was promoted
		/// </summary>
		public VaultDateTime ModDate
		{
			get
			{
				return _dtModDate;
			}
			set
			{
				_dtModDate = value;
			}
		}

		/// <summary>
		/// Name of the label
		/// </summary>
		public String Label
		{
			get
			{
				return _strLabel;
			}
			set
			{
				_strLabel = value;
			}
		}

		/// <summary>
		/// For renames, the old label name
		/// </summary>
		public String OldLabel
		{
			get
			{
				return _strOldLabel;
			}
			set
			{
				_strOldLabel = value;
			}
		}

		/// <summary>
		/// The actual label information. What was grafted and pruned.
		/// </summary>
		public VaultLabelPromotionItem[] PromotionItems
		{
			get
			{
				return _vlpiItems;
			}
			set
			{
				_vlpiItems = value;
			}
		}

		/// <summary>
		/// Serialize this object to a stream
		/// </summary>
		/// <param name="bw"></param>
		public void Write( BinaryWriter bw )
		{
			// Writes format version 1 as an Int32; Read consumes this value but does not check it.
			bw.Write( 1 );

			bw.Write( _nLabelID );
			bw.Write( _nUserID );

			Boolean bIsNotNull = (_strUserLogin != null);
			bw.Write( bIsNotNull );
			if( bIsNotNull )
			{
				bw.Write( _strUserLogin );
			}

			bw.Write( _dtModDate.Ticks );
			
			bIsNotNull = (_strLabel != null);
			bw.Write( bIsNotNull );
			if( bIsNotNull )
			{
				bw.Write( _strLabel );
			}

			bIsNotNull = (_strOldLabel != null);
			bw.Write( bIsNotNull );
			if( bIsNotNull )
			{
				bw.Write( _strOldLabel );
			}

			// A null item array writes only a false flag, while an empty array writes true
			// followed by a count of 0, so the two stay distinct after a round trip.
			bIsNotNull = (_vlpiItems != null);
			bw.Write( bIsNotNull );
			if( bIsNotNull )
			{
				bw.Write( _vlpiItems.Length );
				foreach( VaultLabelPromotionItem lpi in _vlpiItems )
				{
					lpi.Write( bw );
				}
			}

		}

		/// <summary>
		/// Deserialize from a stream
		/// </summary>
		/// <param name="br"></param>
		public void Read( BinaryReader br )
		{
			br.ReadInt32();	// version

			_nLabelID = br.ReadInt64();

			_nUserID = br.ReadInt32();

			Boolean bIsNotNull = br.ReadBoolean();
			if( bIsNotNull )
			{
				_strUserLogin = br.ReadString();
			}

			// Stored ticks are converted with ToLocalTime, so the value read back may differ from
			// the value written if the writer's date was not in the form this conversion expects.
			_dtModDate = new VaultDateTime( br.ReadInt64() ).ToLocalTime();

			bIsNotNull = br.ReadBoolean();
			if( bIsNotNull )
			{
				_strLabel = br.ReadString();
			}

			bIsNotNull = br.ReadBoolean();
			if( bIsNotNull )
			{
				_strOldLabel = br.ReadString();
			}

			bIsNotNull = br.ReadBoolean();
			if( bIsNotNull )
			{
				VaultLabelPromotionItem lpi = null;
				// The array is sized from the count in the stream; every entry is built new and
				// reads itself in order.
				_vlpiItems = new VaultLabelPromotionItem[br.ReadInt32()];
				for( int i = 0; i < _vlpiItems.Length; i++ )
				{
					_vlpiItems[i] = lpi = new VaultLabelPromotionItem();
					lpi.Read( br );
				}
			}
		}

		/// <summary>
		/// Convenience for reading out of a stream.
		/// </summary>
		/// <param name="br"></param>
		/// <returns>Fully constructed object.</returns>
		static public VaultLabelPromotion Deserialize( BinaryReader br )
		{
			VaultLabelPromotion ret = new VaultLabelPromotion();
			ret.Read( br );
			return ret;
		}
	}
}
