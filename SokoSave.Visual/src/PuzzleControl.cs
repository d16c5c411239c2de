/*
 * Scrollable host for a PuzzleView that re-evaluates its hosted size whenever the view's puzzle
 * changes.
 */
using ZenroNex.Visual;

namespace SokoSave.Visual
{
public class PuzzleControl: ScrollableHost<PuzzleView> {
	public PuzzleControl(): base() {
		view.puzzle_changed += puzzle_changed;
	}

	private void puzzle_changed(object sender, PuzzleView.PuzzleChangedArgs e) {
		evaluate_hosted_size();
	}
}}
