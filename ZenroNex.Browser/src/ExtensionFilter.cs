using System;
using ZenroNex.Core;

namespace ZenroNex.Browser {

/// <summary>
/// Shows files whose extension, dot included, is in the list, in any case.
/// </summary>
public class ExtensionFilter : Filter
   {
   public ExtensionFilter(string[] extensions)
      {
      this.extensions = extensions;
      }

   public bool accept(VirtualPath x)
      {
      foreach (string e in extensions)
         {
         if (String.Equals(e, x.extension, StringComparison.OrdinalIgnoreCase))
            return true;
         }
      return false;
      }

   private string[] extensions;
   }
}
