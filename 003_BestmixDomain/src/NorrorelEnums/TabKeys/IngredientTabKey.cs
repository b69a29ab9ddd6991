/*
 * Declares the tabs for an ingredient as static fields, each with a default caption and display
 * sequence from 1 to 13. None carries a TabSetting, so there is no per-domain filtering here.
 * Lookups by name and full listing go straight to NorrorelEnum. General is the only tab that
 * reports itself as read-only.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

public class IngredientTabKey : BestmixTabKey
{
    [DefaultTranslation(@"General"), DisplaySequence(1)]
    public static IngredientTabKey General;

    [DefaultTranslation(@"Analysis"), DisplaySequence(2)]
    public static IngredientTabKey Analysis;

    [DefaultTranslation(@"Parameters"), DisplaySequence(3)]
    public static IngredientTabKey Parameters;

    [DefaultTranslation(@"Coefficients"), DisplaySequence(4)]
    public static IngredientTabKey Coefficients;

    [DefaultTranslation(@"Enzyme information"), DisplaySequence(5)]
    public static IngredientTabKey EnzymeInformation;

    [DefaultTranslation(@"GHS"), DisplaySequence(6)]
    public static IngredientTabKey GHS;

    [DefaultTranslation(@"Allergens"), DisplaySequence(7)]
    public static IngredientTabKey Allergens;

    [DefaultTranslation(@"Claims"), DisplaySequence(8)]
    public static IngredientTabKey Claims;

    [DefaultTranslation(@"Declaration"), DisplaySequence(9)]
    public static IngredientTabKey Declaration;

    [DefaultTranslation(@"Framework"), DisplaySequence(10)]
    public static IngredientTabKey Framework;

    [DefaultTranslation(@"Measures"), DisplaySequence(11)]
    public static IngredientTabKey Measures;

    [DefaultTranslation(@"Sources"), DisplaySequence(12)]
    public static IngredientTabKey Sources;

    [DefaultTranslation(@"Links"), DisplaySequence(13)]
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
        // Returns every declared ingredient tab, with no domain-type filter.
        return NorrorelEnum.GetAll<IngredientTabKey>();
    }

    /// <summary>
    /// Checks by Name, so only the General tab is read-only.
    /// </summary>
    public override bool IsReadOnly => Name == General.Name;
}
