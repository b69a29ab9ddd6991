/*
 * Event data for a changed nutrient value on a main formula. It records where the change came
 * from, the formula's typed id, the nutrient id, the field and constraint type names, and the
 * value it now holds, which may be null.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
public class NutrientValueChangedEventArgs : EventArgs
{
    public NutrientValueChangedEventArgs(NutrientChangeOrigin origin, NorrorelTypedId mainFormulaTypedId, int nutrientId, string fieldName, string constraintTypeName, object? newValue)
    {
        Origin = origin;
        MainFormulaTypedId = mainFormulaTypedId;
        NutrientId = nutrientId;
        FieldName = fieldName;
        ConstraintTypeName = constraintTypeName;
        NewValue = newValue;
    }

    /// <summary>
    /// Origin lets handlers tell apart the sources of a change without comparing the other fields.
    /// </summary>
    public NutrientChangeOrigin Origin { get; }
    public NorrorelTypedId MainFormulaTypedId { get; }
    public int NutrientId { get; }
    public string FieldName { get; }
    public string ConstraintTypeName { get; }
    public object? NewValue { get; }
}
