using ZenroNex.Core;

namespace SokoSave.Core
{
    /// <summary>
    /// Base of the scorers whose names are resources: ScorerBase.json holds name, short_name and
    /// description under each scorer's class name.
    /// </summary>
    public abstract class ScorerBase : Scorer
    {
        private string text(string key)
        {
            return new ResourceManagerJSON(typeof(ScorerBase))[GetType().Name + "." + key];
        }

        public string get_name()        { return text("name"); }
        public string get_short_name()  { return text("short_name"); }
        public string get_description() { return text("description"); }

        public abstract int get_score();
        public abstract void apply(Coord pusher, Direction d, bool is_push);
        public abstract void revert(Coord pusher, Direction d, bool is_push);
    }
}
