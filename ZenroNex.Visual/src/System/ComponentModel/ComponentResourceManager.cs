/*
 * Gives ComponentResourceManagerJSON's behaviour the standard ComponentResourceManager name.
 */
using System;
using ZenroNex.Visual;

namespace System.ComponentModel {
  public class ComponentResourceManager: ComponentResourceManagerJSON {
    public ComponentResourceManager(Type t):base(t) {}
  }
}
