/*
 * Runs a timer as a Shiny background job. It reads the MyTimerGroup list stored under the
 * MyTimerGroups parameter and walks groups, sets, reps and steps, counting each step down one
 * second at a time. It reports through two MessagingCenter display strings: the position as
 * group.set.rep.step, and the remaining time or Stop, Pause or Finish. The UI steers a running job
 * only through job parameters, which the job polls every second for cancel, pause and skip
 * requests. On pause it stores its step number and remaining seconds and sets a resume flag, so
 * the next Run fast-forwards to that point.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using ArcheryTimers.Models;
using Shiny;
using Shiny.Jobs;
using Xamarin.Forms;

namespace ArcheryTimers.ViewModels
{
    /// <summary>
    /// Holds no fields; all state carried between runs lives in the jobInfo parameters.
    /// </summary>
    public class MyTimerJob : IJob
    {
        /// <summary>
        /// Returns on pause, cancel or finish, and every one of these exits sets _isMyTimerRunning
        /// back to false.
        /// </summary>
        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            // Re-entrance lock for causes where this is called twice
            // Not sur why this is happening however.
            jobInfo.SetParameter("_isMyTimerRunning", true);

            // Seconds elapsed across the whole timer; it is published after each tick and serves
            // as the position a skip is measured against.
            int overallProgressCounter = 0;
            // Counts each step that passes the rep and Ready filters, including fast-forwarded
            // ones, so a paused run and the run resuming it number steps the same way.
            int progressStepCounter = 0;
            // Target second for a skip, read from SkipToProgressCounter when a skip is requested.
            int skipToProgressCounter = 0;
            int groupCounter = 0;
            bool isSkipToTimer = false;
            // Clears the countdown display before the first step starts.
            SetTimerStepCountdownDisplay("");

            object obj = null;
            try
            {
                // The lookup is wrapped so a failure is only logged, leaving obj null.
                jobInfo.Parameters.TryGetValue("MyTimerGroups", out obj);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            // If the parameter is missing or holds another type, no step runs and the job goes
            // straight to Finish.
            if (obj is List<MyTimerGroup> myTimerGroups)
            {
                bool isRestart;

                // Repeats the whole walk from the first group whenever a skip request sets
                // isRestart.
                do
                {
                    isRestart = false;

                    foreach (MyTimerGroup myTimerGroup in myTimerGroups)
                    {
                        List<MyTimerStep> myTimerSteps = myTimerGroup.TimerSteps;
                        groupCounter = myTimerGroups.IndexOf(myTimerGroup);

                        if (myTimerGroup.SetCount == 0)
                        {
                            // A SetCount of 0 is treated as 1 and written back to the shared group
                            // object; RepCount below is handled the same way.
                            myTimerGroup.SetCount = 1;
                        }
                        for (int setCounter = 0; setCounter < myTimerGroup.SetCount; setCounter++)
                        {
                            if (myTimerGroup.RepCount == 0)
                            {
                                myTimerGroup.RepCount = 1;
                            }
                            // Reset for each set, so a Ready step runs only in the first rep of
                            // each set.
                            bool firstPass = true;
                            for (int repCounter = 0; repCounter < myTimerGroup.RepCount; repCounter++)
                            {
                                foreach (MyTimerStep step in myTimerSteps)
                                {
                                    // Rest steps run only in the last rep. Example: RepCount 3
                                    // with steps Ready 10, Shoot 120 and Rest 30 runs Ready and
                                    // Shoot, then Shoot, then Shoot and Rest, 400 seconds per set.
                                    if (step.StepType != StepType.Rest || repCounter == myTimerGroup.RepCount - 1)
                                    {
                                        // Once a Ready step has run in this set, later Ready steps
                                        // are filtered out and do not advance progressStepCounter.
                                        if (step.StepType != StepType.Ready || firstPass)
                                        {
                                            progressStepCounter++;
                                            // Do not change the ProgressStepCounter if this is a resume job.
                                            // For some unknown reason, it may be changed.
                                            if (!IsResumeJob(jobInfo))
                                            {
                                                // Stores the 1-based number of the step now
                                                // starting, so a pause leaves it pointing at the
                                                // interrupted step.
                                                jobInfo.SetParameter("ProgressStepCounter", progressStepCounter);
                                            }

                                            // We are checking for skipToTimer 
                                            if (isSkipToTimer)
                                            {
                                                // We need to track the Overall Progress to know where we are
                                                if (overallProgressCounter < skipToProgressCounter)
                                                {
                                                    // and subract out the total amount of time for that step
                                                    overallProgressCounter += step.Duration;
                                                    // Fast-forwarding must still retire the Ready step,
                                                    // or it would run again in a later rep. Example: a
                                                    // target of 10 with Ready 10 then Shoot 120 adds 10
                                                    // for Ready, then finds 10 < 10 false at Shoot,
                                                    // which plays from its beginning.
                                                    if (step.StepType == StepType.Ready && firstPass)
                                                        firstPass = false;
                                                    continue; // Need to break out of loop for proper counters
                                                }
                                                else
                                                {
                                                    // we found what we want and we're done with it.
                                                    isSkipToTimer = false;
                                                }
                                            }
                                            // IsResumeJob is used when the user presses pause 
                                            else if (IsResumeJob(jobInfo) && progressStepCounter < GetProgressStepCounter(jobInfo))
                                            {
                                                // We need to track the Overall Progress to know where we are
                                                overallProgressCounter += step.Duration;
                                                // Steps numbered below the stored
                                                // ProgressStepCounter are passed over with their
                                                // full durations; the step whose number equals it is
                                                // the paused one and plays next.
                                                if (step.StepType == StepType.Ready && firstPass)
                                                    firstPass = false;
                                                continue; // Need to break out of loop for proper counters
                                            }

                                            // Display current state
                                            SetTimerGroupSetCountDisplay($"{groupCounter + 1}.{setCounter + 1}.{repCounter + 1}.{myTimerSteps.IndexOf(step) + 1}");

                                            // Counts down steps
                                            for (int counter = step.Duration; counter > 0; counter--)
                                            {
                                                // This is for paused timer instead of breaking out of the countdown
                                                // Resumes the next count 
                                                if (IsResumeJob(jobInfo))
                                                {
                                                    // Example: with 130 seconds before this step, a
                                                    // Duration of 120 and 45 seconds stored at pause,
                                                    // counting resumes at 45 and overallProgressCounter
                                                    // becomes 130 + 120 - 45 = 205.
                                                    counter = GetProgressLastStepCounter(jobInfo);
                                                    overallProgressCounter = (overallProgressCounter + step.Duration) - counter;
                                                    // Cleared on the first tick, so only this step
                                                    // resumes mid-way and later steps record their
                                                    // progress again.
                                                    jobInfo.SetParameter("_isResumeJob", false);
                                                }
                                                else
                                                {
                                                    // Track for possible resume
                                                    jobInfo.SetParameter("ProgressLastStepCounter", counter);
                                                }

                                                // Check for any cancellations
                                                if (cancelToken.IsCancellationRequested || IsJobCancelled(jobInfo))
                                                {
                                                    // Cancellation shows Stop, clears the position
                                                    // display and the running flag, and returns without
                                                    // sending Finish.
                                                    SetTimerStepCountdownDisplay("Stop");
                                                    SetTimerGroupSetCountDisplay("");
                                                    jobInfo.SetParameter("_isMyTimerRunning", false);
                                                    return;
                                                }

                                                // Skipping to another point of the timer:
                                                // start over from the beginning and fast-forward
                                                if (IsSkipToTimer(jobInfo))
                                                {
                                                    // Clearing the flag means each skip request is
                                                    // handled once. The counters reset because the
                                                    // restarted walk recounts from zero while
                                                    // fast-forwarding.
                                                    jobInfo.SetParameter("_isSkipToTimer", false);
                                                    skipToProgressCounter = GetSkipToProgressCounter(jobInfo);
                                                    progressStepCounter = 0;
                                                    overallProgressCounter = 0;
                                                    isSkipToTimer = true;
                                                    // isRestart makes each enclosing loop break in turn,
                                                    // and the do-while then starts over.
                                                    isRestart = true;
                                                    break;
                                                }

                                                // This is the total amount of seconds elapsed thus far
                                                jobInfo.SetParameter("_overallProgressCounter", overallProgressCounter++);

                                                // Stays empty if formatting throws, so the display
                                                // shows a blank for that second.
                                                string sCounter = "";
                                                try
                                                {
                                                    // Example: 75 seconds shows as 01:15.
                                                    sCounter = TimeSpanToShortForm(TimeSpan.FromSeconds(counter));
                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine(ex);
                                                }

                                                // Setup MessagingCenter to notify UI to display the countdown
                                                SetTimerStepCountdownDisplay(sCounter);

                                                // Pausing this job, we need to resume where we left off
                                                // since this is a one step timer or countdown
                                                if (IsJobPaused(jobInfo))
                                                {
                                                    // The pause flag is cleared so the resumed run does
                                                    // not pause again at once. The resume flag, together
                                                    // with ProgressStepCounter and
                                                    // ProgressLastStepCounter, lets the next Run
                                                    // continue from this second.
                                                    SetTimerStepCountdownDisplay("Pause");

                                                    jobInfo.SetParameter("_isMyTimerRunning", false);
                                                    jobInfo.SetParameter("_isJobPaused", false);
                                                    jobInfo.SetParameter("_isResumeJob", true);
                                                    return;
                                                    // Break out of current loops.  Should resume from 
                                                    // previously stored ProgressStepCounter & ProgressLastStepCounter
                                                }

                                                // Wait for cancellation or next second; a cancellation ends the wait early
                                                // and is handled at the next cancellation check
                                                try
                                                {
                                                    // ConfigureAwait(false) lets the loop continue on a
                                                    // thread-pool thread, so later display messages can
                                                    // reach subscribers from off the UI thread.
                                                    await Task.Delay(1000, cancelToken).ConfigureAwait(false);
                                                }
                                                catch (TaskCanceledException)
                                                {
                                                }
                                            }

                                            // A skip breaks only the countdown loop; this check
                                            // and the ones below carry the break out through
                                            // steps, reps, sets and groups.
                                            if (isRestart) break;

                                            // Keep track for next step for proper count.
                                            jobInfo.SetParameter("_overallProgressCounter", overallProgressCounter);

                                            // The first-pass-only step has been run
                                            if (step.StepType == StepType.Ready && firstPass)
                                                firstPass = false;
                                        }
                                    }
                                } // end of Steps
                                if (isRestart) break;
                            } // end of Reps
                            if (isRestart) break;
                        } // end of Sets
                        // Leaving the group loop lets the do-while test isRestart and begin again
                        // from the first group.
                        if (isRestart) break;
                    } // end of Timer Group
                } while (isRestart);
            }

            // If we are here, then we finished this timer successfully
            // and reset the UI for the next timer to start
            // Setup MessagingCenter to notify UI to display the countdown
            SetTimerGroupSetCountDisplay("");
            // Reached after all groups have run, or at once when no group list was found; pause
            // and cancel return earlier and never send Finish.
            SetTimerStepCountdownDisplay("Finish");
            jobInfo.SetParameter("_isMyTimerRunning", false);
        }

        /// <summary>
        /// The message name doubles as the sender, so a subscriber must use Subscribe&lt;string,
        /// string&gt; with the same name to receive the position text.
        /// </summary>
        private static void SetTimerGroupSetCountDisplay(string setCount)
        {
            MessagingCenter.Send<string, string>("TimerGroupSetCountDisplay", "TimerGroupSetCountDisplay", setCount);
        }

        /// <summary>
        /// Carries the remaining-time text as well as the Stop, Pause and Finish words, all under
        /// one message name.
        /// </summary>
        private static void SetTimerStepCountdownDisplay(string counter)
        {
            MessagingCenter.Send<string, string>("TimerStepCountdownDisplay", "TimerStepCountdownDisplay", counter);
        }

        /// <summary>
        /// Reads a bool flag. When the key is absent, TryGetValue sets obj to null and the result
        /// is false; a stored value that is not a bool makes the cast throw.
        /// </summary>
        private static bool IsJobCancelled(JobInfo jobInfo)
        {
            object obj = false;
            try
            {
                jobInfo.Parameters.TryGetValue("_isJobCancelled", out obj);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            bool val = false;
            if (obj != null)
            {
                val = (bool)obj;
            }

            return val;
        }

        /// <summary>
        /// Same lookup as IsJobCancelled, for the skip request flag.
        /// </summary>
        private static bool IsSkipToTimer(JobInfo jobInfo)
        {
            object obj = false;
            try
            {
                jobInfo.Parameters.TryGetValue("_isSkipToTimer", out obj);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            bool val = false;
            if (obj != null)
            {
                val = (bool)obj;
            }

            return val;
        }
        /// <summary>
        /// Same lookup, for the pause request flag, which Run clears once it has paused.
        /// </summary>
        private static bool IsJobPaused(JobInfo jobInfo)
        {
            object obj = false;
            try
            {
                jobInfo.Parameters.TryGetValue("_isJobPaused", out obj);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            bool val = false;
            if (obj != null)
            {
                val = (bool)obj;
            }

            return val;
        }

        /// <summary>
        /// Same lookup, for the flag this job sets when it pauses and clears on the first resumed
        /// tick.
        /// </summary>
        private static bool IsResumeJob(JobInfo jobInfo)
        {
            object obj = false;
            try
            {
                jobInfo.Parameters.TryGetValue("_isResumeJob", out obj);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            bool val = false;
            if (obj != null)
            {
                val = (bool)obj;
            }

            return val;
        }


        /// <summary>
        /// A missing key yields 0, and then every step plays as new, because no step number is
        /// below 0.
        /// </summary>
        private static int GetProgressStepCounter(JobInfo jobInfo)
        {
            object obj = 0;
            try
            {
                jobInfo.Parameters.TryGetValue("ProgressStepCounter", out obj);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            int val = 0;
            if (obj != null)
            {
                val = (int)obj;
            }

            return val;
        }

        /// <summary>
        /// A missing key yields 0; a resumed step given 0 shows 00:00 for one tick and then moves
        /// on.
        /// </summary>
        private static int GetProgressLastStepCounter(JobInfo jobInfo)
        {
            object obj = 0;
            try
            {
                jobInfo.Parameters.TryGetValue("ProgressLastStepCounter", out obj);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            int val = 0;
            if (obj != null)
            {
                val = (int)obj;
            }

            return val;
        }

        /// <summary>
        /// A target of 0 skips nothing: the first step's 0 &lt; 0 test fails, so it plays from the
        /// start.
        /// </summary>
        private static int GetSkipToProgressCounter(JobInfo jobInfo)
        {
            object obj = 0;
            try
            {
                jobInfo.Parameters.TryGetValue("SkipToProgressCounter", out obj);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            int val = 0;
            if (obj != null)
            {
                val = (int)obj;
            }

            return val;
        }

        /// <summary>
        /// Example: 3725 seconds gives 1:02:05; below one hour the hour part is left out, so 75
        /// seconds gives 01:15.
        /// </summary>
        public static string TimeSpanToShortForm(TimeSpan t)
        {
            string result = "";
            if (t.Hours > 0)
            {
                result = result + $"{Math.Truncate(t.TotalHours)}:";
            }
            result = result + $"{t.Minutes.ToString("00")}:{t.Seconds.ToString("00")}";
            return result;
        }

    }
}
