/*
 * Tests the options dialog's lifecycle for its panes, using TestPane to record each call in order.
 * Each dialog is closed from its Shown handler with the result under test. The first test covers
 * which panes are loaded, validated and saved on OK and on Cancel, and that the last selected pane
 * reopens. The second test expects an abstract Pane type in a scanned assembly to be skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using Xunit;
using ZenroNex.Core;
using ZenroNex.Options;
using SokoSave.Tests.Core;

namespace SokoSave.Tests.Options
{
    public class OptionsDialogTests
    {
        /// <summary>
        /// TestPane logs every lifecycle call, and load records the preference root it finds in the
        /// context.
        /// </summary>
        class TestPane : Pane, IDisposable
        {
            public readonly string tag;
            public readonly List<string> calls = new List<string>();
            public string pref_root;
            public TestPane(string tag) { this.tag = tag; }
            public Control get_pane_control() { return new Panel(); }
            public string get_tag() { return tag; }
            public string get_text() { return "&" + tag; }
            public string get_help_section() { return null; }
            public bool has_menu_items() { return false; }
            public MenuItem[] get_menu_items() { return null; }
            public void load(Context c) { calls.Add("load"); pref_root = c.lookup<string>(OptionsDialog.PREF_ROOT_CONTEXT_KEY, null); }
            public void save(Context c) { calls.Add("save"); }
            public string validate(Context c) { calls.Add("validate"); return null; }
            public void activate(Context c) { calls.Add("activate"); }
            public void deactivate(Context c) { calls.Add("deactivate"); }
            public void Dispose() { calls.Add("dispose"); }
        }

        static bool show(Adaptor a, Action<OptionsDialog> on_shown)
        {
            using (OptionsDialog d = new OptionsDialog(a))
            {
                d.Shown += delegate { on_shown(d); };
                // show_dialog returns true for OK and false for Cancel in these tests.
                return d.show_dialog();
            }
        }

        static TabControl tabs(Control c)
        {
            // A depth-first search returns the first TabControl among the dialog's controls.
            return c as TabControl ?? c.Controls.Cast<Control>().Select(tabs).FirstOrDefault(x => x != null);
        }

        [Fact]
        public void ok_validates_and_saves_only_loaded_panes_and_the_last_pane_reopens()
        {
            using (new UserDataFolder())
            {
                TestPane b = new TestPane("b"), a = new TestPane("a"), seed = new TestPane("seed");
                Adaptor adaptor = new Adaptor {
                    preference_tag = "test",
                    panes = new Pane[] { b, a },
                    context_seed = new[] { new KeyValuePair<string, object>("seed", seed) },
                };
                // Although b is listed first, the first dialog is expected to open on a only: a is
                // loaded, activated, validated, saved and deactivated, and b is never touched.
                Assert.True(show(adaptor, d => d.DialogResult = DialogResult.OK));
                Assert.Equal(new[] { "load", "activate", "validate", "save", "deactivate" }, a.calls);
                Assert.Empty(b.calls);
                Assert.Equal("options." + adaptor.preference_tag + ".panes", a.pref_root);
                // The seeded object is a context value, not a pane, and it receives only Dispose
                // when the dialog closes.
                Assert.Equal(new[] { "dispose" }, seed.calls);

                // Switching to b and cancelling saves nothing; the next dialog opens on b.
                a.calls.Clear();
                adaptor.context_seed = null;
                // Tab index 1 is b. Selecting it loads and activates b, and Cancel then saves
                // nothing.
                Assert.False(show(adaptor, d => { tabs(d).SelectedIndex = 1; d.DialogResult = DialogResult.Cancel; }));
                Assert.DoesNotContain("save", a.calls.Concat(b.calls));
                Assert.Equal(new[] { "load", "activate", "deactivate" }, b.calls);
                b.calls.Clear();
                // The dialog reopens on b, the last pane selected, even though that session was
                // cancelled.
                Assert.True(show(adaptor, d => d.DialogResult = DialogResult.OK));
                Assert.Equal(new[] { "load", "activate", "validate", "save", "deactivate" }, b.calls);
            }
        }

        [Fact]
        public void an_abstract_pane_in_a_scanned_assembly_is_passed_over()
        {
            // A dynamic assembly defines an abstract type that implements Pane, with every
            // interface method abstract so that CreateType succeeds. Scanning must pass over this
            // type while the listed pane a is still saved on OK.
            AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Panes"), AssemblyBuilderAccess.Run);
            TypeBuilder tb = ab.DefineDynamicModule("Panes").DefineType("PaneBase",
                TypeAttributes.Public | TypeAttributes.Abstract, typeof(object), new[] { typeof(Pane) });
            foreach (MethodInfo m in typeof(Pane).GetMethods())
                tb.DefineMethod(m.Name, MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual,
                    m.ReturnType, m.GetParameters().Select(p => p.ParameterType).ToArray());
            tb.CreateType();
            using (new UserDataFolder())
            {
                TestPane a = new TestPane("a");
                Assert.True(show(new Adaptor { assemblies = new Assembly[] { ab }, panes = new Pane[] { a } },
                    d => d.DialogResult = DialogResult.OK));
                Assert.Contains("save", a.calls);
            }
        }
    }
}
