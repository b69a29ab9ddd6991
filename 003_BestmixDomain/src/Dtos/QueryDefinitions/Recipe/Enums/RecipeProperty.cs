/*
 * Enumerates the recipe properties a query can work with. They range from descriptive fields such
 * as Code, Description, Folder and Site to data-bearing ones such as Composition, Consolidated
 * composition, Analysis, Forecast, Selection and Parameters. Each static value is labelled with a
 * default translation text through its DefaultTranslation attribute.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;

public class RecipeProperty : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Code")]
    public static RecipeProperty Code;

    [DefaultTranslation("Description")]
    public static RecipeProperty Description;

    [DefaultTranslation("Extended description")]
    public static RecipeProperty ExtendedDescription;

    [DefaultTranslation("Folder")]
    public static RecipeProperty Folder;

    [DefaultTranslation("Animal type")]
    public static RecipeProperty AnimalType;

    [DefaultTranslation("Site")]
    public static RecipeProperty Site;

    [DefaultTranslation("Inclusion rate")]
    public static RecipeProperty InclusionRate;

    [DefaultTranslation("Composition")]
    public static RecipeProperty Composition;

    [DefaultTranslation("Consolidated composition")]
    public static RecipeProperty ConsolidatedComposition;
    
    [DefaultTranslation("Analysis")]
    public static RecipeProperty Analysis;
    
    [DefaultTranslation("Forecast")]
    public static RecipeProperty Forecast;

    [DefaultTranslation("Selection")]
    public static RecipeProperty Selection;

    [DefaultTranslation("Parameters")]
    public static RecipeProperty Parameters;

    /// <summary>
    /// Held on each value instance, so replacing it on a static value changes it for every user of
    /// that value.
    /// </summary>
    public NorrorelTranslateToken TranslateToken { get; set; }
}
