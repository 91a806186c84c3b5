/*
 * Classifies a network mapping as a dynamic-view resource when its provider name and remote-name
 * prefix match fixed values, and tells the MVFS root mapping apart from an individual view.
 */
using System;

using DalteNex.Util;

namespace DalteNex.VersionControl.ClearCase {
	public class DynamicMappedView {
		private NETRESOURCE		resource;
		private bool			isDynamic;
		private bool			isMVFS;
		private string			viewName = string.Empty;

		public static string MvfsProviderName {
			get { return "ClearCase Dynamic Views"; }
		}

		public static string MvfsViewName {
			get { return @"\\view"; }
		}

		/// <summary>
		/// A remote name equal to the prefix is the MVFS root only when it has a local drive. A
		/// longer one yields a view name, e.g. @"\\view\dev" gives "dev" once leading separators
		/// are trimmed. Resources that are not dynamic keep an empty view name.
		/// </summary>
		public DynamicMappedView(NETRESOURCE res) {
			resource = res;
			isDynamic = IsDynamicResource(res);
			if (isDynamic) {
				if (res.RemoteName == MvfsViewName) {
					if (Drive != null) {
						isMVFS = true;
						return;
					}
				} else {
					viewName = res.RemoteName.Substring(MvfsViewName.Length);
					viewName = viewName.TrimStart(ClearCaseAPI.PathSeparators);
				}
			}
		}

		public NETRESOURCE Resource {
			get { return resource; }
		}

		public string ViewName {
			get { return viewName; }
		}

		public bool IsMVFS {
			get { return isMVFS; }
		}

		public bool IsDynamic {
			get { return isDynamic; }
		}

		public static bool IsDynamicResource(NETRESOURCE res) {
			return res.Provider == MvfsProviderName && res.RemoteName.StartsWith(MvfsViewName);
		}

		/// <summary>
		/// Null when the local name is missing or empty.
		/// </summary>
		public string Drive {
			get {
				if (Resource.LocalName == null || Resource.LocalName.Length <= 0) {
					return null;
				}
				return Resource.LocalName;
			}
		}
	}
}
