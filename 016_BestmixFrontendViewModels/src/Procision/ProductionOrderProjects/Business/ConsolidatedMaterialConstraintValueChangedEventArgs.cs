/*
 * Carries the details of an edit to a consolidated material constraint: the main production order
 * id, the material's typed id, the edited field's name and the new value. All are fixed at
 * construction.
 */
using Norrorel.Framework.Core;
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business;

public class ConsolidatedMaterialConstraintValueChangedEventArgs : EventArgs
{
    public ConsolidatedMaterialConstraintValueChangedEventArgs(int mainProductionOrderId, NorrorelTypedId materialTypedId, string fieldName, object newValue)
    {
        MainProductionOrderId = mainProductionOrderId;
        MaterialTypedId = materialTypedId;
        FieldName = fieldName;
        NewValue = newValue;
    }

    public int MainProductionOrderId { get; }

    public NorrorelTypedId MaterialTypedId { get; }

    public string FieldName { get; }

    public object NewValue { get; }
}
