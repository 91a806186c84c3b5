using System;
using DalteNex.Util;

namespace DalteNex.Reports {
	/// <summary>
	/// The licence a configuration runs under. This build has no way to install a licence, so
	/// every configuration is a trial and the update stops after 100 files.
	/// </summary>
	public class License {
		public bool IsTrial {
			get { return true; }
		}
	}

	/// <summary>
	/// Machine identity for the report database (SERVERS.server_id, CONFIGURATIONS.server_id).
	/// </summary>
	public sealed class LicenseCode {
		private LicenseCode() {}

		/// <summary>
		/// A number that stays the same for this machine: the first four bytes of the MD5 of
		/// Product.UniqueMachineString.
		/// </summary>
		public static uint CurrentMachineCode {
			get { return BitConverter.ToUInt32(Hashing.MD5(Product.UniqueMachineString), 0); }
		}
	}
}
