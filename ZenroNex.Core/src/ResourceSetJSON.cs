using System;
using System.Resources;
using ZenroNex.JSON;

namespace ZenroNex.Core {
	/// <summary>
	/// ResourceSet for retrieving the strings in a ResourceReaderJSON.
	/// </summary>
	public class ResourceSetJSON : ResourceSet {
		public ResourceSetJSON(JSON_Object o, string source) : base(new ResourceReaderJSON(o, source)) {
		}

		public override Type GetDefaultReader() {
			return typeof(ResourceReaderJSON);
		}
	}
}
