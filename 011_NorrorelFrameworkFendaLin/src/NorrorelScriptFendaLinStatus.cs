using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Tracking;
using FendaLin.Basic;

namespace Norrorel.Framework.FendaLin
{
    /// <summary>
    /// Holds one process-wide result of the validation script; Get only reports it and never runs
    /// the script, so callers see NotInitialized until Initialize has run.
    /// </summary>
    public static class NorrorelScriptFendaLinStatus
    {
        private static string _message = "FendaLin not initialized";
        private static ScriptFendaLinStatus _status = ScriptFendaLinStatus.NotInitialized;

        /// <summary>
        /// Gets the FendaLin script execution status.
        /// </summary>
        public static ScriptFendaLinStatus Get(out string message)
        {
            NorrorelTracker.TrackTrace(NorrorelTrackCategory.FendaLin, $"{nameof(NorrorelScriptFendaLinStatus)}.{nameof(Get)} = {_message}");

            message = _message;
            return _status;
        }

        /// <summary>
        /// Runs the validation script synchronously and records the outcome; calling it again
        /// overwrites the previous status and message.
        /// </summary>
        public static void Initialize(string script, Func<Action, NorrorelScriptRuntime> runtimeBuilder)
        {
            NorrorelTracker.TrackTrace(NorrorelTrackCategory.FendaLin, $"{nameof(NorrorelScriptFendaLinStatus)}.{nameof(Initialize)}");

            ExecuteValidationScript(script, runtimeBuilder);
        }

        private static void Set(ScriptFendaLinStatus status, string errorMessage)
        {
            _status = status;

            // Any status other than Ok, NotInitialized or LicenseError is reported as
            // ExecutionError, so the stored status is always one of those four.
            switch (_status)
            {
                case ScriptFendaLinStatus.Ok:
                    _message = "Ok";
                    break;
                case ScriptFendaLinStatus.NotInitialized:
                    _message = "FendaLin not initialized";
                    break;
                case ScriptFendaLinStatus.LicenseError:
                    _message = "FendaLin license invalid (" + errorMessage + ")";
                    break;
                default:
                    // A blank error text becomes "unknown", so a failed run with no message still
                    // reads "FendaLin execution error (unknown)".
                    string errorMsg = errorMessage.IsNotNullOrWhiteSpace()
                        ? errorMessage
                        : "unknown";

                    _message = "FendaLin execution error (" + errorMsg + ")";
                    _status = ScriptFendaLinStatus.ExecutionError;
                    break;
            }

            NorrorelTracker.TrackTrace(NorrorelTrackCategory.FendaLin, $"{nameof(NorrorelScriptFendaLinStatus)}.{nameof(Set)} = {_message}");
        }

        private static void ExecuteValidationScript(string script, Func<Action, NorrorelScriptRuntime> runtimeBuilder)
        {
            bool validationResult = false;
            string errorMessage = string.Empty;

            // Starts from the current status so a second run keeps a known starting value; every
            // path below replaces it before Set.
            var status = _status;

            try
            {
                // A missing or false RunsInCloud setting selects the WPF executor; only a true
                // value selects the ASP executor. A value that is not a boolean throws and lands
                // in the catch as ExecutionError.
                var fendaLinExecutor = !Convert.ToBoolean(ConfigurationAppSettings.Get("RunsInCloud"))
                    ? (INorrorelFendaLinExecutor) new NorrorelScriptFendaLinWpfExecutor(true)
                    : new NorrorelScriptFendaLinAspExecutor();

                using var executor = fendaLinExecutor;

                executor.Initialize();
                // The script proves it ran by calling back into the runtime; without that callback
                // the run counts as ExecutionError even when no script error occurred.
                executor.Runtime = runtimeBuilder.Invoke(() => validationResult = true);
                executor.Execute("ValidationScript", script);

                // Script errors are rethrown so that the certificate check in the catch also
                // applies to them.
                if (executor.HasScriptError)
                {
                    throw new Exception(executor.ScriptError?.Error);
                }

                status = validationResult
                    ? ScriptFendaLinStatus.Ok
                    : ScriptFendaLinStatus.ExecutionError;
            }
            catch (Exception ex)
            {
                NorrorelTracker.TrackException(ex);

                // Classification is by text only: any message containing "certificate", in any
                // case, counts as a licence problem.
                status = ex.Message.ToLower().Contains("certificate")
                    ? ScriptFendaLinStatus.LicenseError
                    : ScriptFendaLinStatus.ExecutionError;

                // With no inner exception this leaves a trailing space, e.g. "boom ".
                errorMessage = ex.Message + " " + ex.InnerException?.Message;
            }

            Set(status, errorMessage);
        }
    }
}
