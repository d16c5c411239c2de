using System;
using System.Globalization;
using System.IO;
using System.Resources;
using ZenroNex.JSON;

namespace ZenroNex.Core {
	public static class ResourceUtilJSON {
		/// <summary>
		/// Builds T from the JSON resource of type for culture: the embedded
		/// "&lt;Namespace&gt;.&lt;Name&gt;.&lt;culture&gt;.json", else that of the culture's parents,
		/// down to the neutral "&lt;Namespace&gt;.&lt;Name&gt;.json". Null when there is none.
		/// </summary>
		public static T load_resource_set<T>(Type type, CultureInfo culture) where T : ResourceSet {
			for (CultureInfo c = culture; ; c = c.Parent) {
				string name = type.Namespace + "." + type.Name + (c.Name.Length == 0 ? "" : "." + c.Name) + ".json";
				Stream s = type.Assembly.GetManifestResourceStream(name);
				if (s != null) {
					using (StreamReader r = new StreamReader(s)) {
						JSON_Object o = Product.parse(r.ReadToEnd(), name);
						return (T) Activator.CreateInstance(typeof(T), o, name);
					}
				}
				if (c.Name.Length == 0) return null;
			}
		}
	}
}
