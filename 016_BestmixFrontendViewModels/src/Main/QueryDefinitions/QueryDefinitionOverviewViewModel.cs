/*
 * Lists query definitions and limits which subtypes can be created from the overview. The subtype
 * list starts with every BestmixQueryDefinitionType and always drops five framework, workflow and
 * sync types, then drops product and ration types when the matching feature is off. Creating with
 * no subtype falls back to the ingredient query definition.
 */
namespace Bestmix.Frontend.ViewModels.Main.QueryDefinitions;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;

/// <summary>
/// Reuses the generic overview view for list query definitions.
/// </summary>
[UseViewFrom(typeof(OverviewViewModel<ListQueryDefinition>))]
public class QueryDefinitionOverviewViewModel : BestmixOverviewViewModel<ListQueryDefinition>
{
    /// <inheritdoc />
    protected override List<NorrorelDomainSubType> PossibleDomainSubTypes => this.GetPossibleDomainSubTypes();

    /// <inheritdoc />
    public override async Task<IDomainObject> CreateNew(NorrorelDomainSubType subtype)
    {
        // A null subtype is replaced before the base creates the entity, so the base never
        // receives null.
        return await base.CreateNew(EnsureDomainSubType(subtype));
    }

    /// <summary>
    /// Ensures that a non-empty domain subtype is being returned - defaults to <see
    /// cref="BestmixQueryDefinitionType.IngredientQueryDefinition"/> when <paramref name="subtype" /> is <see
    /// langword="null" />.
    /// </summary>
    /// <param name="subtype">The requested subtype.</param>
    /// <returns>Passed in subtype or <see cref="BestmixQueryDefinitionType.IngredientQueryDefinition"/>.</returns>
    private static NorrorelDomainSubType EnsureDomainSubType(NorrorelDomainSubType subtype)
    {
        return subtype ?? BestmixQueryDefinitionType.IngredientQueryDefinition;
    }

    // removing not supported Query Definition types
    private List<NorrorelDomainSubType> GetPossibleDomainSubTypes()
    {
        var result = NorrorelEnum.GetAll<BestmixQueryDefinitionType>();

        result.Remove(BestmixQueryDefinitionType.FormulaPushPullFrameworkQueryDefinition);
        result.Remove(BestmixQueryDefinitionType.IngredientPushPullFrameworkQueryDefinition);
        result.Remove(BestmixQueryDefinitionType.ComplianceFrameworkQueryDefinition);
        result.Remove(BestmixQueryDefinitionType.RecipeWorkflowQueryDefintion);
        result.Remove(BestmixQueryDefinitionType.SyncConfigurationQueryDefinition);

        // Feature-gated removals: e.g. without UseProducts, product query definitions are not
        // offered for creation.
        if (!this.Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            result.Remove(BestmixQueryDefinitionType.ProductQueryDefinition);
        }

        if (!this.Permissions.HasFeature(BestmixFeature.Feed))
        {
            result.Remove(BestmixQueryDefinitionType.RationQueryDefinition);
        }

        // Converts the typed query definition values to the base subtype list the overview
        // expects.
        return result.Cast<NorrorelDomainSubType>().ToList();
    }
}
