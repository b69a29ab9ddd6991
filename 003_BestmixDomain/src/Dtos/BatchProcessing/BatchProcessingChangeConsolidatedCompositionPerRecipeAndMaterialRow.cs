/*
 * Describes one consolidated-composition row for a recipe and material, adding a recipe lookup and
 * a display line for that recipe. The line is rebuilt on every read from the recipe's code,
 * description, optional version, site and optional customer. UseVersions decides whether the
 * version appears and announces the line's change so bound views refresh.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchProcessingChangeConsolidatedCompositionPerRecipeAndMaterialRow : BatchProcessingChangeConsolidatedCompositionMaterialRow
{
 
    [JsonIgnore]
    public NorrorelTypedId EntityTypedId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, RecipeId);

    /// <summary>
    /// Joining RecipeId and MaterialTypedId with a pipe gives each recipe and material pair its own
    /// key.
    /// </summary>
    public override string Id => $"{RecipeId}|{MaterialTypedId}";

    [JsonIgnore]
    public ListRecipe Recipe =>GetListObject<ListRecipe>(RecipeId, true);

    private bool useVersions;

    [JsonIgnore]
    public bool UseVersions
    {
        get => useVersions;
        set
        {
            if (useVersions == value)
                return;
            useVersions = value;
            // RecipeInformation has no setter to raise its own notification, so this toggle must
            // do it.
            NotifyOfPropertyChange(nameof(RecipeInformation));
            NotifyOfPropertyChange(nameof(UseVersions));
        }
    }
    
    /// <summary>
    /// The version part is added only when UseVersions is on, and the customer part is dropped when
    /// CustomerId is -1.
    /// </summary>
    [JsonIgnore]
    public string RecipeInformation => $"{ Recipe.Code} - {Recipe.DescriptionOrNoDescription}{(UseVersions ? $" {Recipe.VersionDisplayValue}" : "")} -  {BestmixToken.Field_Site.TokenTranslatedValue} {Recipe.Site.DescriptionOrNoDescription}{(Recipe.CustomerId == -1 ? "" : $" - { BestmixToken.Field_Customer.TokenTranslatedValue} { Recipe.Customer.DescriptionOrNoDescription}")}";
}
