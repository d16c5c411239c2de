/*
 * Defines ComponentResourceManager as a subclass of ComponentResourceManagerJSON that forwards its
 * type.
 */
using System;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace System.ComponentModel {
    public class ComponentResourceManager : ComponentResourceManagerJSON {
        public ComponentResourceManager(Type t) : base(t) {
        }
    }
}
