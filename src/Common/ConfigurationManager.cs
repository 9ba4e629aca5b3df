/*
 * Works out where the application keeps its files, and loads, caches and saves one shared settings
 * record as JSON. The file paths sit under the user's roaming application-data folder, which is
 * created on any read if missing; reports go under the temp folder instead. Configuration calls
 * LoadConfiguration on first access and keeps the result in a static field. SaveConfiguration
 * replaces that field before writing, so later reads see the new record even if the write fails. A
 * load that fails logs the error, moves the unreadable file aside and writes defaults in its
 * place.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace WelvaZa.EnviroCom.Common {
    public class ConfigurationManager {
        public const string ApplicationDataFolder = "WelvaZa";
        public const string ConfigurationFileName = "envirocom.config";
        public const string LogFileName = "envirocom.log";
        public const string CalibrationHistoryFileName = "calibrationHistory.log";
        public const string CalibrationFileName = "calibration.dat";
        
        /// <summary>
        /// Null until the first Configuration read or the first SaveConfiguration call.
        /// </summary>
        private static ConfigurationModel _configuration = null;

        /// <summary>
        /// Checks for and creates the folder on every read, so any of the combined file paths below
        /// can be written without further setup.
        /// </summary>
        public static string AppDataPath {
            get {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationDataFolder);
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public static string ReportsPath {
            get {
                // A "reports" subfolder of the temp path, created on demand like the data folder.
                string path = Path.Combine(Path.GetTempPath(), "reports");
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public static string ApplicationOutputDirectory {
            get {
                // The folder of the running assembly's file, not the data folder.
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        public static string ConfigurationFilePath {
            get {
                return Path.Combine(ConfigurationManager.AppDataPath, ConfigurationManager.ConfigurationFileName);
            }
        }

        public static string LogFilePath {
            get {
                return Path.Combine(ConfigurationManager.AppDataPath, ConfigurationManager.LogFileName);
            }
        }

        public static string CalibrationHistoryFilePath {
            get {
                return Path.Combine(ConfigurationManager.AppDataPath, ConfigurationManager.CalibrationHistoryFileName);
            }
        }

        public static string CalibrationFilePath {
            get {
                return Path.Combine(ConfigurationManager.AppDataPath, ConfigurationManager.CalibrationFileName);
            }
        }

        /// <summary>
        /// Later reads return the same instance, so in-memory edits are seen by every caller but
        /// reach disk only through SaveConfiguration.
        /// </summary>
        public static ConfigurationModel Configuration {
            get {
                if (_configuration == null) {
                    _configuration = LoadConfiguration();
                }
                return _configuration;
            }
        }

        /// <summary>
        /// Only static members are used, so instances are never created.
        /// </summary>
        private ConfigurationManager() {

        }

        /// <summary>
        /// Returns a usable model in every case: the file's contents, defaults for a missing or
        /// empty file, or defaults after a failed read or parse.
        /// </summary>
        public static ConfigurationModel LoadConfiguration() {
            ConfigurationModel configuration = null;
            string path;
            string data;
            string rename;
            try {
                path = ConfigurationManager.ConfigurationFilePath;
                // Writing defaults first lets the read below succeed and return them;
                // SaveConfiguration also caches this default instance.
                if (!File.Exists(path)) {
                    configuration = new ConfigurationModel();
                    ConfigurationManager.SaveConfiguration(configuration);
                }
                data = File.ReadAllText(path);
                // An empty file deserialises to null, so the defaults are used for it.
                configuration = JsonConvert.DeserializeObject<ConfigurationModel>(data) ?? new ConfigurationModel();
                return configuration;
            } catch (Exception ex) {
                // Reached on unreadable JSON or I/O errors, including a failed read right after a
                // failed default write.
                Logger.Log(Logger.LogLevel.Error, ex.Message, ex);
                configuration = new ConfigurationModel();
                // A failed rename is ignored so that defaults are still saved; SaveConfiguration
                // then deletes the old file if it is still there.
                try {
                    rename = ConfigurationManager.ConfigurationFilePath;
                    if (File.Exists(rename)) {
                        // The original name gains a 17-digit timestamp down to milliseconds plus
                        // ".bak", so repeated failures keep separate backups.
                        string renameTo = string.Format("{0}.{1}.bak", rename, DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                        File.Move(rename, renameTo);
                    }
                } catch (Exception) { }
                // The defaults written here also become the cached configuration.
                ConfigurationManager.SaveConfiguration(configuration);
            }
            return configuration;
        }

        /// <summary>
        /// Write errors are logged, not thrown, so callers cannot tell whether the file was
        /// updated.
        /// </summary>
        public static void SaveConfiguration(ConfigurationModel configuration) {
            ConfigurationManager._configuration = configuration;
            try {
                string data = JsonConvert.SerializeObject(configuration);
                string path = ConfigurationManager.ConfigurationFilePath;
                // The old file is removed before writing, so if the write then fails, no file
                // remains and the next load writes defaults.
                if (File.Exists(path)) {
                    File.Delete(path);
                }
                File.WriteAllText(path, data);
            } catch (Exception ex) {
                Logger.Log(Logger.LogLevel.Error, ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Newtonsoft calls this constructor before applying the JSON, so keys absent from an older
    /// file keep the defaults set here, and the two lists are filled rather than replaced.
    /// </summary>
    [Serializable]
    public class ConfigurationModel {
        public string SerialPortName { get; set; }
        public bool StartWithHomeScreen { get; set; }
        public string SMTPHost { get; set; }
        public int SMTPPort { get; set; }
        public bool SMTPSSL { get; set; }
        public string SMTPLogin { get; set; }
        public string SMTPPassword { get; set; }
        public string SMTPEmailFrom { get; set; }
        public string SMTPNameFrom { get; set; }
        public string AlarmMessageSubject { get; set; }
        public string AlarmMessage { get; set; }
        public string AlarmMessageTo { get; set; }
        public string CalibrationMessageSubject { get; set; }
        public string AdminLogin { get; set; }
        public string AdminPassword { get; set; }

        public List<ProfileModel> Profiles { get; set; }
        public List<ProgramModel> Programs { get; set; }

        public ConfigurationModel() {
            Profiles = new List<ProfileModel>();
            Programs = new List<ProgramModel>();
            StartWithHomeScreen = true;
            SerialPortName = "COM1";
            AlarmMessageSubject = "Enviro-Genie Temperature Alarm Notification!";
            AlarmMessage = "Chamber temperature of Enviro-Genie Incubator has exceeded the allowable threshold. Inspect the Incubator for unwanted interruptions or leakage.";
            CalibrationMessageSubject = "Your Enviro-Genie Calibration Report is ready";
        }
    }

    /// <summary>
    /// Pairs a name with a settings view-model so several can be stored in the configuration's
    /// list.
    /// </summary>
    [Serializable]
    public class ProfileModel {
        public string Name { get; set; }
        public SettingsViewModel Profile { get; set; }
    }

    [Serializable]
    public class ProgramModel {
        public string Name { get; set; }
        public ProgramViewModel Program { get; set; }
    }
}
