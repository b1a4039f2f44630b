namespace AttributeHistoryBot
{
    /// <summary>
    /// Represents a before/after pair of a single attribute change.
    /// </summary>
    internal class AttrDiff
    {
        /// <summary>
        /// Either value may be null; OldValue is null when there is no previous text to show.
        /// </summary>
        public AttrDiff(string oldValue, string newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>Text representation of the old value.</summary>
        public string OldValue { get; }

        /// <summary>Text representation of the new value.</summary>
        public string NewValue { get; }
    }
}
