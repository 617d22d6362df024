/*
 * Describes one step of a timer: its label, its colors as strings, its length in seconds, a
 * numeric type and a rep count. Each property raises reactive changes and is serialized to JSON
 * inside the parent timer's groups.
 */
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.ComponentModel;

namespace ArcheryTimers.Models
{
    [JsonObject(MemberSerialization.OptOut)]
    public class MyTimerStep : ReactiveObject
    {
        
        [Reactive]
        public string Name { get; set; }
        [Reactive]
        public string Description { get; set; }
        [Reactive]
        public string StepColor { get; set; }
        [Reactive]
        public string StepTextColor { get; set; }
        [Reactive]
        public int Duration { get; set; } //Duration Of the Timer (in seconds)
        [Reactive]
        public int StepType { get; set; }
        [Reactive]
        public int RepCount { get; set; }

        /// <summary>
        /// A step shown as text reads as its Name, or null when Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
