using Norrorel.Framework.Core;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when any value of a main formula has been changed.
/// </summary>
public class MainFormulaValueChangedEventArgs : EventArgs
{
  /// <summary>
  /// NewValue is untyped; FieldName tells the receiver how to read it.
  /// </summary>
  public MainFormulaValueChangedEventArgs(NorrorelTypedId recipeTypedId, string fieldName, object newValue)
  {
    RecipeTypedId = recipeTypedId;
    FieldName = fieldName;
    NewValue = newValue;
  }

  public NorrorelTypedId RecipeTypedId { get; }
  public string FieldName { get; }
  public object NewValue { get; }

}
