namespace SokoSave.Core
{
    public interface Scorer
    {
        int     get_score();
        string  get_name();
        string  get_short_name();
        string  get_description();

        /// <summary>
        /// In apply, pusher is the position the move starts from; in revert, the position the
        /// move ended on.
        /// </summary>
        void    apply(Coord pusher, Direction d, bool is_push);
        void    revert(Coord pusher, Direction d, bool is_push);
    }
}
