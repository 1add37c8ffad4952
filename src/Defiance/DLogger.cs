/*
 * Central logging for the game. Each Log, Error or DLog call builds a LogData and passes it
 * through TryWriteToLog. Once SetUpStaticSettings has run, that method queues the entry's plain
 * text for a rotating DLogger-N.log file or a named file. It then raises OnWriteLog, hands the
 * entry to every live Tracker whose severity, thread and tag filters match, and sends it to
 * Unity's console through the main-thread queue when its severity or tags qualify. All of this
 * reads one lazily created DLoggerSettings object, which LoadSettings fills from
 * DLoggerSettings.json in the persistent data folder and SaveSettings writes back, including each
 * rotation. Trackers add themselves to a shared dictionary when built and, when disposed, remove
 * themselves and log a summary of what they collected.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using QFSW.QC;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Defiance
{
    /// <summary> 
    /// <para>
    /// Custom logging system. Critical for debugging both in code and in release.
    /// </para>
    /// </summary>
    [CommandPrefix("DLogger.")]
    public static class DLogger
    {
        /// <summary>
        /// Edited in Unity's inspector through Serializable and the Header and Tooltip attributes,
        /// and stored as indented JSON with enums written as names. When DLoggerSettings.json is
        /// missing or fails to parse, these field defaults are the values in use.
        /// </summary>
        [Serializable]
        public class DLoggerSettings
        {
            [Header("Logging Details")]
            [Tooltip("Always show the log's current Thread Id in the log. By default, Thread Ids will only print if the current Thread Id is not the main thread's Id.")]
            public bool alwaysPrintThreadId;
            [Tooltip("The minimum severity level to force display of a log.")]
            public ErrorSeverity printToUnityAtMinimumSeverityLevel = ErrorSeverity.Benign;
            [Tooltip("Always show the log's id in the log. This can be useful for finding an individual log in one of the log files after seeing it in Unity.")]
            public bool printLogId = true;
            [Tooltip("Shows the timestamp for the user.")]
            public bool printRealTimestamp = true;
            [Tooltip("Will print logs on successful try/catch statements. This can produce a lot of bloat, so only turn it on if you're ready for a deluge of information.")]
            public bool logSuccessfulTryCatch;
            [Tooltip("Not really in use. What verbosity level we will display."), Obsolete]
            public byte verboseLevel;

            [Header("Log File Settings")]
            [Tooltip("The maximum size each file size will grow to, in bytes. If we exceed a file's maximum size, we will start writing to another file. This can help with slow loading speeds of individual logging files.")]
            public long maxFileSizeInBytes = 5_000_000;
            [Tooltip("The maximum number of log files we will write to. If we hit the maximum count, we will erase the first log file and start writing to it; and delete subsequent files as we reach them.")]
            public int maxFileCount = 2;
            [Tooltip("The id of the current log file we're writing to. We don't recommend editing this, but if it helps you track something down, go for it.")]
            public int currentLogFile;

            [Header("Process Tag Settings")]
            [Tooltip("Will print the stack trace for any logs that contain these process tags.")]
            [SerializeField] public List<ProcessTag> printStackTraceIfTagPresent = new List<ProcessTag> { ProcessTag.Error };
            [Tooltip("Will print all logs with these process tags to Unity's log and to Quantum Console.")]
            [SerializeField] public List<ProcessTag> printToUnityLogIfTagPresent = new List<ProcessTag> { ProcessTag.Error,
            ProcessTag.Logger
            };
            [Tooltip("Will read all trackers with these tags. Trackers can take a lot of resources, so keep this blank if you don't want to use any trackers.")]
            [SerializeField] public List<ProcessTag> readTrackersIfTagPresent = new List<ProcessTag>();
        }

        /// <summary>
        /// Collects the logs that arrive between its construction and Dispose, usually inside a
        /// using block, and writes a summary of them as a Tracker-tagged log.
        /// </summary>
        public class Tracker : IDisposable
        {
            /// <summary>
            /// A single id source shared by all trackers. Its ids are the keys of DLogger.trackers,
            /// so no two live trackers collide.
            /// </summary>
            static ConcurrentId idGetter = new ConcurrentId();
            public bool active;

            public ulong Id { get; private set; }
            public string Message { get; private set; } = "NA";
            public ProcessTag[] Tags { get; private set; } = new ProcessTag[0];
            public ErrorSeverity MinimumSeverityLevel { get; private set; }
            /// <summary>
            /// Filled by TryWriteToLog for each matching log while this tracker is registered.
            /// </summary>
            public List<LogData> logData = new List<LogData>();
            /// <summary>
            /// When true, only logs whose threadId equals the ThreadId captured in the constructor
            /// are collected. Logs from other threads are skipped.
            /// </summary>
            public bool isOnlyTrackingCurrentThread = true;
            public DateTime StartTime { get; private set; }
            public DateTime? EndTime { get; private set; }
            public int ThreadId { get; private set; }

            public bool IsTracking => EndTime == null;

            public int Count => logData.Count;

            /// <summary>
            /// Counts every collected log tagged Error, whatever its severity.
            /// </summary>
            public int Errors => logData.Where(x => x.tags.Contains(ProcessTag.Error)).Count();

            public double Duration { 
                get { 
                    // Uses the current time while still tracking. An ongoing tracker therefore
                    // reports elapsed milliseconds so far, and a finished one reports its fixed
                    // span.
                    TimeSpan span = (EndTime ?? DateTime.Now) - StartTime; 
                    return span.TotalMilliseconds; } 
            }

            string stringValue;

            public Tracker(string message, ErrorSeverity minimumSeverityLevel = ErrorSeverity.None, bool addRegardlessOfSettings = false, params ProcessTag[] tags)
            {
                // Unless forced, a tracker is only built fully when one of its tags is listed in
                // readTrackersIfTagPresent. Otherwise active stays false, it is never registered
                // and Dispose does nothing.
                if (!addRegardlessOfSettings)
                {
                    if (!DLogger.Settings.readTrackersIfTagPresent.ContainsAny(tags)) return;
                }

                active = true;

                Message = message;
                Tags = tags;
                MinimumSeverityLevel = minimumSeverityLevel;

                StartTime = DateTime.Now;
                Id = idGetter.GetNextId();
                ThreadId = Thread.CurrentThread.ManagedThreadId;

                // Registered before the Started log is written. That log can therefore land in
                // this tracker's own logData when its tags and severity match.
                DLogger.trackers.TryAdd(Id, this);

                DLogger.Log(GetHeaderText("Started"), ProcessTag.Tracker);
            }

            public void Dispose()
            {
                if (active)
                {
                    // active is never cleared, so a second Dispose reaches StopTracking again and
                    // hits the already-finished branch.
                    StopTracking();
                }

                GC.SuppressFinalize(this);
            }

            void StopTracking()
            {
                if (!IsTracking)
                {
                    // Reached when StopTracking runs after EndTime is set, for example on a second
                    // Dispose of the same tracker.
                    DLogger.Error(756, $"Tried to stop a Tracker when it had already finished. {this}", ProcessTag.Tracker);
                    return;
                }

                EndTime = DateTime.Now;
                // Removed before the results log is written, so the summary is not collected by
                // the tracker it describes.
                DLogger.trackers.TryRemove(Id, out _);

                DLogger.Log(GetResultsText(), ProcessTag.Tracker);
            }

            string GetStringOfIdsOfLogsWithTags(params ProcessTag[] tag)
            {
                StringBuilder builder = new StringBuilder();
                // Lists the ids of matching logs back to back. For example, error logs with ids 4
                // and 9 give "[4][9]".
                foreach (LogData data in logData.Where(x => x.tags.ContainsAny(tag)).ToList())
                {
                    builder.Append($"[{data.logId}]");
                }

                return builder.ToString();
            }

            string GetHeaderText(string stateMessage)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append($"[TrackerId:{Id}] {stateMessage}: {Message} LogTags: ");

                foreach (ProcessTag tag in Tags)
                {
                    builder.Append(DLogger.GetTagAsPlainText(tag));
                }

                // Reads the current flag each time, so a change made after construction appears in
                // later headers.
                if (isOnlyTrackingCurrentThread) 
                {
                    builder.Append("[OnlyTrackingCurrentThread]");
                }

                return builder.ToString();
            }

            public string GetResultsText()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(GetHeaderText(EndTime == null ? "Ongoing" : "Completed"));
                builder.AppendLine();

                builder.AppendLine($"Count: {Count}");
                builder.AppendLine($"Errors: {Errors} {GetStringOfIdsOfLogsWithTags(ProcessTag.Error)}");

                builder.Append($"Duration: {Duration}");

                return builder.ToString();
            }

            public override string ToString()
            {
                // Built once on the first call and cached with the state word "ToString". A later
                // change to isOnlyTrackingCurrentThread is not reflected.
                if (stringValue == null) stringValue = GetHeaderText("ToString");
                return stringValue;
            }
        }

        private static DLoggerSettings settings;
        public static DLoggerSettings Settings { 
            get {
                // Created on first access, so this getter never returns null, even before
                // LoadSettings runs.
                if (settings == null) settings = new DLoggerSettings();
                return settings;
            }
            private set {
                settings = value;
            }
        }

        /// <summary>
        /// The managed id of whichever thread calls SetUpStaticSettings.
        /// </summary>
        public static int MainThreadId { get; private set; }

        /// <summary>
        /// Raised for every log that reaches TryWriteToLog, on the thread that logged it, before
        /// tracker and console filtering. Subscribers also see logs hidden from the console.
        /// </summary>
        public static event Action<LogData> OnWriteLog;

        /// <summary>
        /// Stays false until SetUpStaticSettings finishes. Until then, logs reach trackers, the
        /// event and the console but are not written to any file.
        /// </summary>
        static bool IsUsingExternalDLoggerFile = false;
        static string folderPath = "";
        public static string FolderPath { 
            get {
                // Until SetUpStaticSettings assigns the persistent data path, this reports error
                // 755 but still returns the unassigned value. That error skips file writes because
                // IsUsingExternalDLoggerFile is still false.
                if (folderPath == "") Error(755, "Tried to access FolderPath before initialization. Something is trying to access DLogger before it has been initialized.", ProcessTag.Logger);
                return folderPath;
            } 
        }
        /// <summary>
        /// Recomputed on each access from currentLogFile. After a rotation moves currentLogFile
        /// from 1 to 0, this points to {folder}/DLogger-0.log.
        /// </summary>
        public static string FilePathLog => GetLogFilePathForLogId(Settings.currentLogFile);
        public static string FilePathSettings => FolderPath + $"/DLoggerSettings.json";

        /// <summary>
        /// Every file write is queued here instead of done inline, so rotation and appends run in
        /// queue order.
        /// </summary>
        static ActionQueue loggingQueue = new ActionQueue();
        static ConcurrentDictionary<ulong, Tracker> trackers = new ConcurrentDictionary<ulong, Tracker>();

        /// <summary>
        /// Flushed and cleared at the end of LoadSettings. Entries are only added when
        /// TryWriteToLog sees Settings as null.
        /// </summary>
        static List<LogData> initializationQueue = new List<LogData>();

        static DLogger()
        {
            // Only runs the setup outside play mode. During play, file output stays off until
            // SetUpStaticSettings is called.
            if (!Application.isPlaying)
            {
                SetUpStaticSettings();
            }
        }

        public static void SetUpStaticSettings()
        {
            // Must come first, because LoadSettings and FilePathLog both build their paths from
            // folderPath.
            folderPath = Application.persistentDataPath;
            MainThreadId = Thread.CurrentThread.ManagedThreadId;

            LoadSettings();

            // Checked after LoadSettings because loading can change currentLogFile and with it the
            // log file path.
            if (!File.Exists(FilePathLog))
            {
                File.Create(FilePathLog).Dispose();
            }

            // Set last, so problems reported while loading settings go only to the console and
            // trackers and never to a file.
            IsUsingExternalDLoggerFile = true;
        }

        public static void LoadSettings()
        {
            if (Settings == null)
            {
                Settings = new DLoggerSettings();
            }

            DLoggerSettings loadedSettings = null;

            if (File.Exists(FilePathSettings))
            {
                string text = null;
                // If reading fails, text stays null. Deserializing a null string then throws, and
                // the parse step below reports the failure as well.
                TryCatchHelper(() => text = File.ReadAllText(FilePathSettings), () => "reading text from file " + FilePathSettings, ProcessTag.Logger);

                bool success = TryCatchHelper(() => loadedSettings = JsonConvert.DeserializeObject<DLoggerSettings>(text, GetJsonSerializerSettings()), () => "parsing a Settings instance from " + FilePathSettings, ProcessTag.Logger);

                // A parse that throws leaves loadedSettings unreliable, so it is cleared and the
                // current settings are kept. JSON text of null also yields null and has the same
                // effect.
                if (!success)
                {
                    loadedSettings = null;
                }
            }

            if (loadedSettings != null)
            {
                Settings = loadedSettings;
            }

            // Always written back. A first run therefore creates the file with defaults, and a
            // loaded file is rewritten in this serializer's format.
            SaveSettings();

            foreach (var item in initializationQueue)
            {
                TryWriteToLog(item);
            }

            initializationQueue.Clear();
        }

        static void SaveSettings()
        {
            string json = null;

            // If serialization fails, json stays null and the write below is still attempted with
            // it.
            TryCatchHelper(() => json = JsonConvert.SerializeObject(Settings, Formatting.Indented, GetJsonSerializerSettings()), () => $"converting {Settings} to a JSON string", ProcessTag.Logger);
            TryCatchHelper(() => File.WriteAllText(FilePathSettings, json), () => "saving logger settings to " + FilePathSettings, ProcessTag.Logger);
        }

        /// <summary>
        /// Replaces the settings, saves it and then loads it.
        /// </summary>
        public static void ReplaceSettings(DLoggerSettings newSettings)
        {
            // After saving, the reload replaces Settings with a freshly deserialized copy when
            // parsing succeeds. Callers holding newSettings then no longer hold the live object.
            Settings = newSettings;
            SaveSettings();
            LoadSettings();
        }

        static void WriteLogToFile(string input)
        {
            // The plain-text entry is captured in the closure and only written when loggingQueue
            // runs the action.
            loggingQueue.Add(() => { WriteLogToFileInternal(input); });
        }

        static void WriteLogToFile(string input, string filename)
        {
            // Writes to a separate DLogger-{filename}.log that never rotates.
            loggingQueue.Add(() => { WriteLogToSpecificFileInternal(input, filename); });
        }

        /// <summary>
        /// This shouldn't be threaded, only called on the logging thread.
        /// </summary>
        static void WriteLogToFileInternal(string input)
        {
            try
            {
                // Rotation happens before the append. For example, with maxFileCount 2 and
                // DLogger-1.log over the limit, currentLogFile becomes 2, wraps to 0, is saved,
                // and DLogger-0.log is deleted so this entry starts a fresh file.
                if (File.Exists(FilePathLog)) // Check for size increases
                {
                    if (new FileInfo(FilePathLog).Length > Settings.maxFileSizeInBytes)
                    {
                        Settings.currentLogFile++;

                        if (Settings.currentLogFile >= Settings.maxFileCount)
                        {
                            Settings.currentLogFile = 0;
                        }

                        // Saved right away so the chosen file survives a restart. FilePathLog
                        // below already resolves to the new index.
                        SaveSettings();

                        // The file being reused held the oldest logs. Deleting it keeps the total
                        // to at most maxFileCount files.
                        if (File.Exists(FilePathLog))
                        {
                            File.Delete(FilePathLog);
                        }
                    }
                }

                File.AppendAllText(FilePathLog, input);
            } catch (Exception e)
            {
                // Reported through Unity directly rather than DLogger.Error, which would queue
                // another file write through this same path.
                Debug.LogError("Failed to write to DLogger's log file, " + FilePathLog + ". " + e.ToString());
            }
        }

        static void WriteLogToSpecificFileInternal(string input, string filename)
        {
            // Built from FolderPath each time. The filename is inserted as given, with no size
            // check or rotation.
            string path = FolderPath + "/DLogger-" + filename + ".log";

            try
            {
                File.AppendAllText(path, input);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to write to log file, " + path + ". " + e.ToString());
            }
        }

        #region ConsoleFunctions
        [Command]
        static void GetLogTags()
        {
            // Prints the tags that currently force console output, joined with commas.
            Log(Settings.printToUnityLogIfTagPresent.ToStringList(", "), ProcessTag.Logger);
        }

        [Command]
        static void TrackLogTag(ProcessTag logTag)
        {
            // Ignores duplicates and does not save when nothing changed.
            if (Settings.printToUnityLogIfTagPresent.Contains(logTag))
            {
                Log($"LogTag {logTag} is already being tracked.", ProcessTag.Logger);
                return;
            }

            Settings.printToUnityLogIfTagPresent.Add(logTag);
            Log($"Now outputting logs with LogTag {logTag}.", ProcessTag.Logger);

            // Saved so the added tag persists into the next session through LoadSettings.
            SaveSettings();
        }

        [Command]
        static void UntrackLogTag(ProcessTag logTag)
        {
            if (!Settings.printToUnityLogIfTagPresent.Contains(logTag))
            {
                Log($"LogTag {logTag} was not being tracked.", ProcessTag.Logger);
                return;
            }

            // Removes only the first matching entry, and the Contains check above makes sure there
            // is one.
            Settings.printToUnityLogIfTagPresent.Remove(logTag);
            Log($"No longer tracking logs with LogTag {logTag}.", ProcessTag.Logger);

            SaveSettings();
        }
        #endregion

        static JsonSerializerSettings GetJsonSerializerSettings()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();

            // Writes and reads enums such as ProcessTag and ErrorSeverity as their names instead
            // of numbers.
            settings.Converters.Add(new StringEnumConverter());
            // Replace makes Newtonsoft assign the lists read from JSON. Otherwise it would add
            // them to the lists that DLoggerSettings already creates with default tags,
            // duplicating entries such as Error.
            settings.ObjectCreationHandling = ObjectCreationHandling.Replace;

            return settings;
        }

        public static LogData Log(string message, params ProcessTag[] tags)
        {
            // Plain logs always have code 0 and severity None. Without a listed tag or a low
            // printToUnityAtMinimumSeverityLevel, they are only written to the file and trackers.
            LogData data = new LogData(0, message, ErrorSeverity.None, tags);
            TryWriteToLog(data);
            return data;
        }

        public static LogData LogToSpecificFile(string filename, string message, params ProcessTag[] tags)
        {
            // The filename selects the DLogger-{filename}.log branch in TryWriteToLog.
            LogData data = new LogData(0, message, ErrorSeverity.None, tags);
            TryWriteToLog(data, filename);
            return data;
        }

        public static LogData Error(string message, params ProcessTag[] tags)
        {
            // Error overloads pass ProcessTag.Error separately from the caller's tags. The
            // overloads without a severity argument use Critical, which maps to Debug.LogError in
            // TryWriteToLog.
            LogData data = new LogData(0, message, ErrorSeverity.Critical, ProcessTag.Error, tags);
            TryWriteToLog(data);
            return data;
        }

        public static LogData Error(int code, string message, params ProcessTag[] tags)
        {
            LogData data = new LogData(code, message, ErrorSeverity.Critical, ProcessTag.Error, tags);
            TryWriteToLog(data);
            return data;
        }

        public static LogData Error(int code, string message, ErrorSeverity severity, params ProcessTag[] tags)
        {
            LogData data = new LogData(code, message, severity, ProcessTag.Error, tags);
            TryWriteToLog(data);
            return data;
        }

        public static LogData Error(string message, ErrorSeverity severity, params ProcessTag[] tags)
        {
            LogData data = new LogData(0, message, severity, ProcessTag.Error, tags);
            TryWriteToLog(data);
            return data;
        }

        // Extensions

        public static Exception DLog(this Exception exception)
        {
            // Logs the full exception text, including the stack trace that Exception.ToString
            // adds, and returns the same instance so the call can be used inline, as in "throw
            // e.DLog()".
            var logData = new LogData(0, exception.ToString(), ErrorSeverity.Critical, ProcessTag.Error, ProcessTag.Core);
            TryWriteToLog(logData);

            return exception;
        }

        public static void Assert(bool condition, Func<string> failedMessageGenerator, params ProcessTag[] tags)
        {
            if (!condition)
            {
                // The message generator only runs when the condition fails, so building a costly
                // message costs nothing on success.
                Error(failedMessageGenerator(), tags.Add(ProcessTag.Assert));
            }
        }

        public static Tracker Track(string message, params ProcessTag[] tags)
        {
            // Because addRegardlessOfSettings is false, the returned tracker stays inactive unless
            // one of its tags is in readTrackersIfTagPresent.
            return new Tracker(message, ErrorSeverity.None, false, tags);
        }

        public static Tracker TrackErrors(string message, bool addRegardlessOfSettings = true)
        {
            // Passes no tags, and TryWriteToLog treats an empty tag list as a match for every log.
            // The tracker therefore collects all logs of at least Critical severity from the
            // creating thread.
            return new Tracker(message, ErrorSeverity.Critical, addRegardlessOfSettings);
        }

        /// <summary>
        /// The first tag always leads, followed by the others in sorted order with duplicates
        /// removed. For example, Error plus (Saving, Core, Saving) gives Error, then Saving and
        /// Core in enum order.
        /// </summary>
        public static ProcessTag[] GetSortedListWithAddedType(ProcessTag startWith, params ProcessTag[] contexts)
        {
            List<ProcessTag> list = contexts.Distinct().ToList();
            list.Sort();
            List<ProcessTag> newList = new List<ProcessTag>();
            newList.Add(startWith);
            newList.AddRangeDistinct(list);

            return newList.ToArray();
        }

        /// <summary>
        /// This function makes it much easier to store a lot of message passing when trying something that might fail, and lets you save the message to an arbitrary log type.
        /// </summary>
        public static bool TryCatchHelper(Action action, Func<string> getMessage, params ProcessTag[] contexts)
        {
            try
            {
                action();

                // getMessage runs even when success logging is off. If it throws here, the catch
                // below handles it and the method returns false although action completed.
                string message = getMessage();
                if (Settings.logSuccessfulTryCatch)
                {
                    Log("Success " + message, contexts);
                }

                return true;
            }
            catch (Exception e)
            {
                // The exception is logged first, then the caller's description. A failing
                // description falls back to logging its own exception and a fixed line.
                Error(e.ToString(), contexts);

                try
                {
                    string message = getMessage();
                    Error("Error " + message, contexts);
                }
                catch (Exception f)
                {
                    Error(f.ToString(), contexts);
                    Error("Failed to log detailed Error for action.", contexts);
                }
            }

            return false;
        }

        // Needs to be async so the bool can be return back
        public static async Task<bool> TryCatchHelperMultithreaded(Action action, Func<string> getMessage, params ProcessTag[] contexts)
        {
            bool response = false;
            // response is assigned inside the delegate and read only after the awaited call
            // completes.
            await ThreadManager.Instance.RunOnNewThread(() =>
            {
                response = TryCatchHelper(action, getMessage, contexts);
            }, contexts);

            return response;
        }

        [CommandPrefix("Test.")]
        static class Test // DLogger Exception Handling Tests
        {
            [Command]
            static void MultithreadedExceptionHandling()
            {
                // Throws from inside work passed to ThreadManager, tagged AlwaysDisplay, to check
                // how an exception from another thread is reported.
                ThreadManager.Instance.RunOnNewThread(() =>
                {
                    throw new Exception("Async Error Handling Test Message");
                }, ProcessTag.Logger, ProcessTag.AlwaysDisplay);
            }
        }

        #region Logging

        static LogData TryWriteToLog(LogData logData, string filename = "")
        {
            // Settings is lazily created, so this branch is only taken if the getter yields null.
            if (Settings == null)
            {
                initializationQueue.Add(logData);
                return logData;
            }

            // Log
            if (IsUsingExternalDLoggerFile)
            {
                string plainText = logData.ToStringLog();

                // An empty filename, the default, means the rotating main log. Any other value
                // goes to the named file.
                if (filename.IsEmpty())
                {
                    WriteLogToFile(plainText);
                }
                else
                {
                    WriteLogToFile(plainText, filename);
                }
            }

            OnWriteLog?.Invoke(logData);
            
            // Keys are re-read with TryGetValue because another thread may dispose a tracker,
            // removing it, between enumeration and lookup.
            foreach (ulong key in trackers.Keys)
            {
                if (trackers.TryGetValue(key, out Tracker tracker))
                {
                    // Compares by the enum's underlying order. A tracker with minimum Critical
                    // skips entries below it, such as the None severity of plain Log calls.
                    if (tracker.MinimumSeverityLevel > logData.severityLevel)
                    {
                        continue;
                    }

                    if (tracker.isOnlyTrackingCurrentThread)
                    {
                        if (tracker.ThreadId != logData.threadId)
                        {
                            continue;
                        }
                    }

                    // An empty tag list accepts every entry that passed the checks above.
                    // Otherwise the entry needs at least one of the tracker's tags.
                    if (tracker.Tags.Length == 0 || logData.tags.ContainsAny(tracker.Tags))
                    {
                        tracker.logData.Add(logData);
                    }
                }
            }

            // Only logs at or above printToUnityAtMinimumSeverityLevel, or carrying AlwaysDisplay or a
            // tag of printToUnityLogIfTagPresent, reach the console.
            if (logData.severityLevel < Settings.printToUnityAtMinimumSeverityLevel
                && !logData.tags.Contains(ProcessTag.AlwaysDisplay)
                && !logData.tags.ContainsAny(Settings.printToUnityLogIfTagPresent))
            {
                return logData;
            }

            // The rich-text string is built once here and captured, so the queued console call
            // only prints it.
            string message = logData.ToStringRichText();

            // None prints as a normal log, Benign and Risky as warnings, and Critical or any
            // unlisted severity as an error. Each call is queued on ActionQueue.MainThread instead
            // of made directly.
            switch (logData.severityLevel)
            {
                case ErrorSeverity.None:
                    ActionQueue.MainThread.Add(() => { Debug.Log(message); });
                    break;
                case ErrorSeverity.Benign:
                case ErrorSeverity.Risky:
                    ActionQueue.MainThread.Add(() => { Debug.LogWarning(message); });
                    break;
                case ErrorSeverity.Critical:
                default:
                    ActionQueue.MainThread.Add(() => { Debug.LogError(message); });
                    break;
            }

            return logData;
        }

        public static string GetTagAsRichText(ProcessTag tag, ErrorSeverity severityLevel = ErrorSeverity.None)
        {
            string severityColor = GetSeverityColor(severityLevel);

            switch (tag)
            {
                case ProcessTag.Error:
                    // Only Error shows the severity, colored by GetSeverityColor. For example,
                    // Risky gives an orange "[Error:Risky]".
                    return $"<color={severityColor}>[{tag}:{severityLevel}]</color>";
                case ProcessTag.Saving:
                    return $"<color=aqua>[{tag}]</color>";
                case ProcessTag.Loading:
                    return $"<color=aqua>[{tag}]</color>";
                case ProcessTag.Serialization:
                    return $"<color=aqua>[{tag}]</color>";
                case ProcessTag.AlwaysDisplay:
                    // Returns null, which adds no text when passed to StringBuilder.Append or
                    // string concatenation, so this tag stays invisible in rich-text output.
                    return null;
                default:
                    return "[" + tag.ToString() + "]";
            }
        }

        public static string GetSeverityColor(ErrorSeverity severity)
        {
            switch (severity)
            {
                case ErrorSeverity.Critical:
                    return "red";
                case ErrorSeverity.Risky:
                    return "orange";
                case ErrorSeverity.Benign:
                    return "grey";
                case ErrorSeverity.None:
                    return "white";
                default:
                    // Any severity outside the four listed ones is shown in white, like None.
                    return "white";
            }
        }

        public static string GetTagAsPlainText(ProcessTag tag, ErrorSeverity severityLevel = ErrorSeverity.None)
        {
            switch (tag)
            {
                case ProcessTag.Error:
                    // Severity None prints just the tag, such as [Error]. Any other severity prints
                    // it as well, such as [Error:Critical].
                    return $"[{(severityLevel == ErrorSeverity.None ? tag : $"{tag}:{severityLevel}")}]";
                default:
                    return "[" + tag.ToString() + "]";
            }
        }

        private static string GetLogFilePathForLogId(int id)
        {
            // Index 0 gives {folder}/DLogger-0.log. This is the same pattern that FilePathLog and
            // GetLogFilePaths use.
            return $"{FolderPath}/DLogger-{id}.log";
        }

        public static FileStream GetLogsAsZipFileStream()
        {
            // Includes the settings file along with the existing log files. The archive path is
            // handed to ZipUtility together with them.
            List<string> pathsToLogFiles = GetLogFilePaths();
            return ZipUtility.GetFilesAsZipStream(FolderPath + "/DLoggerLogs.zip", pathsToLogFiles.ToArray());
        }

        public static List<string> GetLogFilePaths()
        {
            List<string> pathsToLogFiles = new List<string>();

            // Only indexes below the current maxFileCount are checked. With a count of 2, only
            // DLogger-0.log and DLogger-1.log are considered, and each is included only if
            // present.
            for (int i = 0, l = Settings.maxFileCount; i < l; i++)
            {
                var path = GetLogFilePathForLogId(i);

                if (File.Exists(path))
                {
                    pathsToLogFiles.Add(path);
                }
            }

            // Added without an existence check, unlike the log files above.
            pathsToLogFiles.Add(FilePathSettings);

            return pathsToLogFiles;
        }
        #endregion
    }

    public static class DLoggerExts
    {
        public static Task DLogMultithreadedExceptions(this Task task, params ProcessTag[] logTags)
        {
            // The continuation only logs, under code 757, and the original task is returned rather
            // than the continuation. Awaiting callers still see the fault.
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // Flatten merges nested aggregates, and InnerException is the first exception
                    // of the flattened set, so only that one is logged.
                    string message = t.Exception.Flatten().InnerException.ToString();
                    DLogger.Error(757, message, logTags);
                }
            });

            return task;
        }

        public static Task<T> DLogMultithreadedExceptions<T>(this Task<T> task, params ProcessTag[] logTags)
        {
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    string message = t.Exception.Flatten().InnerException.ToString();
                    // Same as the non-generic version but with code 758, so logs show whether the
                    // faulted task carried a result type.
                    DLogger.Error(758, message, logTags);
                }
            });

            return task;
        }
    }
}
