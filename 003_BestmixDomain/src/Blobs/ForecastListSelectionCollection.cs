using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs;

/// <summary>
/// The forecast lists taken into a consolidated forecast list.
/// </summary>
public class ForecastListSelectionCollection : BlobValueCollection<ForecastListSelection>
{
    public ForecastListSelectionCollection()
    {
    }

    public ForecastListSelectionCollection(IEnumerable<ForecastListSelection> content) : base(content)
    {
    }
}
