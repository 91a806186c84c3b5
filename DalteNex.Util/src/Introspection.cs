using System;
using System.Collections;
using System.Reflection;

namespace DalteNex.Util
{
	/// <summary>
	/// Finds classes in the registered assemblies (and in the searched interface's own assembly).
	/// </summary>
	public static class Introspection
	{
		static ArrayList _assemblies = new ArrayList();

		public static void AddAssembly(Assembly assembly)
		{
			lock (_assemblies)
				if (!_assemblies.Contains(assembly))
					_assemblies.Add(assembly);
		}

		/// <summary>
		/// Concrete classes that implement interfaceType.
		/// </summary>
		public static Type[] GetClassesByInterface(Type interfaceType)
		{
			ArrayList assemblies;
			lock (_assemblies)
				assemblies = new ArrayList(_assemblies);
			if (!assemblies.Contains(interfaceType.Assembly))
				assemblies.Insert(0, interfaceType.Assembly);

			ArrayList result = new ArrayList();
			foreach (Assembly assembly in assemblies)
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					types = ex.Types;
				}
				foreach (Type type in types)
					if (type != null && type.IsClass && !type.IsAbstract && interfaceType.IsAssignableFrom(type))
						result.Add(type);
			}
			return (Type[])result.ToArray(typeof(Type));
		}

		/// <summary>
		/// One new instance of each class GetClassesByInterface finds.
		/// </summary>
		public static ICollection GetConstructedClassesByInterface(Type interfaceType)
		{
			ArrayList result = new ArrayList();
			foreach (Type type in GetClassesByInterface(interfaceType))
				result.Add(ConstructClass(type));
			return result;
		}

		/// <summary>
		/// A new instance made with the parameterless constructor.
		/// </summary>
		public static object ConstructClass(Type type)
		{
			return Activator.CreateInstance(type, true);
		}
	}
}
