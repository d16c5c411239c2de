using System.IO;
using ZenroNex.Core;

namespace ZenroNex.Browser {

/// <summary>
/// Shows folders only.
/// </summary>
public class DirFilter : Filter
   {
   public bool accept(VirtualPath x)
      {
      return Directory.Exists(x.full_name);
      }
   }
}
