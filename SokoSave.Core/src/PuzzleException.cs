using ZenroNex.Core;

namespace SokoSave.Core
{
    /// <summary>
    /// An error tied to a puzzle file; the message names the file.
    /// </summary>
    public class PuzzleException : SokoException
    {
        public PuzzleException(VirtualPath path, string message)
            : base(path == null ? message : path.full_name + ": " + message)
        {
        }
    }
}
