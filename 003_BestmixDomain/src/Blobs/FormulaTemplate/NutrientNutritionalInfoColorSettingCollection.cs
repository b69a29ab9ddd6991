/*
 * A typed collection of color settings. WithoutEmpty returns a new collection and leaves this one
 * unchanged.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs.FormulaTemplate;

public class NutrientNutritionalInfoColorSettingCollection : BlobValueCollection<NutrientNutritionalInfoColorSetting>
{
    public NutrientNutritionalInfoColorSettingCollection()
    {
    }

    public NutrientNutritionalInfoColorSettingCollection(IEnumerable<NutrientNutritionalInfoColorSetting> settings)
    {
        AddRange(settings);
    }

    /// <summary>
    /// Keeps only settings whose ColorName is not null, empty or whitespace, whatever their
    /// property name.
    /// </summary>
    public override BlobValueCollection<NutrientNutritionalInfoColorSetting> WithoutEmpty() =>
        new NutrientNutritionalInfoColorSettingCollection(this.Where(s => !string.IsNullOrWhiteSpace(s.ColorName)));
}
