using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace ArcheryTimers.Models
{
    //This is the model for the entire Group Set of a single step  
    [JsonObject(MemberSerialization.OptOut)]
    public class MyTimerGroup : List<MyTimerStep>
    {

        /// <summary>
        /// Derives from List, so Json.NET may write the steps as a bare array and drop these
        /// properties.
        /// </summary>
        [Reactive]
        public string SetName { get; set; }
        [Reactive]
        public int SetCount { get; set; } //Number of SETS within this GROUP.  Get the name from the Individual TimerStep      
        [Reactive]
        public int RepCount { get; set; } //Number of Reps within each set to repeat TimerSteps
        [Reactive]
        public List<MyTimerStep> TimerSteps { get; set; }
        
        /// <summary>
        /// The same steps list goes to the base list and to TimerSteps, so the two are not kept in
        /// sync after construction.
        /// </summary>
        public MyTimerGroup(int setCount, int repCount, string setName, List<MyTimerStep> timerSteps) :base(timerSteps)
        {
            SetName = setName;
            SetCount = setCount;
            TimerSteps = timerSteps;
            RepCount = repCount;
        }
    }
}
