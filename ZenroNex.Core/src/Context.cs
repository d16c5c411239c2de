using System.Collections.Generic;

namespace ZenroNex.Core {
	/// <summary>
	/// Named objects shared by the parts of one dialog or browser. Add throws on a duplicate key;
	/// the indexer replaces.
	/// </summary>
	public class Context : Dictionary<string, object> {
		/// <summary>
		/// An absent key is filled with a new T, so every reader of the key shares one instance.
		/// </summary>
		public T lookup<T>(string key) where T : new() {
			object x;
			if (!this.TryGetValue(key, out x)) {
				x = new T();
				this.Add(key, x);
			}
			return (T) x;
		}

		public T lookup<T>(string key, T fallback) {
			object x;
			return this.TryGetValue(key, out x) ? (T) x : fallback;
		}
	}
}
