/*
 * A process-wide singleton polls once a second on the dispatcher thread and moves scheduled
 * programs through their timed steps. On each tick, Check handles only the first program in
 * ProgramList whose Enabled is true. It either starts that program once its StartTime has arrived,
 * or moves from a step whose duration has run out to the next step, or finishes the program after
 * its last step. Each step is started through RunProfile, which raises RunProgramRequest and
 * reports success only if a handler sets Success. StopAllPrograms clears the running flags under
 * the same lock that Check uses.
 */
using WelvaZa.EnviroCom.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace WelvaZa.EnviroCom.Engine
{
    public class ProgramRunner : IDisposable
    {
        /// <summary>
        /// The instance is created on first read, so the timer belongs to the dispatcher of the
        /// thread that first reads this property.
        /// </summary>
        public static ProgramRunner Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ProgramRunner();

                return _instance;
            }
        }

        /// <summary>
        /// Handlers must set Success to true. If no handler is attached, or Success is left false,
        /// the step counts as not started and Check tries it again on the next tick.
        /// </summary>
        public event EventHandler<RunProgramEventArgs> RunProgramRequest;
        /// <summary>
        /// Raised when a program's last step runs out, and by StopAllPrograms unless silent is set.
        /// </summary>
        public event EventHandler<EventArgs> EndProgramRequest;


        /// <summary>
        /// Copied with ToList on every tick. Its order decides which enabled program is handled,
        /// because Check stops after the first one.
        /// </summary>
        public IEnumerable<ProgramModel> ProgramList { get; set; }

        private static ProgramRunner _instance = null;

        DispatcherTimer _dispatcherTimer;

        private ProgramRunner()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += onTimer_Tick;
            // With a one-second interval, step end times are noticed up to about a second late.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            _dispatcherTimer.Start();
        }

        private void onTimer_Tick(object sender, EventArgs e)
        {
            Check();
        }

        /// <summary>
        /// Check and StopAllPrograms share this lock, so a stop cannot interleave with a step
        /// change.
        /// </summary>
        private object _checkSync = new object();
        bool _stopAllPrograms = false;

        private void Check()
        {
            if (ProgramList == null || ProgramList.Count() == 0)
                return;

            lock (_checkSync)
            {
                var programs = ProgramList.ToList();

                foreach (ProgramModel item in programs)
                {
                    // ProgramViewModel.Enabled is true only while the program is running or
                    // scheduled (StartTime set, StopTime null), so programs that have stopped or
                    // were never scheduled are skipped.
                    if (item.Program.Enabled == false)
                        continue;

                    DateTime dt = DateTime.Now;

                    if (item.Program.InProgress)
                    {
                        // если список программ пуст
                        if (item.Program.ProgramItems.Count == 0)
                        {
                            item.Program.StartTime = dt;
                            item.Program.StopTime = dt;
                            break;
                          
                        }

                        // Looks for the step currently marked InProgress. Steps before it are
                        // already done.
                        for (int x = 0; x < item.Program.ProgramItems.Count; x++)
                        {
                            ProgramItemViewModel profileItem = item.Program.ProgramItems[x];

                            if (profileItem.InProgress)
                            {
                                // Example: a step started at 10:00 with Duration "1:30" gives
                                // TotalMinutes 90, so it ends at 11:30. Until then the tick leaves
                                // it alone.
                                DateTime stopTime = profileItem.StartTime.Value.AddMinutes(profileItem.TotalMinutes);

                                if (stopTime > dt)
                                {
                                    break;
                                }

                                // если есть следующая программа, то запускаем ее
                                if (x < item.Program.ProgramItems.Count - 1)
                                {
                                    // следующая программа
                                    ProgramItemViewModel nextProfileItem = item.Program.ProgramItems[x + 1];

                                    // The next step is started before the current one is cleared.
                                    // If the start fails, the current step stays InProgress and
                                    // the switch is retried on the next tick.
                                    if (!RunProfile(item.Program, nextProfileItem))
                                        break;

                                    profileItem.InProgress = false;
                                    break;
                                }
                                else
                                {
                                    // Setting StopTime while InProgress becomes false makes
                                    // Enabled false, so later ticks skip this program.
                                    profileItem.InProgress = false;
                                    item.Program.StopTime = dt;
                                    item.Program.InProgress = false;

                                    OnEndProgram();
                                    break;
                                }
                            }
                        }

                        // Only one running program is advanced per tick, even if it had nothing to
                        // do.
                        break;
                    }
                    else
                    {
                        // если список программ пуст, то сразу стоп
                        if (item.Program.ProgramItems.Count == 0)
                        {
                            // With no steps, StopTime is set and InProgress stays false, so
                            // Enabled turns false and the program drops out from the next tick.
                            item.Program.StartTime = dt;
                            item.Program.StopTime = dt;
                            break;
                        }

                        // A null StartTime means the program starts at once.
                        if (item.Program.StartTime != null)
                        {
                            // если по расписанию еще не пришло время запуска
                            if (item.Program.StartTime.Value > dt)
                                break;
                        }

                        // если при запуске вернулась ошибка, то пропускаем
                        bool result = RunProfile(item.Program, item.Program.ProgramItems[0]);
                        // On failure the program is not marked running, so the same start is tried
                        // again on the next tick, although RunProfile has already flagged the
                        // first step.
                        if (result == false)
                            break;

                        // Overwrites the scheduled time with the moment the program actually
                        // started.
                        item.Program.StartTime = dt;
                        item.Program.InProgress = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Flags the step as running and stamps its start time before raising RunProgramRequest, so
        /// handlers see it already active. Returns the Success value the handlers left, which is
        /// false when none are attached. A null program Name throws at ToString.
        /// </summary>
        public bool RunProfile(ProgramViewModel program, ProgramItemViewModel profile)
        {
            _stopAllPrograms = false;
            profile.StartTime = DateTime.Now;
            profile.InProgress = true;


            RunProgramEventArgs e = new RunProgramEventArgs()
            {
                Profile = profile,
                ProgramName = program.Name.ToString()
            };

            OnRunProgram(e);

            return e.Success;
        }

        /// <summary>
        /// Raises EndProgramRequest first, unless silent, even when the list is empty. Then, for
        /// every enabled program, it clears InProgress and sets StopTime, which makes Enabled false
        /// so Check ignores those programs, and clears every step's flag.
        /// </summary>
        public void StopAllPrograms(bool silent=false)
        {
            _stopAllPrograms = true;

            if (silent == false)
                OnEndProgram();

            if (ProgramList == null || ProgramList.Count() == 0)
                return;

            lock (_checkSync)
            {
                var programs = ProgramList.ToList();

                DateTime dt = DateTime.Now;

                foreach (ProgramModel item in programs)
                {
                    if (item.Program.Enabled == false)
                        continue;

                    item.Program.StopTime = dt;
                    item.Program.InProgress = false;

                    foreach (ProgramItemViewModel profileItem in item.Program.ProgramItems)
                    {
                        profileItem.InProgress = false;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check. Handlers run synchronously, so
        /// Success is final when RunProfile reads it.
        /// </summary>
        private void OnRunProgram(RunProgramEventArgs e)
        {
            EventHandler<RunProgramEventArgs> handler = this.RunProgramRequest;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnEndProgram()
        {
            EventHandler<EventArgs> handler = this.EndProgramRequest;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only stops the timer. Instance keeps returning this same object afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_dispatcherTimer != null)
                _dispatcherTimer.Stop();
        }
    }

    /// <summary>
    /// Success starts out false and is only set by a RunProgramRequest handler.
    /// </summary>
    public class RunProgramEventArgs: EventArgs
    {
        public string ProgramName { get; set; }
        public ProgramItemViewModel Profile { get; set; }
        public bool Success { get; set; }
    }
}
