using System;
using System.Reflection;
using DalteNex.Util;

namespace DalteNex.Tests
{
	// Under the test host the running program is the SDK's testhost, so the products would look for
	// their installed files (FileTypes.xml) there; this points them at the test output folder, where
	// the build copies those files, as an installation's registry entry would.
	static class TestInstall
	{
		public static void SetCurrent(ProductId id)
		{
			Product.SetCurrent(id);
			FieldInfo dir = typeof(Product).GetField("_installationDirectory", BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (Product p in Product.ProductList)
				dir.SetValue(p, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
		}
	}
}
