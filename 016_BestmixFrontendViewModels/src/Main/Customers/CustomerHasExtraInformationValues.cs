/*
 * Supplies a fixed, empty set of extra-information values for a customer. The three
 * extra-information collections start empty and cannot be replaced, and every capability flag
 * reports false. Only the parameter selections can be assigned from outside.
 */
using System;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Main.Customers;

public class CustomerHasExtraInformationValues : IHasExtraInformationValues, IHasParameterSelectionValues
{
  public int GetNewExtraInformationStartSequence()
  {
    throw new NotImplementedException();
  }

  public ExtraNutrientInformationValueCollection ExtraNutrientInformationValues { get; } = [];
  public ExtraParameterInformationValueCollection ExtraParameterInformationValues { get; } = [];
  public ExtraGeneralParameterInformationValueCollection ExtraGeneralParameterInformationValues { get; } = [];
  public bool HasAdditionalExtraInformation => false;
  public bool HasConcentrateOption => false;
  public bool HasExtraNutrientInformation => false;
  public bool HasExtraParameterInformation => false;
  public bool ShowDisplayUnitOnTop => false;
  public bool LiquidRecipe => false;
  /// <summary>
  /// This has no initializer, so it stays null until a caller assigns it.
  /// </summary>
  public ParameterSelectionValueCollection ParameterSelections { get; set; }
}
