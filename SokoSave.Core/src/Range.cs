namespace SokoSave.Core
{
    /// <summary>
    /// A run of source lines: start, and length lines from it.
    /// </summary>
    public struct Range
    {
        private int _start;
        private int _length;

        public int start  { get { return _start; } }
        public int length { get { return _length; } }
        /// <summary>
        /// The line after the run.
        /// </summary>
        public int limit  { get { return _start + _length; } }

        public static Range empty { get { return new Range(0, 0); } }

        public Range(int start, int length)
        {
            _start  = start;
            _length = length;
        }

        public bool is_empty()
        {
            return _length == 0;
        }
    }
}
