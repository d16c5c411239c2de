namespace SokoSave.Core
{
    public interface Scorer
    {
        int     get_score();
        string  get_name();
        string  get_short_name();
        string  get_description();

        /// <summary>
        /// pusher is the position the move starts from; revert must receive the same arguments as
        /// the matching apply.
        /// </summary>
        void    apply(Coord pusher, Direction d, bool is_push);
        void    revert(Coord pusher, Direction d, bool is_push);
    }
}
