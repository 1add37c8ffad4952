/*
 * Drives the static DLogger end to end and checks its output in three places. Each LoggerTests
 * instance resets the settings and subscribes to OnWriteLog, so every LogData the logger emits
 * lands in a queue that the assertions search. File contents are checked by polling with WaitFor,
 * which gives file writes time to land. ConsoleCapture swaps standard output and standard error so
 * tests can see what is echoed to the console, and QuantumConsole commands are invoked as strings.
 * ErrorTallyTests checks ErrorPostData on its own and touches no shared logger state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Defiance;
using QFSW.QC;
using Xunit;

// The logger, its files and the console are shared by the whole process, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Defiance.Tests
{
    /// <summary>
    /// This empty definition gives the "DLogger" collection named on LoggerTests a home and carries
    /// no fixture.
    /// </summary>
    [CollectionDefinition("DLogger")]
    public class DLoggerCollection { }

    /// <summary>
    /// Captures what reaches standard output and standard error, where the engine's Debug stand-in writes.
    /// </summary>
    public sealed class ConsoleCapture : IDisposable
    {
        /// <summary>
        /// These initializers run before the constructor body swaps the writers, so Dispose
        /// restores whatever was in place, even an earlier capture.
        /// </summary>
        readonly TextWriter oldOut = Console.Out, oldError = Console.Error;
        /// <summary>
        /// Tests read everything written since construction by calling ToString on these writers.
        /// </summary>
        public readonly StringWriter Out = new StringWriter(), Error = new StringWriter();

        public ConsoleCapture()
        {
            Console.SetOut(Out);
            Console.SetError(Error);
        }

        /// <summary>
        /// If this is skipped, later tests and the test runner keep writing into these
        /// StringWriters.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(oldOut);
            Console.SetError(oldError);
        }
    }

    [Collection("DLogger")]
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// Filled from DLogger.OnWriteLog. It is concurrent because logs from worker threads and
        /// tasks arrive off the test thread, as in Faults_on_other_threads_are_logged.
        /// </summary>
        readonly ConcurrentQueue<LogData> seen = new ConcurrentQueue<LogData>();
        // Log files outlive a run, so the lines looked for there carry this run's own mark.
        static readonly string run = Guid.NewGuid().ToString("N");

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with fresh default
        /// settings and an empty queue, and a test's settings edits don't carry over.
        /// </summary>
        public LoggerTests()
        {
            DLogger.ReplaceSettings(new DLogger.DLoggerSettings());
            DLogger.OnWriteLog += seen.Enqueue;
        }

        public void Dispose()
        {
            // The event is static, so without this the queues of earlier tests would keep
            // receiving every later log.
            DLogger.OnWriteLog -= seen.Enqueue;
        }

        /// <summary>
        /// Polls up to 200 times with 50 ms sleeps, about ten seconds, then checks once more so the
        /// result reflects the final state. On timeout it returns false rather than throwing and
        /// leaves the assert to the caller; ThreadTests uses it too.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        /// <summary>
        /// A missing file reads as empty, so WaitFor can poll before the logger has created the
        /// file.
        /// </summary>
        static string Read(string path) => File.Exists(path) ? File.ReadAllText(path) : "";

        /// <summary>
        /// Builds the path of a numbered rotation file: id 1 gives FolderPath + "/DLogger-1.log".
        /// </summary>
        static string LogFile(int id) => $"{DLogger.FolderPath}/DLogger-{id}.log";

        /// <summary>
        /// Single throws on zero or several matches, so each probe text must occur in only one log
        /// within a test.
        /// </summary>
        LogData Seen(string message) => seen.Single(x => x.message.Contains(message));

        [Fact]
        public void Logs_and_errors_reach_the_event_the_log_file_and_the_console()
        {
            using (var console = new ConsoleCapture())
            {
                DLogger.Log("plain-line" + run);
                DLogger.Error("error-a");
                DLogger.Error(12, "error-b", ProcessTag.Saving);
                DLogger.Error(13, "error-c", ErrorSeverity.Risky);
                DLogger.Error("error-d", ErrorSeverity.Benign);
                new InvalidOperationException("error-e" + run).DLog();

                // Only the plain Log stays off standard output, while every Error form and the
                // exception extension DLog reach standard error.
                Assert.DoesNotContain("plain-line" + run, console.Out.ToString());
                foreach (string error in new[] { "error-a", "error-b", "error-c", "error-d", "error-e" + run })
                    Assert.Contains(error, console.Error.ToString());
            }

            // Log defaults to severity None, and an Error given a code and a tag but no severity
            // defaults to Critical, as error-b shows.
            Assert.Equal(ErrorSeverity.None, Seen("plain-line" + run).severityLevel);
            Assert.Equal((12, ErrorSeverity.Critical), (Seen("error-b").code, Seen("error-b").severityLevel));
            Assert.Equal((13, ErrorSeverity.Risky), (Seen("error-c").code, Seen("error-c").severityLevel));
            Assert.Equal(ErrorSeverity.Benign, Seen("error-d").severityLevel);
            // DLog on an exception tags the log Error and then Core.
            Assert.Equal(new[] { ProcessTag.Error, ProcessTag.Core }, Seen("error-e" + run).tags);
            // Every Error variant puts Error as its first tag.
            Assert.All(seen.Where(x => x.message.Contains("error-")), x => Assert.Equal(ProcessTag.Error, x.tags[0]));
            // The wait is on error-e, the last line written, so plain-line is then expected to be
            // in the file already.
            Assert.True(WaitFor(() => Read(DLogger.FilePathLog).Contains("error-e" + run)));
            Assert.Contains("plain-line" + run, Read(DLogger.FilePathLog));
        }

        [Fact]
        public void LogToSpecificFile_appends_to_its_own_file_only()
        {
            // The named file is FolderPath + "/DLogger-" + name + ".log". The ordinary Log that
            // follows serves as a marker: once it shows in the main log, the special line would
            // have shown there too if it had leaked.
            DLogger.LogToSpecificFile("combat-report", "special-line" + run, ProcessTag.Combat);
            DLogger.Log("after-special" + run);

            Assert.True(WaitFor(() => Read(DLogger.FilePathLog).Contains("after-special" + run)));
            Assert.Contains("special-line" + run, Read(DLogger.FolderPath + "/DLogger-combat-report.log"));
            Assert.DoesNotContain("special-line" + run, Read(DLogger.FilePathLog));
        }

        [Fact]
        public void Assert_logs_only_when_the_condition_is_false()
        {
            bool called = false;
            // Assert takes its message as a delegate, and the test checks that the delegate is
            // never invoked when the condition holds.
            DLogger.Assert(true, () => { called = true; return "never"; });
            DLogger.Assert(false, () => "assert-failed", ProcessTag.Saving);

            Assert.False(called);
            // Only the failed assert logs, with tags Error, Assert and then the caller's tag.
            LogData log = Assert.Single(seen);
            Assert.Equal("assert-failed", log.message);
            Assert.Equal(ErrorSeverity.Critical, log.severityLevel);
            Assert.Equal(new[] { ProcessTag.Error, ProcessTag.Assert, ProcessTag.Saving }, log.tags);
        }

        [Fact]
        public void Trackers_collect_matching_logs_of_their_thread_and_report_a_second_Dispose()
        {
            // Track with a tag not listed in Settings.readTrackersIfTagPresent gives an inactive
            // tracker; Combat is only added to that list further down.
            using (DLogger.Tracker unconfigured = DLogger.Track("unconfigured", ProcessTag.Combat))
                Assert.False(unconfigured.active);

            // TrackErrors collects only error logs from the creating thread, so the plain Log and
            // the error raised on another thread are left out, giving Count 1 and Errors 1.
            DLogger.Tracker errors = DLogger.TrackErrors("errors-tracked");
            DLogger.Log("not-an-error");
            LogData error = DLogger.Error("tracked-error");
            var other = new Thread(() => DLogger.Error("other-thread"));
            other.Start();
            other.Join();

            Assert.Equal((1, 1), (errors.Count, errors.Errors));
            // The results text reads Ongoing until Dispose and Completed afterwards, and lists
            // error ids in brackets.
            Assert.Contains("Ongoing", errors.GetResultsText());
            Assert.Contains($"Errors: 1 [{error.logId}]", errors.GetResultsText());
            errors.Dispose();
            Assert.False(errors.IsTracking);
            Assert.Contains("Completed", errors.GetResultsText());
            // A second Dispose does not throw; it is expected to log code 756.
            errors.Dispose();
            Assert.Contains(seen, x => x.code == 756);

            // The constructor replaced the settings object, so this addition does not reach other
            // tests.
            DLogger.Settings.readTrackersIfTagPresent.Add(ProcessTag.Combat);
            using (DLogger.Tracker combat = DLogger.Track("combat", ProcessTag.Combat))
            {
                DLogger.Log("combat-line", ProcessTag.Combat);
                DLogger.Log("other-line", ProcessTag.Saving);
                // The tracker keeps only logs that carry its tag.
                Assert.Equal("combat-line", Assert.Single(combat.logData).message);
            }
        }

        [Fact]
        public async Task TryCatchHelper_reports_failures_and_returns_whether_the_action_ran()
        {
            // Returns true when the action completes, and with the default settings a success logs
            // nothing.
            Assert.True(DLogger.TryCatchHelper(() => { }, () => "fine"));
            Assert.Empty(seen);
            // A throwing action produces two separate logs: one for the exception that carries the
            // caller's tag, and one whose message is "Error " plus the step text.
            Assert.False(DLogger.TryCatchHelper(() => throw new InvalidOperationException("guarded-fault"), () => "guarded-step", ProcessTag.Saving));
            Assert.Contains(ProcessTag.Saving, Seen("guarded-fault").tags);
            Assert.Equal("Error guarded-step", Seen("guarded-step").message);
            // A message delegate that throws makes the call return false even though the action
            // itself ran without fault.
            Assert.False(DLogger.TryCatchHelper(() => { }, () => throw new InvalidOperationException("message-fault")));

            // With logSuccessfulTryCatch on, a success logs "Success " plus the step text.
            DLogger.Settings.logSuccessfulTryCatch = true;
            DLogger.TryCatchHelper(() => { }, () => "quiet-step");
            Assert.Equal("Success quiet-step", Seen("quiet-step").message);

            // The awaited multithreaded form reports the same true or false outcome.
            Assert.True(await DLogger.TryCatchHelperMultithreaded(() => { }, () => "threaded"));
            Assert.False(await DLogger.TryCatchHelperMultithreaded(() => throw new InvalidOperationException("threaded-fault"), () => "threaded"));
        }

        [Fact]
        public void Settings_are_saved_by_name_replaced_and_loaded_from_the_file()
        {
            // ReplaceSettings also writes the settings file as indented JSON with enums stored by
            // name, and the string matches below depend on that format.
            DLogger.ReplaceSettings(new DLogger.DLoggerSettings { maxFileCount = 3, printToUnityAtMinimumSeverityLevel = ErrorSeverity.Risky });

            string json = File.ReadAllText(DLogger.FilePathSettings);
            Assert.Contains("\"maxFileCount\": 3", json);
            Assert.Contains("\"printToUnityAtMinimumSeverityLevel\": \"Risky\"", json);

            // Editing the file and calling LoadSettings picks up the new value, and the default
            // printToUnityLogIfTagPresent of Error, Logger survives the round trip.
            File.WriteAllText(DLogger.FilePathSettings, json.Replace("\"maxFileCount\": 3", "\"maxFileCount\": 4"));
            DLogger.LoadSettings();
            Assert.Equal(4, DLogger.Settings.maxFileCount);
            Assert.Equal(new[] { ProcessTag.Error, ProcessTag.Logger }, DLogger.Settings.printToUnityLogIfTagPresent);

            // Unparsable JSON leaves the loaded settings in place, and the file is rewritten from
            // them.
            File.WriteAllText(DLogger.FilePathSettings, "{ broken");
            DLogger.LoadSettings();
            Assert.Equal(4, DLogger.Settings.maxFileCount);
            Assert.Contains("\"maxFileCount\": 4", File.ReadAllText(DLogger.FilePathSettings));
        }

        [Fact]
        public void Log_files_rotate_past_their_size_and_wrap_at_maxFileCount()
        {
            // This first line goes out under the default settings, so the main log exists before
            // rotation is forced.
            DLogger.Log("before-rotation" + run);
            Assert.True(WaitFor(() => Read(DLogger.FilePathLog).Contains("before-rotation" + run)));
            // A one-byte limit makes every following write exceed the size, so each log moves on
            // to the next numbered file.
            DLogger.ReplaceSettings(new DLogger.DLoggerSettings { maxFileSizeInBytes = 1 });

            DLogger.Log("rotate-first" + run);
            // Which numbered file takes the first rotated line depends on currentLogFile at that
            // moment, so the test accepts 0 or 1 and works out the rest from that.
            Assert.True(WaitFor(() => Read(LogFile(0)).Contains("rotate-first" + run) || Read(LogFile(1)).Contains("rotate-first" + run)));
            int firstFile = Read(LogFile(0)).Contains("rotate-first" + run) ? 0 : 1;

            DLogger.Log("rotate-second" + run);
            Assert.True(WaitFor(() => Read(LogFile(1 - firstFile)).Contains("rotate-second" + run)));
            Assert.Equal(1 - firstFile, DLogger.Settings.currentLogFile);

            // The third write lands back in firstFile, so with the default settings the files
            // cycle over two indexes.
            DLogger.Log("rotate-third" + run);
            Assert.True(WaitFor(() => Read(LogFile(firstFile)).Contains("rotate-third" + run)));
            // Wrapping overwrites the file rather than appending to it, so the first rotated line
            // is gone.
            Assert.DoesNotContain("rotate-first" + run, Read(LogFile(firstFile)));
        }

        [Fact]
        public void Log_files_and_settings_are_zipped_together()
        {
            DLogger.Log("zipped-line" + run);
            Assert.True(WaitFor(() => Read(DLogger.FilePathLog).Contains("zipped-line" + run)));
            // Index 5 lies beyond the default maxFileCount, so GetLogFilePaths must skip it.
            File.WriteAllText(LogFile(5), "beyond maxFileCount");

            List<string> paths = DLogger.GetLogFilePaths();
            Assert.DoesNotContain(LogFile(5), paths);
            // Log files come first in the list and the settings file comes last.
            Assert.Equal(DLogger.FilePathSettings, paths.Last());

            using (FileStream zip = DLogger.GetLogsAsZipFileStream())
            using (var archive = new ZipArchive(zip))
            {
                // Zip entries are flat file names in the same order as GetLogFilePaths.
                Assert.Equal(paths.Select(Path.GetFileName), archive.Entries.Select(x => x.Name));
                using (var reader = new StreamReader(archive.GetEntry(Path.GetFileName(DLogger.FilePathLog)).Open()))
                    Assert.Contains("zipped-line" + run, reader.ReadToEnd());
            }
        }

        [Fact]
        public void Console_shows_logs_by_severity_and_tag_and_runs_typed_commands()
        {
            using (var console = new ConsoleCapture())
            {
                // Under the default settings a Saving-tagged log is not printed; TrackLogTag adds
                // Saving to the printed tags until UntrackLogTag removes it again.
                DLogger.Log("quiet-saving", ProcessTag.Saving);
                Assert.True(QuantumConsole.InvokeCommand("DLogger.TrackLogTag Saving"));
                DLogger.Log("loud-saving", ProcessTag.Saving);
                // AlwaysDisplay is printed regardless of the tag lists.
                DLogger.Log("always-shown", ProcessTag.AlwaysDisplay);
                // GetLogTags prints the current list, which is expected to read "Error, Logger,
                // Saving" while Saving is tracked.
                QuantumConsole.InvokeCommand("DLogger.GetLogTags");
                QuantumConsole.InvokeCommand("DLogger.UntrackLogTag Saving");
                DLogger.Log("quiet-again", ProcessTag.Saving);
                // Lowering printToUnityAtMinimumSeverityLevel to None prints every log, including
                // untagged logs of severity None.
                DLogger.ReplaceSettings(new DLogger.DLoggerSettings { printToUnityAtMinimumSeverityLevel = ErrorSeverity.None });
                DLogger.Log("any-severity");

                string shown = console.Out.ToString();
                Assert.DoesNotContain("quiet-saving", shown);
                Assert.Contains("loud-saving", shown);
                Assert.Contains("always-shown", shown);
                Assert.Contains("Error, Logger, Saving", shown);
                Assert.DoesNotContain("quiet-again", shown);
                Assert.Contains("any-severity", shown);
            }

            // This command fails on another thread, so the test polls for a log with code 757 and
            // the test message.
            QuantumConsole.InvokeCommand("DLogger.Test.MultithreadedExceptionHandling");
            Assert.True(WaitFor(() => seen.Any(x => x.code == 757 && x.message.Contains("Async Error Handling Test Message"))));
        }

        [Fact]
        public void Console_reports_unknown_commands_and_bad_arguments()
        {
            var output = new StringWriter();
            // Output is swapped to capture the console's error reports and restored in finally, so
            // it is put back even when an assert fails.
            TextWriter old = QuantumConsole.Output;
            QuantumConsole.Output = output;
            try
            {
                // Each bad call returns false and writes one line: one for the unknown command,
                // one for the unparsable tag and one for the missing argument.
                Assert.False(QuantumConsole.InvokeCommand("DLogger.NoSuchCommand"));
                Assert.False(QuantumConsole.InvokeCommand("DLogger.TrackLogTag NotATag"));
                Assert.False(QuantumConsole.InvokeCommand("DLogger.TrackLogTag"));
            }
            finally
            {
                QuantumConsole.Output = old;
            }

            string[] lines = output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, lines.Length);
            Assert.Contains("Unknown command: DLogger.NoSuchCommand", lines[0]);
            Assert.Contains("NotATag", lines[1]);
            Assert.DoesNotContain(ProcessTag.Saving, DLogger.Settings.printToUnityLogIfTagPresent);
        }

        [Fact]
        public void Log_text_shows_id_code_tags_thread_links_stack_trace_and_time()
        {
            // The tags are given out of order; the plain text lists Error first, then
            // AlwaysDisplay and Saving, and shows code 12 as C12.
            var data = new LogData(12, @"see C:\game\Hero.cs:40 now", ErrorSeverity.Critical, ProcessTag.Error, ProcessTag.Saving, ProcessTag.AlwaysDisplay);

            string plain = data.ToStringLog();
            Assert.StartsWith($"[{data.logId}][C12][Error:Critical][AlwaysDisplay][Saving][ThreadId:{data.threadId}] see C:\\game\\Hero.cs:40 now", plain);
            Assert.Contains(data.stackTrace, plain);
            Assert.Contains($"at {data.dateTime}", plain);
            // A second call returns the same string instance, so ToStringLog caches its text.
            Assert.Same(plain, data.ToStringLog());

            string rich = data.ToStringRichText();
            // Rich text colours the code and the Error tag by severity, red for Critical, leaves
            // out AlwaysDisplay and colours Saving aqua.
            Assert.StartsWith($"[{data.logId}]<color=red>[C12]</color><color=red>[Error:Critical]</color><color=aqua>[Saving]</color>", rich);
            // A Windows path followed by a colon and a line number becomes an a tag with href and
            // line attributes.
            Assert.Contains("<a href=\"C:\\game\\Hero.cs\" line=\"40\"> C:\\game\\Hero.cs:40</a> now", rich);

            string untagged = DLogger.Log("untagged-line").ToStringLog();
            // An untagged log shows no [NA] placeholder, and its text is expected not to mention
            // LogData.
            Assert.DoesNotContain("[NA]", untagged);
            Assert.DoesNotContain("LogData", untagged);

            // AlwaysDisplay has no rich-text tag; Risky is orange and Benign is grey.
            Assert.Null(DLogger.GetTagAsRichText(ProcessTag.AlwaysDisplay));
            Assert.Equal("<color=orange>[Error:Risky]</color>", DLogger.GetTagAsRichText(ProcessTag.Error, ErrorSeverity.Risky));
            Assert.Equal("[Error]", DLogger.GetTagAsPlainText(ProcessTag.Error));
            Assert.Equal("grey", DLogger.GetSeverityColor(ErrorSeverity.Benign));
            // GetSortedListWithAddedType puts the added tag first and keeps one copy of each tag,
            // even when the added Error appears again in the list.
            Assert.Equal(new[] { ProcessTag.Error, ProcessTag.Saving, ProcessTag.Core },
                DLogger.GetSortedListWithAddedType(ProcessTag.Error, ProcessTag.Saving, ProcessTag.Core, ProcessTag.Saving, ProcessTag.Error));
        }

        [Fact]
        public void Faults_on_other_threads_are_logged()
        {
            Action fail = () => throw new InvalidOperationException("run-fault");
            Func<int> failWithResult = () => throw new InvalidOperationException("result-fault");
            // Failures from Task.Run are routed through DLogMultithreadedExceptions; a task
            // without a result logs code 757, a task with a result logs 758, and a failing DTask
            // also logs 757.
            Task.Run(fail).DLogMultithreadedExceptions(ProcessTag.Combat);
            Task.Run(failWithResult).DLogMultithreadedExceptions();
            new DTask(() => throw new InvalidOperationException("dtask-fault")).Start();

            // The test waits until exactly three such logs exist, one per fault.
            Assert.True(WaitFor(() => seen.Count(x => x.code == 757 || x.code == 758) == 3));
            Assert.Equal(757, Seen("run-fault").code);
            Assert.Contains(ProcessTag.Combat, Seen("run-fault").tags);
            Assert.Equal(758, Seen("result-fault").code);
            Assert.Equal(757, Seen("dtask-fault").code);
        }
    }

    public class ErrorTallyTests
    {
        [Fact]
        public void Error_tally_counts_codes_and_keeps_first_and_last_critical()
        {
            var tally = new ErrorPostData();
            // ErrorPostData counts codes across severities: code 7 is counted twice and keeps the
            // C from its Critical entry.
            tally.OnLogData(new ErrorData { code = 7, severity = ErrorSeverity.Critical });
            tally.OnLogData(new ErrorData { code = 3, severity = ErrorSeverity.Benign });
            tally.OnLogData(new ErrorData { code = 7, severity = ErrorSeverity.Risky });
            tally.OnLogData(new ErrorData { code = 2, severity = ErrorSeverity.Critical });
            // An entry with severity None is ignored entirely, so code 9 appears nowhere.
            tally.OnLogData(new ErrorData { code = 9, severity = ErrorSeverity.None });

            // Codes are listed in ascending order: 2, 3, 7.
            Assert.Equal("C2,B3,C7", tally.GetAllCodesAsString());
            string data = tally.GetDataAsString();
            // The first and last Critical follow insertion order, 7 and then 2.
            Assert.Contains("First Critical Error: C7", data);
            Assert.Contains("Last Critical Error: C2", data);
            Assert.Contains("C7: 2", data);
            Assert.DoesNotContain("9", data);
        }
    }
}
