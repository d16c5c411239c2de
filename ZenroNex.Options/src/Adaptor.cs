/*
 * Holds options dialog settings: title, preference tag, fallback help section, three pane sources
 * (scanned assemblies, types, instances) and context seeds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZenroNex.Options {
    public struct Adaptor {
        public String form_title;
        public String preference_tag;
        public String help_section;
        public Assembly[] assemblies;
        public Type[] pane_types;
        public Pane[] panes;
        public KeyValuePair<String,Object>[] context_seed;
    }
}
