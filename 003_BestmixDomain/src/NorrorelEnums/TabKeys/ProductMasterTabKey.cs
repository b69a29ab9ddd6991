/*
 * Lists the nine tabs of the product master screen, each with a display sequence and a default
 * caption, and adds typed lookups by name and of all values. IsReadOnly is true only for the tab
 * named like General.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.TabKeys;

public class ProductMasterTabKey : BestmixTabKey
{
    #region System values

    [DisplaySequence(1)]
    [DefaultTranslation("General")]
    public static ProductMasterTabKey General;

    [DisplaySequence(2)]
    [DefaultTranslation("Parameters")]
    public static ProductMasterTabKey Parameters;

    [DisplaySequence(3)]
    [DefaultTranslation("Composition")]
    public static ProductMasterTabKey Composition;

    [DisplaySequence(4)]
    [DefaultTranslation("Extra ingredients")]
    public static ProductMasterTabKey ExtraIngredients;

    [DisplaySequence(6)]
    [DefaultTranslation("List of ingredients")]
    public static ProductMasterTabKey ListOfIngredients;

    [DisplaySequence(7)]
    [DefaultTranslation("Overview")]
    public static ProductMasterTabKey Overview;

    [DisplaySequence(8)]
    [DefaultTranslation("Products")]
    public static ProductMasterTabKey Products;

    [DisplaySequence(9)]
    [DefaultTranslation("Measures")]
    public static ProductMasterTabKey Measures;

    [DisplaySequence(10)]
    [DefaultTranslation("Library")]
    public static ProductMasterTabKey Library;

    #endregion

    /// <summary>
    /// Returns the typed key through the framework's generic lookup, so callers need no cast.
    /// </summary>
    public static ProductMasterTabKey GetByName(string name)
    {
        return GetByName<ProductMasterTabKey>(name);
    }

    public static List<ProductMasterTabKey> GetAll()
    {
        return GetAll<ProductMasterTabKey>();
    }

    public override bool IsReadOnly
    {
        get
        {
            // Compares by Name, so any instance with the name of General counts, not only the
            // static field itself, and the other eight tabs give false.
            return Name == General.Name;
        }
    }
};
