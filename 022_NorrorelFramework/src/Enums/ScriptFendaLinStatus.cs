/*
 * Reports a ScriptFendaLin state: not initialized, an execution error, a license error, or ok.
 */
namespace Norrorel.Framework.Enums
{
    public enum ScriptFendaLinStatus
    {
        NotInitialized,
        ExecutionError,
        LicenseError,
        Ok
    }
}
