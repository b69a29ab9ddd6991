/*
 * Analysis values of one material, scoped by customer and site ids.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Formulas;

public interface IMaterialAnalysisValues
{
    NorrorelTypedId MaterialTypedId { get; }
    int CustomerId { get; }
    int SiteId { get; }
    AnalysisValueCollection Analysis { get; }
}
