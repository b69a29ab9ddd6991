/*
 * Holds the forecasts of a forecast list and finds one by formula, turning a formula type name and
 * id into the domain key that GetByDomainKey looks up.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs;

/// <summary>
/// The forecasts of a forecast list, one per formula.
/// </summary>
public class ForecastValueCollection : BlobValueCollection<ForecastValue>
{
    public ForecastValueCollection()
    {
    }

    public ForecastValueCollection(IEnumerable<ForecastValue> content) : base(content)
    {
    }

    public ForecastValue Find(string formulaTypeName, int formulaId)
    {
        // Both arguments go into one key, so a lookup needs the exact type name and id pair.
        return GetByDomainKey(OverwritableObject.CreateDomainKey(formulaTypeName, formulaId));
    }
}
