/*
 * Enumerates Exception, Failure and Success, backed by 0, 1 and 2.
 */
namespace Bestmix.Business.Helpers.Connect;

public enum DataUploaderRequestStatus
{
    Exception,
    Failure,
    Success
}
