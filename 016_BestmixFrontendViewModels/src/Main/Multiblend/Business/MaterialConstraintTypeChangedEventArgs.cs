/*
 * Carries a material constraint type change to subscribers. It holds the new type name, the
 * material and whether it is a concentrate, the parent and main formula ids, and the result object
 * from setting the type. All values are fixed at construction, and none is checked for null.
 */
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Norrorel.Framework.Core;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when any constraint type of any material has been changed.
/// </summary>
public class MaterialConstraintTypeChangedEventArgs : EventArgs
{
  public MaterialConstraintTypeChangedEventArgs(string constraintTypeName, NorrorelTypedId materialTypedId, bool isConcentrate, NorrorelTypedId parentFormulaTypedId, NorrorelTypedId mainFormulaTypedId, FormulaDataSetMaterialConstraintTypeResult setMaterialConstraintTypeResult)
  {
    ConstraintTypeName = constraintTypeName;
    MaterialTypedId = materialTypedId;
    IsConcentrate = isConcentrate;
    ParentFormulaTypedId = parentFormulaTypedId;
    MainFormulaTypedId = mainFormulaTypedId;
    SetMaterialConstraintTypeResult = setMaterialConstraintTypeResult;
  }

  public string ConstraintTypeName { get; }
  public NorrorelTypedId MaterialTypedId { get; }
  public bool IsConcentrate { get; }
  public NorrorelTypedId ParentFormulaTypedId { get; }
  public NorrorelTypedId MainFormulaTypedId { get; }
  public FormulaDataSetMaterialConstraintTypeResult SetMaterialConstraintTypeResult { get; }
}
