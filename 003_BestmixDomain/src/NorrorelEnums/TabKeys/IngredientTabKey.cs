using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

/// <summary>
/// Ingredient tabs. None carries a TabSetting, so every tab applies and GetAll returns all of them.
/// </summary>
public class IngredientTabKey : BestmixTabKey
{
    [EnumField(DisplaySequence = 1, TitleTranslations = @"General")]
    public static IngredientTabKey General;

    [EnumField(DisplaySequence = 2, TitleTranslations = @"Analysis")]
    public static IngredientTabKey Analysis;

    [EnumField(DisplaySequence = 3, TitleTranslations = @"Parameters")]
    public static IngredientTabKey Parameters;

    [EnumField(DisplaySequence = 4, TitleTranslations = @"Coefficients")]
    public static IngredientTabKey Coefficients;

    [EnumField(DisplaySequence = 5, TitleTranslations = @"Enzyme information")]
    public static IngredientTabKey EnzymeInformation;

    [EnumField(DisplaySequence = 6, TitleTranslations = @"GHS")]
    public static IngredientTabKey GHS;

    [EnumField(DisplaySequence = 7, TitleTranslations = @"Allergens")]
    public static IngredientTabKey Allergens;

    [EnumField(DisplaySequence = 8, TitleTranslations = @"Claims")]
    public static IngredientTabKey Claims;

    [EnumField(DisplaySequence = 9, TitleTranslations = @"Declaration")]
    public static IngredientTabKey Declaration;

    [EnumField(DisplaySequence = 10, TitleTranslations = @"Framework")]
    public static IngredientTabKey Framework;

    [EnumField(DisplaySequence = 11, TitleTranslations = @"Measures")]
    public static IngredientTabKey Measures;

    [EnumField(DisplaySequence = 12, TitleTranslations = @"Sources")]
    public static IngredientTabKey Sources;

    [EnumField(DisplaySequence = 13, TitleTranslations = @"Links")]
    public static IngredientTabKey Links;

    /// <summary>
    /// Looks a tab up by its field name through NorrorelEnum.
    /// </summary>
    public static IngredientTabKey GetByName(string name)
    {
        return NorrorelEnum.GetByName<IngredientTabKey>(name);
    }

    public static List<IngredientTabKey> GetAll()
    {
        return NorrorelEnum.GetAll<IngredientTabKey>();
    }

    /// <summary>
    /// General is the only tab marked read-only.
    /// </summary>
    public override bool IsReadOnly => Name == General.Name;
}
