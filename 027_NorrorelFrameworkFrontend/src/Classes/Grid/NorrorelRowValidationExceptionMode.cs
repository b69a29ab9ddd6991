/*
 * Handling for a failed row validation; Alert, Continue and Display alias existing members.
 */
namespace Norrorel.Framework.Frontend.Classes.Grid;

public enum NorrorelRowValidationExceptionMode
{
    DisplayError,
    ThrowException,
    NoAction,
    Ignore,
    Alert = ThrowException,
    Continue = NoAction,
    Display = DisplayError
}
