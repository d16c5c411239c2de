/*
 * Declares an Item that can also be enumerated as Items, with cache query and purge.
 */
using System.Collections.Generic;
using System.Collections;
namespace ZenroNex.Browser {
	public interface EnumerableItem : Item, IEnumerable<Item> {
		bool is_cached();
		void purge();
	}
}
