/*
 * Holds the context key under which the game cache is stored.
 */
using ZenroNex.Core;
using SokoSave.Core;

namespace SokoSave.PuzzleBrowser {
public static class ContextTag {
    public static readonly string GAME_CACHE = "puzzlebrowser.gamecache";
}
}
