using System;

namespace SokoSave.Core
{
    /// <summary>
    /// An error of the game or its content, with a localized message.
    /// </summary>
    public class SokoException : Exception
    {
        public SokoException(string message) : base(message)
        {
        }
    }
}
