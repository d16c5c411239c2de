/*
 * Runs the subclass upgrade when the version stored under pref_key differs from the local product
 * version, then stores the local version.
 */
namespace ZenroNex.Core {
	public abstract class ProductUpgrade {
		private string pref_key;
		private string prev_ver;
		protected abstract void upgrade();
	
		public	ProductUpgrade(string pref_key) : this(pref_key, "0") {
			}
		public	ProductUpgrade(string pref_key, string fallback_ver) {
			this.pref_key = pref_key;
			this.prev_ver = Preferences.app.get_string(pref_key, fallback_ver);
			}
	
		public	void check() {
			string local_ver = Product.local_detail[ProductDetail.VERSION];
			if (ListUtil.numeric_compare(this.prev_ver, local_ver, true) != 0) {
				this.upgrade();
				Preferences.app.set_string(this.pref_key, local_ver);
				}
			}
	    
		/// <summary>
		/// True when the previous version compares numerically below target_ver.
		/// </summary>
		protected bool need_upgrade(string target_ver) {
			return ListUtil.numeric_compare(this.prev_ver, target_ver, true) < 0;
		    }
		}
	}
