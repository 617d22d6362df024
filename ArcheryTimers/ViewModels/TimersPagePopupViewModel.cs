/*
 * Builds the fixed set of four built-in archery training timers that a popup page can show, and
 * exposes them through one observable property. The constructor calls a single private builder.
 * The builder assembles each timer as a MyTimer that holds a list of MyTimerGroup objects, and
 * each group holds an ordered list of MyTimerStep objects with a name, description, duration and
 * hex colour strings. All four timers are collected in a local list and published to MyTimers in
 * one assignment at the end, so anything bound to the property sees the complete set at once.
 */
using ArcheryTimers.Models;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ArcheryTimers.ViewModels
{
    /// <summary>
    /// Derives from BaseViewModel and adds only MyTimers as state. MyTimers is filled once during
    /// construction, so every new instance starts with the same four default timers.
    /// </summary>
    public class TimersPagePopupViewModel : BaseViewModel
    {
        /// <summary>
        /// ReactiveUI.Fody handles [Reactive] by rewriting this auto-property so its setter raises
        /// property-change notification. Only replacing the whole list notifies; adding or removing
        /// items on the existing List&lt;T&gt; does not. For that reason the builder assigns a
        /// finished list instead of filling this one in place.
        /// </summary>
        [Reactive]
        public List<MyTimer> MyTimers { get; set; }

        #region Constructors
        /// <summary>
        /// Runs the builder synchronously, so MyTimers is already non-null and populated when
        /// construction returns. No separate initialisation call is needed before binding to it.
        /// </summary>
        public TimersPagePopupViewModel()
        {
            CreateDefaultTimers();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Each timer is built in the same way: create the MyTimer with its Id, texts and colours,
        /// add one or more MyTimerGroup entries to a local group list, attach that list through
        /// MyTimerGroups, then append the timer. The order of the myTimers.Add calls fixes the
        /// order in MyTimers: Holding, Power, Flexibility, then Bow Raise.
        /// </summary>
        private void CreateDefaultTimers()
        {
            // Local accumulator that is published to MyTimers only after all four timers have been
            // added.
            var myTimers = new List<MyTimer>();

            // Create Default Holding SPT Timer
            var holdingSPT = new List<MyTimerGroup>();
            // Ids are distinct negative values, from -2 to -5 across the four defaults. Colours
            // are stored as hex strings produced by Color.ToHex, not as Color values. In
            // Equipment, \n\n separates the recurve and compound instructions into two paragraphs.
            var defaultHoldingSPTTimer = new MyTimer() { Id = -2, Name = "Holding SPT Timer", Description = "Develop strength and endurance by bracing the bow.",
                                                        Equipment = "Recurve archers: Use bow.\n\nCompound archers: Use stretch band, string loop, or training aid. Drill not performed with a compound bow.",
                                                        TimerColor=Color.Gold.ToHex(), TimerTextColor=Color.Black.ToHex()
            };
            // This timer has a single group that holds all four steps, constructed with the
            // integers 1 and 6. The step Durations add up to 10 + 20 + 30 + 10 = 70.
            holdingSPT.Add(new MyTimerGroup(1, 6, "Holding SPT", new List<MyTimerStep>
                                                                    {
                                                                        new MyTimerStep {
                                                                            // Only this first step sets StepType. The three
                                                                            // later steps leave StepType at whatever MyTimerStep
                                                                            // defaults to.
                                                                            Name = "Get Ready", Description = "Prepare for Holding SPT", Duration = 10,
                                                                            StepColor = Color.LightSkyBlue.ToHex(), StepTextColor = Color.Black.ToHex(), StepType = StepType.Ready
                                                                        },
                                                                        new MyTimerStep {
                                                                            Name = "Pull back", Description = "Without an arrow. Follow shot process steps to reach Holding and brace bow", Duration=20,
                                                                            StepColor = Color.LightGreen.ToHex(), StepTextColor = Color.Black.ToHex()
                                                                        },
                                                                        new MyTimerStep {
                                                                            Name = "Let down", Description = "Let down bow and rest", Duration=30,
                                                                            StepColor = Color.LightSalmon.ToHex(), StepTextColor = Color.Black.ToHex()
                                                                        },
                                                                        new MyTimerStep {
                                                                            Name = "Get Ready", Description = "Prepare for holding SPT", Duration = 10,
                                                                            StepColor = Color.LightSkyBlue.ToHex(), StepTextColor = Color.Black.ToHex()
                                                                        },
                                                                    }
            ));

            // The group list is attached only after it is complete, then the timer becomes the
            // first entry in myTimers.
            defaultHoldingSPTTimer.MyTimerGroups = holdingSPT;
            myTimers.Add(defaultHoldingSPTTimer);


            // Create Default Power SPT Timer
            var powerSPT = new List<MyTimerGroup>();
            // The only default with white text (TimerTextColor), set on a CornflowerBlue
            // background. The other three timers use black text.
            var defaultPowerSPTTimer = new MyTimer() { Id = -3, Name = "Power SPT Timer", Description = "Develop strength and power by repeatedly drawing the bow from the Set-Up to Holding position.",
                                                        Equipment = "Recurve archers: Use bow, stretch band, string loop, or training aid.\n\nCompound archers: Drill not performed with a compound bow.",
                                                        TimerColor = Color.CornflowerBlue.ToHex(), TimerTextColor = Color.White.ToHex()
            };
            // Unlike the Holding timer, the lead-in step sits in its own group, constructed with 1
            // and 1. That group comes before the exercise group, giving Power SPT two groups in
            // list order.
            powerSPT.Add(new MyTimerGroup(1, 1, "Get Ready", new List<MyTimerStep>
                                                                    {
                                                                        new MyTimerStep {
                                                                            // This Get Ready step sets no StepType, leaving the
                                                                            // MyTimerStep default.
                                                                            Name = "Get Ready", Description = "Prepare for Power SPT", Duration = 10,
                                                                            StepColor = Color.LightSkyBlue.ToHex(), StepTextColor = Color.Black.ToHex()
                                                                        },
                                                                    }
            ));
            // Second group, constructed with 5 and 6. Its four step Durations sum to 5 + 6 + 2 +
            // 120 = 133, and the Rest step alone accounts for 120 of that.
            powerSPT.Add(new MyTimerGroup(5, 6, "Power SPT", new List<MyTimerStep>
                                                                    {
                                                                        new MyTimerStep {
                                                                            // In this group the first step, which is not a Get
                                                                            // Ready step, carries StepType.Ready. The last step
                                                                            // carries StepType.Rest, and the two middle steps
                                                                            // set none.
                                                                            Name = "Lift to Set-Up", Description = "Without an arrow. Follow shot process steps to reach Set-Up", Duration = 5,
                                                                            StepColor = Color.LightGoldenrodYellow.ToHex(), StepTextColor = Color.Black.ToHex(), StepType = StepType.Ready
                                                                        },
                                                                        new MyTimerStep {
                                                                            Name = "Pull to Holding", Description = "Follow shot process steps from Set-Up to Holding and Hold for 2sec", Duration=6,
                                                                            StepColor = Color.LightGreen.ToHex(), StepTextColor = Color.Black.ToHex()
                                                                        },
                                                                        new MyTimerStep {
                                                                            Name = "Down to Set-Up", Description = "Let down to Set-Up position", Duration=2,
                                                                            StepColor = Color.LightSalmon.ToHex(), StepTextColor = Color.Black.ToHex()
                                                                        },
                                                                        new MyTimerStep {
                                                                            Name = "Rest", Description = "Relax", Duration = 120,
                                                                            StepColor = Color.LightSkyBlue.ToHex(), StepTextColor = Color.Black.ToHex(), StepType = StepType.Rest
                                                                        }
                                                                    }
            ));

            defaultPowerSPTTimer.MyTimerGroups = powerSPT;
            // Appended second, after the Holding timer.
            myTimers.Add(defaultPowerSPTTimer);


            // Create Default Flexibility SPT Timer
            var flexSPT = new List<MyTimerGroup>();
            var defaultFlexSPTTimer = new MyTimer() { Id = -4, Name = "Flexibility SPT Timer", Description = "Build expansion strength by doing 'clicker drills'. Follow the shot process to holding, during aim/expand, continue expansion for 10 seconds after clicker, while aiming.",
                                                        Equipment = "Recurve archers: Done on the shooting line with a bow and an arrow, target butt at 5m, and small target face for aiming.\n\nCompound archers: Use a training aid (examples: Saunders Firing Line or Morin Trainer band). Drill not performed with a compound bow.",
                                                        TimerColor = Color.Yellow.ToHex(), TimerTextColor = Color.Black.ToHex()
            };
            // One group, constructed with 15 and 1, holding three steps: Get Ready marked
            // StepType.Ready, an exercise step with no StepType, and Rest marked StepType.Rest.
            // The Durations sum to 10 + 30 + 50 = 90.
            flexSPT.Add(new MyTimerGroup(15, 1, "Flexibility SPT", new List<MyTimerStep>
                                                                    {
                                                                        new MyTimerStep {
                                                                            Name = "Get Ready", Description = "Prepare for Flexibility SPT ", Duration=10,
                                                                            StepColor = Color.LightSkyBlue.ToHex(), StepTextColor = Color.Black.ToHex(), StepType = StepType.Ready
                                                                        },
                                                                        new MyTimerStep {
                                                                            Name = "Pull to Holding", Description = "Follow shot process, during aim/expand, continue expansion for 10 seconds after clicker while aiming", Duration=30,
                                                                            StepColor = Color.LightGreen.ToHex(), StepTextColor = Color.Black.ToHex()
                                                                        },
                                                                        new MyTimerStep {
                                                                            Name = "Rest", Description = "Relax", Duration = 50,
                                                                            StepColor = Color.LightSalmon.ToHex(), StepTextColor = Color.Black.ToHex(), StepType = StepType.Rest
                                                                        }
                                                                    }
            ));

            defaultFlexSPTTimer.MyTimerGroups = flexSPT;
            // Appended third.
            myTimers.Add(defaultFlexSPTTimer);


            // Create Default Bow Raise SPT Timer
            var bowRaiseSPT = new List<MyTimerGroup>();
            // The only default whose Equipment text gives one instruction for both recurve and
            // compound archers, so it has no \n\n paragraph split.
            var defaultBowRaiseSPTTimer = new MyTimer() { Id = -5, Name = "Bow Raise SPT Timer", Description = "Build bow arm strength. Without hooking the string, lift the bow to Set-Up height, and hold the position.",
                                                        Equipment = "Recurve and Compound archers: Use bow or stretch band.",
                                                        TimerColor=Color.DarkSeaGreen.ToHex(), TimerTextColor=Color.Black.ToHex()
            };
            // Same three-step shape as the Flexibility group, but constructed with 3 and 1. The
            // exercise step runs 60 instead of 30, so the Durations sum to 10 + 60 + 50 = 120.
            bowRaiseSPT.Add(new MyTimerGroup(3, 1, "Bow Raise SPT", new List<MyTimerStep>
                                                                    {
                                                                        new MyTimerStep {
                                                                            Name = "Get Ready", Description = "Prepare for Bow Raise SPT ", Duration=10,
                                                                            StepColor = Color.LightSkyBlue.ToHex(), StepTextColor = Color.Black.ToHex(), StepType = StepType.Ready
                                                                        },
                                                                        new MyTimerStep {
                                                                            Name = "Raise bow", Description = "Set stance, and with bow arm only, raise bow to Set-Up height and hold", Duration=60,
                                                                            StepColor = Color.LightGreen.ToHex(), StepTextColor = Color.Black.ToHex()
                                                                        },
                                                                        new MyTimerStep {
                                                                            Name = "Rest", Description = "Relax", Duration = 50,
                                                                            StepColor = Color.LightSalmon.ToHex(), StepTextColor = Color.Black.ToHex(), StepType = StepType.Rest
                                                                        }
                                                                    }
            ));

            defaultBowRaiseSPTTimer.MyTimerGroups = bowRaiseSPT;
            // Last timer appended. The finished four-item list is then assigned to MyTimers in a
            // single step, which raises one property-change notification for bound views.
            myTimers.Add(defaultBowRaiseSPTTimer);
            
            // Finalize Setting of Default Timers
            MyTimers = myTimers;
        }
        #endregion
    }
}
