/*
 * Builds and shows the SokoSave options dialog. A static entry point constructs it, and the base
 * class gets an adaptor with the title, preference tag, help section and the executing assembly.
 * The shared context is seeded with a puzzle preview.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ZenroNex.Core;
using ZenroNex.Visual;
using ZenroNex.Options;
using SokoSave.Core;
using SokoSave.Visual;

namespace SokoSave.Options
{
	public class Dialog : OptionsDialog
	{
		private static readonly string HELP_SECTION =
			"configuration";

		public static bool show()
		{
			// The using block disposes the dialog as soon as show_dialog returns its result.
			using( Dialog d = new Dialog() )
			{
				return d.show_dialog();
			}
		}

		private Dialog()
		:	base( create_adaptor() ) {}

		private static Adaptor create_adaptor()
		{
		    ResourceManagerJSON res = new ResourceManagerJSON(typeof(Dialog));
			Adaptor a = new Adaptor();
			a.form_title = String.Format( res["form.title"], "SokoSave" );
			a.preference_tag = "sokosave";
			a.help_section = HELP_SECTION;
			a.assemblies = new Assembly[]
			{
				Assembly.GetExecutingAssembly()
			};

			a.pane_types = null;
			a.panes = null;

			a.context_seed = new KeyValuePair<string, object>[]
			{
				new KeyValuePair<string, object>( ContextTag.PUZZLE_PREVIEW, new PuzzlePreview() )
			};

			return a;
		}
	}
}
