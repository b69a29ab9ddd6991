/*
 * Script-callable helpers that time a section with one stopwatch shared by StartTimer and
 * StopTimer, write values to the output log, and raise scripting errors on demand.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Scripting.Wrappers;
using System.Diagnostics;

namespace Norrorel.Framework.Scripting.Helpers
{
    public class NorrorelScriptFunctions : NorrorelScriptFunctionExecutor
    {
        private readonly Stopwatch sw = new Stopwatch();

        public NorrorelScriptFunctions()
        {
            ScriptPropertyName = "";
        }

        public void StartTimer()
        {
            // Restart zeroes the elapsed time, so each StartTimer begins a fresh measurement even
            // if the timer was never stopped.
            sw.Restart();
            AppendToOutputLog("Timer Start");
        }

        public void StopTimer()
        {
            sw.Stop();
            // The tick count is added only below 2 ms, where whole milliseconds say little; for
            // example, 1 ms is logged followed by "(ticks:N)".
            AppendToOutputLog("Timer Stop : total elapsed time: " + sw.ElapsedMilliseconds + "ms" + (sw.ElapsedMilliseconds < 2 ? " (ticks:" + sw.ElapsedTicks + ")" : ""));
        }

        public void Output(object obj)
        {
            AppendToOutputLog($"{obj}");
        }

        public void Throw(string exc)
        {
            throw new NorrorelException(NorrorelExceptionCode.Scripting, exc);
        }
    }
}
