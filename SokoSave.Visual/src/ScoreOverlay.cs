using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using SokoSave.Core;
using ZenroNex.Visual;

namespace SokoSave.Visual
{
/// <summary>
/// Lists each scorer's name and score, one a line.
/// </summary>
public class ScoreOverlay: TextOverlay {
	private IEnumerable<Scorer> scorers;

	public ScoreOverlay(Font font, Color color, HorizontalAlignment align, IEnumerable<Scorer> scorers):
		base(font, color, align, format(scorers)) {
		this.scorers = scorers;
	}

	/// <summary>
	/// Re-reads the scores, e.g. after a move.
	/// </summary>
	public void refresh() { text = format(scorers); }

	private static string format(IEnumerable<Scorer> scorers) {
		StringBuilder b = new StringBuilder();
		foreach(Scorer s in scorers) {
			b.Append(s.get_name()).Append(": ").Append(s.get_score()).Append('\n');
		}
		return b.ToString();
	}
}}
