/*
 * Bundles what a form needs to create a selection or query-definition item for one domain type.
 * The constructor stores the caller's values, then picks which Configuration.Settings members hold
 * the selection and the query definition, and the nameof names of their Id properties. Recipe,
 * Ration and Ingredient are the only domain types with a mapping; any other type makes
 * construction throw.
 */
using System;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Dtos;

public class CreateItemSelectionFormArg
{
    /// <summary>
    /// Assigning a new domain type after construction does not rerun the mapping, so the selection
    /// and query-definition members keep the values chosen for the constructor's type.
    /// </summary>
    public NorrorelDomainType NorrorelDomainType { get; set; }
    public Expression<Func<Configuration, string>> EnumExpression { get; set; }
    public Action<string> SetSelectViaOptionName { get; set; }
    public string BestmixSelectionTypeName { get; set; }
    public string BestmixQueryDefinitionTypeName { get; set; }
    public Expression<Func<Configuration, ListSelection>> SelectionExpression { get; set; }
    public string SelectionPropertyName { get; set; }
    public Expression<Func<Configuration, ListQueryDefinition>> QueryDefinitionExpression { get; set; }
    public string QueryDefinitionPropertyName { get; set; }
    /// <summary>
    /// The two visibility expressions can only be set through the constructor, while every other
    /// property has a public setter and can be replaced afterwards.
    /// </summary>
    public Expression<Func<bool>> VisibilitySelectionField { get; private set; }
    public Expression<Func<bool>> VisibilityQueryDefinitionField { get; private set; }
    public ConfigurationObjectIndex ConfigurationObjectIndex { get; set; }

    public CreateItemSelectionFormArg(
        NorrorelDomainType norrorelDomainType,
        Expression<Func<Configuration, string>> enumExpression,
        Action<string> setSelectViaOptionName,
        string bestmixSelectionTypeName,
        string bestmixQueryDefinitionTypeName,
        Expression<Func<bool>> visibilitySelectionField,
        Expression<Func<bool>> visibilityQueryDefinitionField,
        ConfigurationObjectIndex configurationObjectIndex)
    {
        NorrorelDomainType = norrorelDomainType;
        EnumExpression = enumExpression;
        SetSelectViaOptionName = setSelectViaOptionName;
        BestmixSelectionTypeName = bestmixSelectionTypeName;
        BestmixQueryDefinitionTypeName = bestmixQueryDefinitionTypeName;
        VisibilitySelectionField = visibilitySelectionField;
        VisibilityQueryDefinitionField = visibilityQueryDefinitionField;
        ConfigurationObjectIndex = configurationObjectIndex;
        // Must run after NorrorelDomainType is assigned, because the mapping switches on its name.
        SetPropertiesBasedOnProvidedType();
    }

    private void SetPropertiesBasedOnProvidedType()
    {
        // Matches the domain type's Name against nameof of the domain type members, so only an
        // exact name string matches; for example a type named "Ration" selects RationSelection and
        // RationQueryDefinition with the names RationSelectionId and RationQueryDefinitionId.
        switch (NorrorelDomainType.Name)
        {
            case nameof(BestmixDomainType.Recipe):
                SelectionExpression = x => x.Settings.RecipeSelection;
                SelectionPropertyName = nameof(Bestmix.Domain.Blobs.ConfigurationSettings.RecipeSelectionId);
                QueryDefinitionExpression = x => x.Settings.RecipeQueryDefinition;
                QueryDefinitionPropertyName = nameof(Bestmix.Domain.Blobs.ConfigurationSettings.RecipeQueryDefinitionId);
                break;
            case nameof(BestmixDomainType.Ration):
                SelectionExpression = x => x.Settings.RationSelection;
                SelectionPropertyName = nameof(Bestmix.Domain.Blobs.ConfigurationSettings.RationSelectionId);
                QueryDefinitionExpression = x => x.Settings.RationQueryDefinition;
                QueryDefinitionPropertyName = nameof(Bestmix.Domain.Blobs.ConfigurationSettings.RationQueryDefinitionId);
                break;
            case nameof(BestmixDomainType.Ingredient):
                SelectionExpression = x => x.Settings.IngredientSelection;
                SelectionPropertyName = nameof(Bestmix.Domain.Blobs.ConfigurationSettings.IngredientSelectionId);
                QueryDefinitionExpression = x => x.Settings.IngredientQueryDefinition;
                QueryDefinitionPropertyName = nameof(Bestmix.Domain.Blobs.ConfigurationSettings.IngredientQueryDefinitionId);
                break;
            default:
                // Thrown from the constructor, so no instance exists for an unmapped type.
                throw new NotImplementedException("No mapping defined for " + NorrorelDomainType.Name);
        }
    }
}
