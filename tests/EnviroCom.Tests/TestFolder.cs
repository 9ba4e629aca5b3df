using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using WelvaZa.EnviroCom.Common;
using WelvaZa.EnviroCom.Engine;
using Xunit;

// The program keeps its configuration, log and calibration in static state, so the tests run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvaZa.EnviroCom.Tests
{
    /// <summary>
    /// Gives a test its own application-data folder (Mono follows XDG_CONFIG_HOME for it), so its
    /// settings and log files stay apart, and starts it from the default configuration.
    /// </summary>
    public class TestFolder : IDisposable
    {
        public string Path { get; private set; }

        /// <summary>
        /// Creates ProgramRunner.Instance on the runner thread before any test makes a ViewModel.
        /// </summary>
        static TestFolder()
        {
            RunnerThread.Start();
        }

        public TestFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "envirocom-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path);
            ConfigurationManager.SaveConfiguration(new ConfigurationModel());
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// A background thread running a dispatcher loop that owns ProgramRunner.Instance, so the
    /// runner's DispatcherTimer ticks there whichever pool thread a test runs on.
    /// </summary>
    internal static class RunnerThread
    {
        private static readonly object _sync = new object();

        public static Dispatcher Dispatcher { get; private set; }

        public static void Start()
        {
            lock (_sync)
            {
                if (Dispatcher != null)
                    return;

                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    Dispatcher = Dispatcher.CurrentDispatcher;
                    var runner = ProgramRunner.Instance;
                    ready.Set();
                    // Mono's loop lets a handler's exception out and leaves its frame marked as
                    // running, so each exception is followed by a new frame.
                    while (true)
                    {
                        try
                        {
                            Dispatcher.PushFrame(new DispatcherFrame());
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
            }
        }

        /// <summary>
        /// Runs the action on the runner thread and waits for it (Mono's Dispatcher.Invoke throws
        /// NotImplementedException).
        /// </summary>
        public static void Run(Action action)
        {
            Exception error = null;
            var done = new ManualResetEvent(false);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    done.Set();
                }
            }));
            if (!done.WaitOne(TimeSpan.FromSeconds(10)))
                throw new TimeoutException("The runner thread did not run the action.");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
