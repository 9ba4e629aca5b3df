using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using WelvaZa.EnviroCom.Common;
using WelvaZa.EnviroCom.Engine;
using Xunit;

namespace WelvaZa.EnviroCom.Tests
{
    /// <summary>
    /// Runs programs through ProgramRunner.Instance, whose timer ticks on RunnerThread.
    /// </summary>
    public class ProgramRunnerTests
    {
        private readonly List<string> _log = new List<string>();

        private static ProgramViewModel MakeProgram(params string[] durations)
        {
            var program = new ProgramViewModel() { Name = "Program" };
            for (int i = 0; i < durations.Length; i++)
            {
                var item = new ProgramItemViewModel(program.ProgramItems) { Name = "Step " + (i + 1), Duration = durations[i] };
                program.ProgramItems.Add(item);
            }
            return program;
        }

        private void Runner_RunProgramRequest(object sender, RunProgramEventArgs e)
        {
            lock (_log)
                _log.Add(e.ProgramName + "/" + e.Profile.Name);
            e.Success = true;
        }

        private void Runner_EndProgramRequest(object sender, EventArgs e)
        {
            lock (_log)
                _log.Add("end");
        }

        private string[] Log()
        {
            lock (_log)
                return _log.ToArray();
        }

        private void WaitFor(Func<bool> condition, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Starts the program now on the runner thread, with only it in the runner's list, runs
        /// the test body, and puts the runner back as it was.
        /// </summary>
        private void Run(ProgramViewModel program, Action body)
        {
            using (new TestFolder())
            {
                var runner = ProgramRunner.Instance;
                IEnumerable<ProgramModel> previous = null;
                RunnerThread.Run(() =>
                {
                    previous = runner.ProgramList;
                    runner.ProgramList = new ObservableCollection<ProgramModel>()
                    {
                        new ProgramModel() { Name = program.Name, Program = program }
                    };
                    runner.RunProgramRequest += Runner_RunProgramRequest;
                    runner.EndProgramRequest += Runner_EndProgramRequest;
                    program.StartTime = DateTime.Now;
                });
                try
                {
                    body();
                }
                finally
                {
                    RunnerThread.Run(() =>
                    {
                        runner.RunProgramRequest -= Runner_RunProgramRequest;
                        runner.EndProgramRequest -= Runner_EndProgramRequest;
                        runner.ProgramList = previous;
                    });
                }
            }
        }

        [Fact]
        public void TwoStepProgram_RunsEachStepInTurnThenEnds()
        {
            var program = MakeProgram("0:00", "0:00");
            Run(program, () =>
            {
                WaitFor(() => Log().Length >= 3, 15);
                Assert.Equal(new[] { "Program/Step 1", "Program/Step 2", "end" }, Log());

                RunnerThread.Run(() =>
                {
                    Assert.False(program.Enabled);
                    Assert.NotNull(program.StopTime);
                    Assert.False(program.ProgramItems[0].InProgress);
                    Assert.False(program.ProgramItems[1].InProgress);
                });
            });
        }

        [Fact]
        public void StopAllPrograms_EndsRunningProgram()
        {
            var program = MakeProgram("1:00", "0:00");
            Run(program, () =>
            {
                WaitFor(() => Log().Length >= 1, 10);
                // A step of one hour is still running two ticks later.
                Thread.Sleep(2500);
                Assert.Equal(new[] { "Program/Step 1" }, Log());

                RunnerThread.Run(() =>
                {
                    Assert.True(program.InProgress);
                    ProgramRunner.Instance.StopAllPrograms();
                    Assert.False(program.Enabled);
                    Assert.False(program.ProgramItems[0].InProgress);
                });
                Assert.Equal(new[] { "Program/Step 1", "end" }, Log());

                // Once stopped, the program is not started again.
                Thread.Sleep(1500);
                Assert.Equal(new[] { "Program/Step 1", "end" }, Log());
            });
        }
    }
}
