/*
 * Collects error reports into per-code tallies. ErrorData carries one report.
 * ErrorPostData.OnLogData drops reports below the minimum severity and, under one lock, records
 * the first and last Critical-or-worse codes, the first severity seen for each code and a count
 * per code. GetAllCodesAsString and GetDataAsString read that same state under the lock to build a
 * sorted comma-joined code list and a multi-line summary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Defiance
{
    public class ErrorData
    {
        public int code;
        public string message;
        public string stackTrace;
        public ErrorSeverity severity;
    }

    public class ErrorPostData
    {
        /// <summary>
        /// Guards both dictionaries and both critical ids, and every read and write in this class
        /// takes it.
        /// </summary>
        private readonly object idLock = new object();
        protected Dictionary<int, int> codeCounts = new Dictionary<int, int>();

        protected Dictionary<int, ErrorSeverity> codeSeverityLevels = new Dictionary<int, ErrorSeverity>();
        /// <summary>
        /// Stays null until the first Critical-or-worse report, then keeps that code, while
        /// lastCriticalErrorId is overwritten by each later one.
        /// </summary>
        protected int? firstCriticalErrorId;
        protected int? lastCriticalErrorId;
        /// <summary>
        /// Severity is compared by enum order, so reports ranked below Benign are ignored entirely.
        /// </summary>
        private const ErrorSeverity MinSeverityLevel = ErrorSeverity.Benign;

        public string GetAllCodesAsString()
        {
            List<string> allCodes = new List<string>();

            lock (idLock) {
                // Keys are copied and sorted so the codes come out in ascending order; for
                // example, codes 12 and 3 give the entry for 3 first.
                List<int> keys = codeSeverityLevels.Keys.ToList();
                keys.Sort();
                foreach (int key in keys) {
                    ErrorSeverity severity = codeSeverityLevels[key];
                    allCodes.Add(GetErrorString(severity, key));
                }
            }

            return allCodes.ToStringList(",");
        }

        public void OnLogData(ErrorData logData)
        {
            if (logData.severity < MinSeverityLevel) {
                return;
            }

            lock (idLock) {
                if (logData.severity >= ErrorSeverity.Critical) {
                    if (firstCriticalErrorId == null) {
                        firstCriticalErrorId = logData.code;
                    }

                    lastCriticalErrorId = logData.code;
                }

                // TryAdd keeps the severity of the first report for a code, so a later report with
                // the same code but another severity is counted but does not change the letter
                // shown.
                codeSeverityLevels.TryAdd(logData.code, logData.severity);
                // Seeding the count with 0 and then incrementing makes a code's first report count
                // 1.
                codeCounts.TryAdd(logData.code, 0);
                codeCounts[logData.code]++;
            }
        }

        protected string GetErrorString(ErrorSeverity severity, int? code)
        {
            if (code == null) {
                return "NA";
            }

            // Gives the first letter of the severity name plus the code, for example Risky with
            // 7 gives "R7"; a null code gives "NA".
            return $"{severity.ToString()[0]}{code}";
        }

        public string GetDataAsString()
        {
            StringBuilder builder = new StringBuilder();

            lock (idLock) {
                // Both critical ids are printed with the Critical letter, even when the stored
                // report was of a higher severity.
                builder.AppendLine("First Critical Error: " + GetErrorString(ErrorSeverity.Critical, firstCriticalErrorId));
                builder.AppendLine("Last Critical Error: " + GetErrorString(ErrorSeverity.Critical, lastCriticalErrorId));

                // This walks codeCounts in dictionary order, not sorted. The severity lookup
                // cannot miss, because OnLogData adds each code to both dictionaries together.
                foreach (KeyValuePair<int, int> kvp in codeCounts) {
                    int code = kvp.Key;
                    int count = kvp.Value;
                    string errText = GetErrorString(codeSeverityLevels[code], code);
                    builder.AppendLine($"{errText}: {count}");
                }
            }

            return builder.ToString();
        }
    }
}
