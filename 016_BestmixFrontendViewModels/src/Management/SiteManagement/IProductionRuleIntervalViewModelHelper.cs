/*
 * A helper that builds a grid context of interval detail values for a production rule and exposes
 * those values. It tracks and resets changes, and validates the values either all together or at
 * one index.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs.ProductionRules;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement;

public interface IProductionRuleIntervalViewModelHelper
{
    NorrorelGridContext<IntervalDetailValue> CreateGridContext(ProductionRule entity);
    IntervalDetailValueCollection IntervalDetailValues { get; }
    bool HasChanges { get; }
    void ResetChanges();
    bool ValidateIntervalDetailValues();
    bool ValidateIntervalDetailValues(int index);
}
