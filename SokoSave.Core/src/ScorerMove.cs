namespace SokoSave.Core
{
    /// <summary>
    /// Counts moves, pushes included.
    /// </summary>
    public class ScorerMove : ScorerBase
    {
        private int moves;

        public override int get_score() { return moves; }

        /// <summary>
        /// Each revert must pair with one earlier apply, or the count drifts and can go negative.
        /// </summary>
        public override void apply(Coord c, Direction d, bool is_push)  { moves++; }
        public override void revert(Coord c, Direction d, bool is_push) { moves--; }
    }
}
