/*
 * Declares two fixed string tags, each prefixed with "options.".
 */
namespace SokoSave.Options
{
	public static class ContextTag
	{
		public static readonly string PUZZLE_PREVIEW = "options.puzzle_preview";
		public static readonly string SKIN = "options.skin";
	}
}
