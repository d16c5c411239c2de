/*
 * Declares ComponentResourceManager in System.ComponentModel as a thin subclass that passes its
 * type straight to ComponentResourceManagerJSON.
 */
using ZenroNex.Visual;

namespace System.ComponentModel {

public class ComponentResourceManager : ComponentResourceManagerJSON
   {
   public ComponentResourceManager(Type t)
      : base(t)
      {
      }
   }
}
