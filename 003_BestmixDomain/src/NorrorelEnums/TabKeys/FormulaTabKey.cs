/*
 * Declares the top-level formula tabs, each with a default caption, a display sequence and
 * optional TabSetting attributes that name the domain types it belongs to. The field names also
 * serve as the ParentTab keys that FormulaSubTabKey refers to. Per-type lists come from
 * GetAllForDomainType. The non-concentrate list also removes GeneralConstraints, and
 * post-processing uses a fixed hand-picked list. Only General reports itself as read-only.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainTypes;

#endregion

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

public class FormulaTabKey : BestmixTabKey
{
    /// <summary>
    /// General through ExternalConstraints carry no TabSetting, unlike every tab after them.
    /// </summary>
    [DefaultTranslation(@"General"), DisplaySequence(1)]
    public static FormulaTabKey General;

    [DefaultTranslation(@"Parameters"), DisplaySequence(2)]
    public static FormulaTabKey Parameters;

    [DefaultTranslation(@"Composition"), DisplaySequence(3)]
    public static FormulaTabKey Composition;

    [DefaultTranslation(@"Consolidated composition"), DisplaySequence(4)]
    public static FormulaTabKey Consolidated;

    [DefaultTranslation(@"Internal constraints"), DisplaySequence(5)]
    public static FormulaTabKey InternalConstraints;

    [DefaultTranslation(@"Consolidated internal constraints"), DisplaySequence(6)]
    public static FormulaTabKey ConsolidatedInternalConstraints;

    [DefaultTranslation(@"Consolidated external constraints"), DisplaySequence(7)]
    public static FormulaTabKey ExternalConstraints;

    [DefaultTranslation(@"Swing"), DisplaySequence(8), TabSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaTabKey Swing;

    [DefaultTranslation(@"Cost constraints"), DisplaySequence(9), TabSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaTabKey CostConstraints;

    [DefaultTranslation(@"Nutrient deviation"), DisplaySequence(10), TabSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaTabKey NutrientDeviation;

    [DefaultTranslation(@"GHS"), DisplaySequence(11), TabSetting(nameof(BestmixDomainType.Recipe)), TabSetting(nameof(BestmixDomainType.Product))]
    public static FormulaTabKey GHS;

    [DefaultTranslation(@"Servings"), DisplaySequence(12), TabSetting(nameof(BestmixDomainType.Recipe)), TabSetting(nameof(BestmixDomainType.Product))]
    public static FormulaTabKey Servings;

    /// <summary>
    /// The only tab tagged solely for Ration. GetAllForNonConcentrate strips it out, so of the two
    /// Ration lists it appears only in the concentrate one.
    /// </summary>
    [DefaultTranslation(@"General constraints"), DisplaySequence(13), TabSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaTabKey GeneralConstraints;

    [DefaultTranslation(@"Allergens"), DisplaySequence(14), TabSetting(nameof(BestmixDomainType.Recipe)), TabSetting(nameof(BestmixDomainType.Product))]
    public static FormulaTabKey Allergens;

    [DefaultTranslation(@"Claims"), DisplaySequence(15), TabSetting(nameof(BestmixDomainType.Recipe)), TabSetting(nameof(BestmixDomainType.Product))]
    public static FormulaTabKey Claims;

    [DefaultTranslation(@"Product masters"), DisplaySequence(16), TabSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaTabKey ProductMasters;

    [DefaultTranslation(@"Declaration"), DisplaySequence(17), TabSetting(nameof(BestmixDomainType.Recipe)), TabSetting(nameof(BestmixDomainType.Product)), TabSetting(nameof(BestmixDomainType.Configuration))]
    public static FormulaTabKey Declaration;

    /// <summary>
    /// The fractional sequences 17.1 and 17.2 fall between Declaration (17) and Framework (18), so
    /// these tabs fit in without renumbering the rest.
    /// </summary>
    [DefaultTranslation(@"Packaging sets"), DisplaySequence(17.1), TabSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaTabKey PackagingSets;

    [DefaultTranslation(@"Packaging"), DisplaySequence(17.2), TabSetting(nameof(BestmixDomainType.Product))]
    public static FormulaTabKey Packaging;

    [DefaultTranslation(@"Framework"), DisplaySequence(18), TabSetting(nameof(BestmixDomainType.Recipe))]
    public static FormulaTabKey Framework;

    [DefaultTranslation(@"Loading sheet"), DisplaySequence(19), TabSetting(nameof(BestmixDomainType.Recipe)), TabSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaTabKey LoadingSheet;

    [DefaultTranslation(@"Feeding sheet"), DisplaySequence(20), TabSetting(nameof(BestmixDomainType.Ration))]
    public static FormulaTabKey FeedingSheet;

    [DefaultTranslation(@"Communication status"), DisplaySequence(21), TabSetting(nameof(BestmixDomainType.Product))]
    public static FormulaTabKey CommunicationStatus;

    [DefaultTranslation(@"Approval status"), DisplaySequence(22), TabSetting(nameof(BestmixDomainType.Product))]
    public static FormulaTabKey ApprovalStatus;

    [DefaultTranslation(@"Measures"), DisplaySequence(23), TabSetting(nameof(BestmixDomainType.Recipe)), TabSetting(nameof(BestmixDomainType.Product))]
    public static FormulaTabKey Measures;

    [DefaultTranslation(@"Library"), DisplaySequence(24), TabSetting(nameof(BestmixDomainType.Recipe)), TabSetting(nameof(BestmixDomainType.Product))]
    public static FormulaTabKey Library;

    /// <summary>
    /// The only tab tagged for all four domain types: Recipe, Product, Ration and Configuration.
    /// </summary>
    [DefaultTranslation(@"Links"), DisplaySequence(25), TabSetting(nameof(BestmixDomainType.Recipe)), TabSetting(nameof(BestmixDomainType.Product)), TabSetting(nameof(BestmixDomainType.Ration)), TabSetting(nameof(BestmixDomainType.Configuration))]
    public static FormulaTabKey Links;

    public static FormulaTabKey GetByName(string name)
    {
        return NorrorelEnum.GetByName<FormulaTabKey>(name);
    }

    public static List<FormulaTabKey> GetAllForNonConcentrate()
    {
        // Starts from the Ration list and removes GeneralConstraints with Except. Except also
        // drops any duplicate entries.
        return GetAllForDomainType<FormulaTabKey>(BestmixDomainType.Ration).Except(new List<FormulaTabKey> {GeneralConstraints}).ToList();
    }

    public static List<FormulaTabKey> GetAllForConcentrate()
    {
        // Returns the full Ration list, GeneralConstraints included.
        return GetAllForDomainType<FormulaTabKey>(BestmixDomainType.Ration);
    }

    public static List<FormulaTabKey> GetAllForRecipe()
    {
        return GetAllForDomainType<FormulaTabKey>(BestmixDomainType.Recipe);
    }

    public static List<FormulaTabKey> GetAllForProduct()
    {
        return GetAllForDomainType<FormulaTabKey>(BestmixDomainType.Product);
    }

    /// <summary>
    /// Ignores TabSetting entirely and returns these five tabs in the order written.
    /// </summary>
    public static List<FormulaTabKey> GetAllForPostProcessing()
    {
        return new List<FormulaTabKey>
        {
            General, Parameters, Composition, Declaration, Links,
        };
    }

    /// <summary>
    /// Only General is read-only; the check is by Name.
    /// </summary>
    public override bool IsReadOnly => Name == General.Name;
}
