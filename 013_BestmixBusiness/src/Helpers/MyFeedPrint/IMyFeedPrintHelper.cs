/*
 * Declares one call taking data and query parameters and returning a string.
 */
using Bestmix.Domain.Dtos.MyFeedPrint;

namespace Bestmix.Business.Helpers.MyFeedPrint;

public interface IMyFeedPrintHelper
{
    string CallAPI(MyFeedPrintData myFeedPrintData, MyFeedPrintQueryParameters queryParameters);
}
