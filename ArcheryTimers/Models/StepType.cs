namespace ArcheryTimers.Models
{
    /// <summary>
    /// The values MyTimerStep.StepType holds. A plain step is 0; a Rest step is kept only in a
    /// set's last rep, and a Ready step only in a set's first pass.
    /// </summary>
    public static class StepType
    {
        public const int Rest = 1;
        public const int Ready = 2;
    }

    /// <summary>
    /// The same values as StepType, as the display's row builder names them.
    /// </summary>
    public enum TimerStepType
    {
        StepRest = StepType.Rest,
        StepBigRest = StepType.Ready
    }
}
