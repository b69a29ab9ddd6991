/*
 * Carries one nutrient's swing settings for a row, tagged with the translated on-product value
 * type and a unit label. Its security flag marks a row as blocked only when the user cannot read
 * the nutrient and no swing limit has been entered.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Swing;

public class SwingNutrientRow : ICanBeBlockedBySecurity, INotifyPropertyChanged
{
    public SwingNutrientRow(ListNutrient nutrient, int numberOfDecimals, string unitDescription)
    {
        Nutrient = nutrient;
        NumberOfDecimals = numberOfDecimals;
        Type = BestmixFormulaNutrientValueType.OnProduct.TranslateToken.TokenTranslatedValue;
        UnitDescription = unitDescription;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ListNutrient Nutrient { get; }

    public string Type { get; set; }

    public string UnitDescription { get; set; }

    public bool Active { get; set; }

    public double? VisualLower { get; set; }

    public double? VisualUpper { get; set; }

    public string SwingDeviationTypeName { get; set; }

    public int NumberOfDecimals { get; set; }

    public BestmixSwingDeviationType SwingDeviationType
    {
        get => BestmixSwingDeviationType.GetByName(SwingDeviationTypeName);
        set => SwingDeviationTypeName = value?.Name;
    }

    public double? VisualReferenceValue { get; set; }

    public double? VisualSwingMinimum { get; set; }

    public double? VisualSwingMaximum { get; set; }

    [JsonIgnore]
    public bool BlockedBySecurity
    {
        // For example, a nutrient without read permission that has VisualSwingMinimum 2 and no
        // maximum gives false, because the row is not empty.
        get => !Nutrient.HasReadPermission && IsEmptyOrDefault;
        set
        {
            // Assigning the current value is a no-op; any other value throws, so the flag stays
            // derived and cannot be set from outside.
            if (BlockedBySecurity == value)
            {
                return;
            }

            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public bool IsEmptyOrDefault => !VisualSwingMinimum.HasValue && !VisualSwingMaximum.HasValue;
}
