internal sealed class StringHelpers
{
    internal sealed class FileHelpers
    {
        /// <summary>
        /// Plain holder with public fields; fields stay null until the writer assigns them.
        /// </summary>
        internal sealed class LookupState
        {
            /// <summary>
            /// Null until assigned, so create the dictionary before adding entries.
            /// </summary>
            internal System.Collections.Generic.Dictionary<int, string> Entries;
            internal string Label;
            internal string Pattern;
            internal string Query;

            internal LookupState()
            {
            }
        }
    }
}
