/*
 * Pairs an optional allergen list object with the text shown for it. A chosen allergen shows its
 * DisplayValue; a null one shows a translated label built from UILabel_EntitySelection with the
 * Allergen domain type, lowered by WithParamsToLower. The text is computed only in SetAllergen,
 * which the constructor calls; assigning Allergen directly through its public setter leaves
 * DisplayText unchanged.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Annotations;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;


public class FormulaAllergenValue : INotifyPropertyChanged
{
    public FormulaAllergenValue([CanBeNull] ListAllergen allergen)
    {
        SetAllergen(allergen);
    }

    public ListAllergen Allergen
    {
        get;
        set
        {
            if(Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Allergen));
        }
    }
    public string DisplayText
    {
        get;
        private set
        {
            if(string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(DisplayText));
        }
    }

    /// <summary>
    /// Allergen is assigned first because the non-null branch below reads the DisplayValue of the
    /// property, not the parameter.
    /// </summary>
    void SetAllergen([CanBeNull] ListAllergen allergen)
    {
        Allergen = allergen;
        DisplayText = allergen == null ?
            NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(BestmixDomainType.Allergen).TokenTranslatedValue :
            Allergen.DisplayValue;
    }
    /// <summary>
    /// Returns DisplayText so controls that show an item without a template display the same text.
    /// </summary>
    public override string ToString()
    {
        return DisplayText;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(params string[] propertyNames)
    {
        foreach (string propertyName in propertyNames)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
