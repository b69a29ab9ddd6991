/*
 * Authorize returns a string that Execute takes as authToken with a body, returning a JObject.
 */
using Bestmix.Domain.Dtos.DairySim;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Helpers.DairySim;

public interface IDairySimHelper
{
    string Authorize(DairySimData dairySimData);

    JObject Execute(string authToken, string body);
}
