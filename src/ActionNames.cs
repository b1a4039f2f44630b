namespace AttributeHistoryBot
{
    /// <summary>
    /// Internal names of the user actions.
    /// </summary>
    internal static class ActionNames
    {
        /// <summary>
        /// These strings are matched exactly against the Actions list of a rule, so the setting
        /// must use the same spelling and case.
        /// </summary>
        public static string Freeze = "freeze";
        public static string Unfreeze = "unfreeze";
    }
}
