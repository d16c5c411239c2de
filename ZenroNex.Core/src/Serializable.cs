/*
 * Objects that turn themselves into string-keyed dictionaries through a Serializer.
 */
using System.Collections.Generic;

namespace ZenroNex.Core {
	
	public interface Serializable {
		Dictionary<string, object> serialize(Serializer x);
	}
}
