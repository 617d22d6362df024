/*
 * Holds one whole timer as a reactive object whose public properties serialize to JSON under
 * opt-out rules; DataStore stores that JSON in a table row and writes the row's key back into Id.
 */
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.ComponentModel;

namespace ArcheryTimers.Models
{
    //This is the root model that represents a WHOLE timer
    [JsonObject(MemberSerialization.OptOut)]
    public class MyTimer : ReactiveObject
    {
        [Reactive]
        public int Id { get; set; }
        [Reactive]
        public string Name { get; set; }

        [Reactive]
        public string Description { get; set; }
        [Reactive]
        public string Equipment { get; set; }
        [Reactive]
        public string TimerColor { get; set; }
        [Reactive]
        public string TimerTextColor { get; set; }

        /// <summary>
        /// Each group carries its own set and rep counts around its list of steps.
        /// </summary>
        [Reactive]
        public List<MyTimerGroup> MyTimerGroups { get; set; }


    }
}
