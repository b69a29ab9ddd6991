/*
 * Flattens classification errors into log lines of the form "key: error", one line per error. The
 * key is built from each entry's domain key data through the shared services, and entries with no
 * errors add no lines.
 */
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers;

public static class ClassificationErrorLogHelper
{
    public static List<string> GetLogLines(List<DomainKeyWithClassifyErrors> displayValueWithClassifyErrorsList, ISharedBusinessServices services)
    {
        var result = new List<string>();
        foreach (var mutableUpdateEntity in displayValueWithClassifyErrorsList)
        {
            var loggingKey = mutableUpdateEntity.DomainKeyData.CreateLoggingKey(services);
            foreach (var error in mutableUpdateEntity.ClassifyErrors.GetErrors())
            {
                result.Add($"{loggingKey}: {error}");
            }
        }

        return result;
    }
}
