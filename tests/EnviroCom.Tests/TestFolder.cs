using System;
using System.IO;
using WelvaZa.EnviroCom.Common;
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
}
