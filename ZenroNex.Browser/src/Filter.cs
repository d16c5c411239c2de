/*
 * Declares one predicate that decides whether a given VirtualPath is accepted.
 */
using ZenroNex.Core;
namespace ZenroNex.Browser {
	public interface Filter {
		bool accept(VirtualPath x);
	}
}
