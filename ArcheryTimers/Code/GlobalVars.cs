namespace ArcheryTimers.Code
{
    public static class GlobalVars
    {
        /// <summary>
        /// The Id of the timer the timer list should open in the editor when it appears; -1 means
        /// none.
        /// </summary>
        public static int ShellRedirectToEdit { get; set; } = -1;
    }
}
