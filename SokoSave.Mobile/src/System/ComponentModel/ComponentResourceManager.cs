/*
 * Routes the designer's ComponentResourceManager to the JSON-backed resource manager.
 */
using System;
namespace System.ComponentModel {
    public class ComponentResourceManager : ZenroNex.Visual.ComponentResourceManagerJSON {
        public ComponentResourceManager(Type t) : base(t) {}
    }
}
