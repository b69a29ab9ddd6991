/*
 * Carries a changed material constraint value to subscribers, identified by main formula, parent
 * formula and material. The constructor throws ArgumentNullException when either formula id is
 * null, so every instance holds both; the material id, field name and new value are stored
 * unchecked.
 */
using Norrorel.Framework.Core;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when any value of any material constraint has been changed.
/// </summary>
public class MaterialConstraintValueChangedEventArgs : EventArgs
{
  public MaterialConstraintValueChangedEventArgs(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId parentFormulaTypedId, NorrorelTypedId materialTypedId, bool isConcentrate, string fieldName, object newValue)
  {
    // Parameter names are passed as literal strings, so renaming a parameter leaves the old name
    // in the exception.
    MainFormulaTypedId = mainFormulaTypedId ?? throw new ArgumentNullException("mainFormulaTypedId");
    ParentFormulaTypedId = parentFormulaTypedId ?? throw new ArgumentNullException("parentFormulaTypedId"); ;
    MaterialTypedId = materialTypedId;
    IsConcentrate = isConcentrate;
    FieldName = fieldName;
    NewValue = newValue;
  }

  public NorrorelTypedId MainFormulaTypedId { get; }
  public NorrorelTypedId ParentFormulaTypedId { get; }
  public NorrorelTypedId MaterialTypedId { get; }
  public bool IsConcentrate { get; }
  public string FieldName { get; }
  public object NewValue { get; }
}
