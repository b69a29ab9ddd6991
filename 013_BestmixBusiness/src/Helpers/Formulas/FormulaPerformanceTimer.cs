/*
 * Records named checkpoints of elapsed time into a shared in-memory log for one measuring session
 * at a time. Init restarts both stopwatches, empties the log and writes a START entry. Each Report
 * then appends the total time since Init and the time since the previous entry, and restarts the
 * interval clock. ScopeTimer, obtained through CreateTimer, writes a "-start" entry on creation
 * and an "-end" entry on Dispose. All state is static, so every caller in the process writes into
 * the same session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Bestmix.Business.Helpers.Formulas
{
    public static class FormulaPerformanceTimer
    {
        // ---------------------------------------------------------
        // FIELDS
        // ---------------------------------------------------------
        private static readonly Stopwatch TotalStopwatch = new Stopwatch();
        /// <summary>
        /// Measures the gap between entries: Report restarts it after each entry, so each entry's
        /// Elapsed is the time since the previous entry or Init.
        /// </summary>
        private static readonly Stopwatch IntermediateStopwatch = new Stopwatch();
        private static readonly List<string> PerfLog = new List<string>();
        private static string _sessionName;

        // ---------------------------------------------------------
        // PUBLIC METHODS
        // ---------------------------------------------------------
        public static void Init(string sessionName)
        {
            _sessionName = sessionName;
            TotalStopwatch.Restart();
            IntermediateStopwatch.Restart();
            PerfLog.Clear();
            // The stopwatches were just restarted, so the START entry shows Total and Elapsed at
            // about 0.
            Report("START");
        }

        public static void Report(string reportName)
        {
            // Example: Init at 0 ms, Report("A") at 120 ms, Report("B") at 200 ms gives B the
            // values Total 200 and Elapsed 80. Before any Init the total stopwatch never runs, so
            // Total stays 0 and the null session name prints as empty.
            string entry = $"[FORMULA_PERFORMANCE:{_sessionName}];[{reportName}]; Total; {TotalStopwatch.ElapsedMilliseconds} ;Elapsed; {IntermediateStopwatch.ElapsedMilliseconds} ; ";
            PerfLog.Add(entry);
            IntermediateStopwatch.Restart();
        }

        public static long GetTotalTime()
        {
            return TotalStopwatch.ElapsedMilliseconds;
        }

        public static List<string> GetPerfLog()
        {
            // Return a copy to avoid external modification
            return PerfLog.ToList();
        }

        // ---------------------------------------------------------
        // NESTED HELPER CLASS
        // ---------------------------------------------------------
        internal class ScopeTimer : IDisposable
        {
            private readonly string _scopeName;

            /// <summary>
            /// The "-start" entry's Elapsed is the time before the scope began, and it restarts the
            /// interval clock.
            /// </summary>
            public ScopeTimer(string scopeName)
            {
                _scopeName = scopeName;
                Report(_scopeName + "-start");
            }

            /// <summary>
            /// The restart at construction makes this "-end" entry's Elapsed the duration of the
            /// scope itself, unless other reports were made inside it.
            /// </summary>
            public void Dispose()
            {
                Report(_scopeName + "-end");
            }
        }

        // ---------------------------------------------------------
        // FACTORY METHOD FOR USING
        // ---------------------------------------------------------
        public static IDisposable CreateTimer(string scopeName)
        {
            // Lets callers write a using block around the measured code while ScopeTimer stays
            // internal.
            return new ScopeTimer(scopeName);
        }
    }
}
