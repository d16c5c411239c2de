namespace SokoSave.Core
{
    /// <summary>
    /// Counts pushes.
    /// </summary>
    public class ScorerPush : ScorerBase
    {
        private int pushes;

        public override int get_score() { return pushes; }

        public override void apply(Coord c, Direction d, bool is_push)
        {
            // A plain move leaves the count alone in both apply and revert, so only pushes are
            // undone here.
            if (is_push)
                pushes++;
        }

        public override void revert(Coord c, Direction d, bool is_push)
        {
            if (is_push)
                pushes--;
        }
    }
}
