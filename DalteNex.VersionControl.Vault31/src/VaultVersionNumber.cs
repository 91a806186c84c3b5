/*
 * Identifies a Vault file version by pairing the object version id with the display version
 * number. Serialization writes and reads both values under fixed key names. Equality first
 * requires matching ObjVerID values, then defers to VersionNumber.Equals, and hashing also goes
 * through VersionNumber. The shared Local instance marks the working copy.
 */
using System;
using System.Runtime.Serialization;
using VaultClientOperationsLib;

namespace DalteNex.VersionControl.Vault31 {
	[Serializable]
	public class VaultVersionNumber : IProviderFileVersionNumberOrderable, IProviderFileVersionNumber, ISerializable {
		#region IProviderFileVersionNumberOrderable

		public override bool Equals(object v) {
			// Returns false when v is null or not a VaultVersionNumber.
			VaultVersionNumber vn = v as VaultVersionNumber;
			if (vn == null) return false;
			// Mismatched ObjVerID values are rejected before the general comparison is made.
			if (vn.ObjVerID != ObjVerID) return false;
			return VersionNumber.Equals(this, (IProviderFileVersionNumber)v);
		}

		/// <summary>
		/// Interning makes every call return the same string instance.
		/// </summary>
		public string VCName => string.Intern("Vault31");

		public override int GetHashCode() {
			return VersionNumber.GetHashCode(this);
		}
		#endregion // IProviderFileVersionNumberOrderable

		public VaultVersionNumber(long objVerId, long displayVersion) {
			this._objVerId = objVerId;
			this._displayVersion = displayVersion;
		}

		public VaultVersionNumber(VaultClientFile vaultClientFile) : this(vaultClientFile.ObjVerID, vaultClientFile.Version) {}

		/// <summary>
		/// Deserialization constructor; the key names must match those written by GetObjectData, or
		/// GetInt64 fails.
		/// </summary>
		private VaultVersionNumber(SerializationInfo s, StreamingContext context) {
			_objVerId = s.GetInt64("_objVerId");
			_displayVersion = s.GetInt64("_displayVersion");
		}

		public void GetObjectData(SerializationInfo s, StreamingContext context) {
			s.AddValue("_objVerId", _objVerId);
			s.AddValue("_displayVersion", _displayVersion);
		}

		/// <summary>
		/// Sentinel for the working copy; IsLocal matches its numbers, so a deserialized copy of
		/// it is recognised too.
		/// </summary>
		public static VaultVersionNumber Local => _local;

		public long DisplayVersion => this._displayVersion;

		public long ObjVerID => this._objVerId;

		/// <summary>
		/// Only the display version is shown, so two numbers with different ObjVerIDs but display
		/// version 7 both read "7" in Name and FullName.
		/// </summary>
		public override string ToString() {
			return _displayVersion.ToString();
		}

		public string Name => ToString();

		public string FullName => ToString();

		/// <summary>
		/// A deserialized copy carrying 999999999 also counts as local.
		/// </summary>
		public bool IsLocal => (object)this == (object)_local || (_objVerId == _local._objVerId && _displayVersion == _local._displayVersion);

		public ProviderFileVersionType VersionType => ProviderFileVersionType.Edit;

		#region Data

		private long _objVerId;
		private long _displayVersion;
		/// <summary>
		/// IsLocal compares both fields against these values, so the check holds for any instance
		/// that carries them.
		/// </summary>
		static VaultVersionNumber _local = new VaultVersionNumber(999999999, 999999999);

		#endregion // Data
	}
}
