namespace ZenroNex.Core {
	/// <summary>
	/// Reads the update manifest named by the product settings and tells whether it offers a
	/// newer version.
	/// </summary>
	public class ProductUpdate {
		public delegate void Progress(ProductUpdate sender, UriDownloader.ProgressArgs e);
		/// <summary>
		/// Raised on the thread that runs check().
		/// </summary>
		public event Progress progress;

		/// <summary>
		/// Blocks until the manifest is read. Returns the newer product, or null when the installed
		/// version is the same or newer; throws when the manifest cannot be had.
		/// </summary>
		public ProductDetail check() {
			ProductDetail local = Product.local_detail;
			string uri = local[ProductDetail.MANIFEST];
			UriDownloader d = new UriDownloader(uri);
			d.progress += delegate(UriDownloader sender, UriDownloader.ProgressArgs e) {
				if (progress != null) progress(this, e);
			};
			ProductDetail remote = new ProductDetail(Product.parse(d.download_string(), uri));
			return ListUtil.numeric_compare(remote[ProductDetail.VERSION], local[ProductDetail.VERSION], true) > 0 ? remote : null;
		}
	}
}
