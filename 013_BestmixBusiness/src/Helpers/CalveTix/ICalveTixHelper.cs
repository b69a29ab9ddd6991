/*
 * Declares authorizing with data and getting a string from GetLcia.
 */
using Bestmix.Domain.Dtos.CalveTix;

namespace Bestmix.Business.Helpers.CalveTix;

public interface ICalveTixHelper
{
    bool Authorize(CalveTixData calveTixData);

    string GetLcia(string body, string method);
}
