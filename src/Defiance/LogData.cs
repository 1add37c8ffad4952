using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

namespace Defiance
{
    public class LogData
    {
        /// <summary>
        /// The set of tags attached to this message. <br/>
        /// For example: <b>[Quest][Level1][DashMechanic]</b>
        /// </summary>
        public ProcessTag[] tags;

        /// <summary>
        /// The severity level of this particular log. Distinct from DLogger's severity level setting for this tag.
        /// </summary>
        public ErrorSeverity severityLevel;

        /// <summary>
        /// The associated error / warning code. By default, NA is 0 and no code is printed
        /// </summary>
        public int code;

        /// <summary>
        /// The message text to display. Can represent multiple lines.
        /// </summary>
        public string message;

        /// <summary>
        /// The log date and time.
        /// </summary>
        public DateTime dateTime;

        /// <summary>
        /// Indicates what level of granularity in reporting this message should have.
        /// </summary>
        public byte verboseLevel;

        /// <summary>
        /// The thread Id this logging call came on.
        /// </summary>
        public int threadId;

        /// <summary>
        /// Represents the stacktrace that lead to this log being displayed. Can be empty.
        /// </summary>
        public string stackTrace;

        /// <summary>
        /// This will always uniquely identify this log. CANNOT pass in by external.
        /// </summary>
        public ulong logId;

        private static ConcurrentId idGetter = new ConcurrentId();

        /// <summary>
        /// Tags are stored as given, without copying or sorting; a null params array leaves tags
        /// null, and GetTags would then throw.
        /// </summary>
        public LogData(int code, string message, ErrorSeverity severity, params ProcessTag[] contexts)
        {
            this.tags = contexts;
            this.severityLevel = severity;
            this.code = code;
            this.message = message ?? "NA";
            this.threadId = Thread.CurrentThread.ManagedThreadId;
            // Captured at construction, so the trace includes this constructor and its callers,
            // not only the code that raised the log.
            this.stackTrace = Environment.StackTrace ?? "No stack trace was found";
            this.dateTime = DateTime.Now;
            // Ids come from one static counter shared across threads, so every LogData gets its
            // own id whichever thread created it.
            logId = idGetter.GetNextId();
        }

        /// <summary>
        /// This overload puts typeTag into the tag list through DLogger before calling the main
        /// constructor, so the stored order is whatever that helper returns.
        /// </summary>
        public LogData(
            int code,
            string message,
            ErrorSeverity severity,
            ProcessTag typeTag,
            params ProcessTag[] contexts)
            : this(
                code,
                message,
                severity,
                DLogger.GetSortedListWithAddedType(typeTag, contexts)) { }

        /// <summary>
        /// Gets the display message as plain text.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToStringLog();
        }

        private string logText;

        /// <summary>
        /// Gets the display log. This has cached results, as plaintext is used in several places.
        /// </summary>
        /// <returns></returns>
        public string ToStringLog()
        {
            // The cached text is built once and never rebuilt, so later changes to DLogger
            // settings or public fields do not show up in it.
            if (logText != null) {
                return logText;
            }

            logText = GetLogDisplay(false);
            return logText;
        }


        private string richText;

        /// <summary>
        /// Gets the display log as rich text. This has cached results.
        /// </summary>
        /// <returns></returns>
        public string ToStringRichText()
        {
            if (richText != null) {
                return richText;
            }

            // Rich and plain text are cached separately because rich output adds color and link
            // markup that plain output must not contain.
            richText = GetLogDisplay(true);
            return richText;
        }

        /// <summary>
        /// Gets the display message.
        /// </summary>
        /// <param name="asRichText"></param>
        /// <returns></returns>
        private string GetLogDisplay(bool asRichText)
        {
            StringBuilder output = new StringBuilder();

            #region LogId Display

            if (DLogger.Settings.printLogId) {
                output.Append(GetLogId(asRichText));
            }

            #endregion

            #region Code Display

            // Only positive codes are printed; zero or negative codes give no code prefix at all,
            // so the "[NA]" branch in GetLogCode is not reached from here.
            if (code > 0) {
                output.Append(GetLogCode(asRichText));
            }

            #endregion

            #region Tags Display

            output.Append(GetTags(asRichText));

            #endregion

            #region Thread Display

            // Thread 1 is treated as the usual thread and left unmarked; any other thread id is
            // always printed so off-thread logs stand out.
            if (DLogger.Settings.alwaysPrintThreadId || threadId != 1) {
                output.Append($"[ThreadId:{threadId}]");
            }

            #endregion

            // This space separates the bracketed prefix from the message, so the message starts
            // after it even when no prefix is present.
            output.Append(" ");

            #region Message Display

            output.AppendLine(GetMessage(asRichText));

            #endregion

            #region Stack Trace Display

            // The stack trace is printed only when one of this log's tags is in the configured
            // set, which keeps normal logs short.
            if (DLogger.Settings.printStackTraceIfTagPresent.ContainsAny(tags)) {
                output.AppendLine(GetStackTrace(asRichText));
            }

            #endregion

            #region Settings

            if (DLogger.Settings.printRealTimestamp) {
                output.AppendLine($"at {dateTime}");
            }

            // The trailing blank line separates this entry from the next when logs are joined
            // together.
            output.AppendLine();

            #endregion

            return output.ToString();
        }

        /// <summary>
        /// Gets the tags as a combined string.
        /// </summary>
        /// <returns></returns>
        public string GetTags(bool asRichText)
        {
            StringBuilder output = new StringBuilder();

            for (int i = 0, max = tags.Length; i < max; i++) {
                if (asRichText) {
                    // A null result leaves the tag out of rich text only; plain text always
                    // appends every tag.
                    string col = DLogger.GetTagAsRichText(tags[i], severityLevel);
                    if (col != null) {
                        output.Append(col);
                    }
                }
                else {
                    output.Append(DLogger.GetTagAsPlainText(tags[i], severityLevel));
                }
            }

            return output.ToString();
        }

        /// <summary>
        /// Gets the displayed logId.
        /// </summary>
        /// <returns></returns>
        public string GetLogId(bool asRichText)
        {
            return $"[{logId}]";
        }

        /// <summary>
        /// Gets the displayed date time.
        /// </summary>
        /// <returns></returns>
        public string GetDateTime(bool asRichText)
        {
            return $"[{dateTime.ToUniversalTime()}]";
        }

        /// <summary>
        /// Gets the displayed message.
        /// </summary>
        /// <returns></returns>
        public string GetMessage(bool asRichText)
        {
            return asRichText ? GetLinksAsRichTextLinks(message) : message;
        }

        /// <summary>
        /// Gets the displayed stack trace.
        /// </summary>
        /// <returns></returns>
        public string GetStackTrace(bool asRichText)
        {
            return asRichText ? GetLinksAsRichTextLinks(stackTrace) : stackTrace;
        }

        /// <summary>
        /// Replaces the links in the markup with highlighted markup.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string GetLinksAsRichTextLinks(string input)
        {
            // Matches a path that is wholly one angle-bracket token, for example "<unknown>", so
            // placeholders like that are not turned into links.
            Regex internalCode = new Regex(@"^\<[^\s>]+\>$");
            // The pattern is: drive:path.ext with an optional :line
            Regex filePattern = new Regex(@"(?:^|[^\S])([A-Z]:.+\.[\d\w]+)(?::(\d+))?");

            MatchEvaluator evaluator =
                m => {
                    string path = m.Groups[1].Value;
                    string line = m.Groups[2].Value;

                    //do not make internal placeholders actual links
                    if (internalCode.IsMatch(path)) {
                        // The whole match is returned unchanged, so any leading whitespace it
                        // consumed is kept.
                        return m.Value;
                    }

                    string result;
                    if (line != "") {
                        result = $"<a href=\"{path}\" line=\"{line}\">{m}</a>";
                    }
                    else {
                        // When there is no line number, line 0 is used so the link still has a
                        // line attribute.
                        result = $"<a href=\"{path}\" line=\"0\">{m}</a>";
                    }

                    return result;
                };

            return filePattern.Replace(input, evaluator);
        }

        /// <summary>
        /// Gets the log code as string.
        /// </summary>
        /// <returns></returns>
        public string GetLogCode(bool asRichText)
        {
            if (code == 0) {
                return "[NA]";
            }

            if (asRichText) {
                string color = DLogger.GetSeverityColor(severityLevel);
                // The prefix is the first letter of the severity name followed by the code, for
                // example Critical with 12 gives "[C12]".
                return $"<color={color}>[{severityLevel.ToString()[0]}{code}]</color>";
            }

            return $"[{severityLevel.ToString()[0]}{code}]";
        }
    }
}
