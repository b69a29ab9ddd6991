/*
 * Declares authorization, plus an API call that returns result and errors strings.
 */
using Bestmix.Domain.Dtos.Sustell;

namespace Bestmix.Business.Helpers.Sustell;

public interface ISustellHelper
{
    bool Authorize(SustellData sustellData);

    (string Result, string Errors) CallAPI(string query);
}
