/*
 * Describes a plug-in connection by a single script path, which is normalized when passed to the
 * public constructor. The path is exposed as the Identity and as the one "scriptPath" entry of the
 * parameter hash. Serialization writes that hash and reads it back. The plug-in configuration is
 * built from the path on first access and reused afterwards.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalteNex.GuiUtil;
using DalteNex.Util;

namespace DalteNex.VersionControl.PlugIn {
	[Serializable]
	public class PlugInConnection : IProviderConnectionParameters, IProviderConnectionIdentity, ISerializable { 
		private PlugInConfiguration _config;
		private string _scriptPath = String.Empty;
		
		public PlugInConnection(string scriptPath) {        
			_scriptPath = FileSystem.NormalizePath(scriptPath);
		}

		/// <summary>
		/// Restores the path through the Parameters setter, so the stored value is taken as
		/// written, without normalization.
		/// </summary>
		public PlugInConnection(SerializationInfo info, StreamingContext context) {
			Parameters = StringHash.FromSerializationInfo(info, "params");
		}
		
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("params", Parameters);
		}

		public override StringHash Parameters {
			get { 
				StringHash ret = new StringHash();
				ret["scriptPath"] = _scriptPath;
				return ret;
			}
			set {
				// Any keys other than "scriptPath" are ignored.
				_scriptPath = value["scriptPath"];
			}
		}

		public override StringHash SanitizedParameters {
			get { return Parameters; }
		}

		public string Identity {
			get { return _scriptPath; }
		}

		public override void ValidateConnection(IProgressProvider progress) {
			// Reading the title loads the configuration if it has not been loaded yet.
			if (Configuration.Title.Length == 0) {
				throw new ApplicationException("No plug-in title");
			}
		}

		public override string DisplayString {
			get { return "scripts in: " + FileSystem.GetParentPath(_scriptPath); } 
		}

		public PlugInConfiguration Configuration {
			get {
				if (_config == null) {
					_config = new PlugInConfiguration(_scriptPath);
				}
				return _config;
			}
		}
	}
}    
