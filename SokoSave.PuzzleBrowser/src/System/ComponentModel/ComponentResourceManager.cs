/*
 * Exposes ComponentResourceManagerJSON under the System.ComponentModel.ComponentResourceManager
 * name, passing the type straight to its base.
 */
using System;
using ZenroNex.Visual;

namespace System.ComponentModel {
public class ComponentResourceManager: ComponentResourceManagerJSON {
    public ComponentResourceManager(Type t): base(t) {}
}
}
