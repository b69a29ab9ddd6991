/*
 * Defines the amount bases used for constraints, in absolute and percentage forms, each on
 * product, dry matter or a reference nutrient. Every form has a separate "Main" field for
 * minimum/maximum use, and lookup by name and listing are typed to this class.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Amount bases for constraints. Fields are typed as the base NorrorelEnum, so code that reads them
/// must cast to use them as this type.
/// </summary>
public class BestmixAmountBase : Norrorel.Framework.NorrorelEnums.NorrorelEnum, Norrorel.Framework.DomainObjectInterfaces.IHasTranslateToken
{
    #region Global use 
	/// <summary>
	/// The absolute "Main" fields below reuse the same default texts as these three. Their labels
	/// match, and only the field names tell them apart.
	/// </summary>
	[DefaultTranslation("Absolute")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum Absolute;
	[DefaultTranslation("Absolute on DM")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum AbsoluteOnDryMatter;
	[DefaultTranslation("Absolute on Ref")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum AbsoluteOnReferenceNutrient;

    #endregion

    #region Minimum/Maximum use 
	[DefaultTranslation("Absolute")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum AbsoluteMain;
	[DefaultTranslation("Absolute on DM")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum AbsoluteOnDryMatterMain;
	[DefaultTranslation("Absolute on Ref")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum AbsoluteOnReferenceNutrientMain;

    #endregion

    #region Global use
	[DefaultTranslation("Percentage")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum Percentage;

    /// <summary>
    /// PercentageConcentrate has no "Main" twin, unlike the other percentage fields.
    /// </summary>
    [DefaultTranslation("% concentrate")]
    public static Norrorel.Framework.NorrorelEnums.NorrorelEnum PercentageConcentrate;

    [DefaultTranslation("Percentage on DM")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum PercentageOnDryMatter;
	[DefaultTranslation("Percentage on Ref")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum PercentageOnReferenceNutrient;
	
	#endregion
	
    #region Minimum/Maximum use 
	/// <summary>
	/// Unlike the absolute "Main" fields, the percentage "Main" fields have default texts ending in
	/// "main".
	/// </summary>
	[DefaultTranslation("Percentage main")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum PercentageMain;
	[DefaultTranslation("Percentage on DM main")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum PercentageOnDryMatterMain;
	[DefaultTranslation("Percentage on Ref main")] 
	public static Norrorel.Framework.NorrorelEnums.NorrorelEnum PercentageOnReferenceNutrientMain;
    #endregion

    public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Returns the typed class even though the fields are declared as the base enum type.
    /// </summary>
    public static BestmixAmountBase GetByName(string name)
    {
        return GetByName<BestmixAmountBase>(name);
    }

    public static List<BestmixAmountBase> GetAll()
    {
        return GetAll<BestmixAmountBase>();
    }
}
