/*
 * Declares classify, which turns a RewindStream, VirtualPath and Context into an Item.
 */
using ZenroNex.Core;
namespace ZenroNex.Browser {
	public interface PathClassifier {
		Item classify(RewindStream s, VirtualPath p, Context c);
	}
}
