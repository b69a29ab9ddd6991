/*
 * Declares one synchronous call that turns a string body into a JObject.
 */
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Helpers.UpHPrediction;

public interface IUpHPredictionHelper
{
    JObject Execute(string body);
}
