using System;
using System.Resources;

using ZenroNex.JSON;

namespace ZenroNex.Visual {
  /// <summary>
  /// ResourceSet for retrieving the strings in a ComponentResourceReaderJSON.
  /// </summary>
  public class ComponentResourceSetJSON:ResourceSet {
    /// <summary>
    /// Strings come from the given JSON object; source is passed to the reader along with it.
    /// </summary>
    public ComponentResourceSetJSON(JSON_Object o,String source):base(new ComponentResourceReaderJSON(o,source)) {
    }

    public override Type GetDefaultReader() {
      return typeof(ComponentResourceReaderJSON);
    }
  }
}
