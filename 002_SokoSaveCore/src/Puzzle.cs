using System;
using System.Security.Cryptography;

namespace SokoSave.Core
{
    #region -<< CONSTS >>-------------------------------------------------------------------------------

    /// <summary>
    /// Bits combine. Cell content uses the low five bits, display states the next bits, and
    /// directions the bits from UP to WEST. A value of 0 tests as a subset of every mask.
    /// </summary>
    [Flags]
    public enum CellMask
    {
        UNKNOWN    =        0,
        WALL       =        1,
        EMPTY      =        2,
        GOAL       =        4,
        BOX        =        8,
        PUSHER     =       16,

        DEAD       =       32,
        SELECTED   =       64,
        REACHABLE  =      128,
        CURSOR     =      256,
        LEGAL      =      512,
        ILLEGAL    =     1024,
        INACTIVE   =     2048,

        UP         =     4096,
        NORTH      =     8192,
        RIGHT      =    16384,
        EAST       =    32768,
        DOWN       =    65536,
        SOUTH      =   131072,
        LEFT       =   262144,
        WEST       =   524288,

        ANIMATION_BASE = 1048576,
        ANIMATION_MASK = ~(ANIMATION_BASE - 1),

        // directions
        DIRECTION_MASK = UP | DOWN | LEFT | RIGHT |
                         NORTH | SOUTH | EAST | WEST,

        // extra cursor state flags
        CURSOR_LEGAL    = LEGAL | CURSOR,
        CURSOR_ILLEGAL  = ILLEGAL | CURSOR,
        CURSOR_INACTIVE = INACTIVE | CURSOR,

        CURSOR_MASK     = CURSOR_LEGAL | CURSOR_ILLEGAL | CURSOR_INACTIVE,
        
        // grid cell composites

        BOX_OFF_GOAL = BOX | EMPTY,
        /// <summary>
        /// BOX_OFF_GOAL includes EMPTY, so box cells also test positive for the EMPTY bit.
        /// </summary>
        BOX_ON_GOAL  = BOX | GOAL,

        PUSHER_OFF_GOAL = PUSHER | EMPTY,
        PUSHER_ON_GOAL  = PUSHER | GOAL,
    }

    public enum NavigationMode
    {
        MOVEMENT,
        PLAYBACK,
        CURSOR,
        PUZZLES,
    }

    public enum PlaybackAction
    {
        UNDO_ALL, UNDO_SMART, UNDO,
        REDO, REDO_SMART, REDO_ALL,
        
        REPLAY,
        JUMP,
    }

    [Flags]
    public enum PuzzleStyle
    {
        UNKNOWN = 0,
        
        SOKOBAN = 1,
        TRIOBAN = 2,
        HEXOBAN = 4,
        OCTOBAN = 8,

        /// <summary>
        /// A modifier bit, kept apart from the single-geometry bits by MODIFIERS.
        /// </summary>
        MULTIBAN = 0x10,

        GEOMETRY  = SOKOBAN | TRIOBAN | HEXOBAN | OCTOBAN,
        MODIFIERS = MULTIBAN,
    }

    public enum PuzzleDisposition { NONE, TOUCHED, SOLVED, }

    #endregion
}
