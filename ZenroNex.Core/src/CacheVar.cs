using System;

namespace ZenroNex.Core {
	/// <summary>
	/// A value made by create on its first read and kept from then on. Reading valid does not
	/// make it.
	/// </summary>
	public class CacheVar<T> {
		private Func<T> create;
		private T _value;
		private bool _valid;

		public CacheVar(Func<T> create) {
			this.create = create;
		}

		public T value {
			get {
				if (!_valid) {
					_value = create();
					_valid = true;
				}
				return _value;
			}
		}

		public bool valid {
			get {
				return _valid;
			}
		}
	}
}
