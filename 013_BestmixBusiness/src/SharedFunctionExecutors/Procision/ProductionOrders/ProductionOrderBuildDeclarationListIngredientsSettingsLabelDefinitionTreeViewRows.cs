/*
 * Flattens the production order's ingredient-list settings into a flat list of tree rows that it
 * returns. Each setting becomes a root row with no parent, and each entry in its Collection
 * becomes a child row that points back at that root through ParentId. Once all rows exist, the
 * layout components of the child rows are loaded in one cache call. Each child row then gets the
 * QuidRule of its component's composition settings.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction("ProductionOrderBuildDeclarationListIngredientsSettingsLabelDefinitionTreeViewRows")]
public class ProductionOrderBuildDeclarationListIngredientsSettingsLabelDefinitionTreeViewRows : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        List<ListIngredientsSettingsLabelDefinitionTreeViewRow> result = new();

        // One counter serves all settings, so hierarchy ids are unique across the whole list. For
        // example, settings with two children and one child give ids 0 (root), 1 and 2 (parent 0),
        // then 3 (root) and 4 (parent 3).
        int currentHierarchyId = 0;

        foreach (var setting in Entity.ProductionOrderListIngredientsSettings)
        {
            ListIngredientsSettingsLabelDefinitionTreeViewRow labelDefinitionRow = new ListIngredientsSettingsLabelDefinitionTreeViewRow(setting.LabelDefinitionId, setting.DeclarationSetId, setting.AlternativeSetId)
            {
                ParentId = null, 
                DummyHierarchyId = currentHierarchyId++
            };
            // The root id is captured here because the inner loop keeps advancing the counter.
            int labelDefinitionHierarchyId = labelDefinitionRow.DummyHierarchyId;
            
            result.Add(labelDefinitionRow);
            
            foreach (var layoutComponentChild in setting.Collection)
            {
                // Child rows repeat the setting's three ids, so each row carries its label,
                // declaration and alternative set without a lookup of its parent.
                result.Add(new ListIngredientsSettingsLabelDefinitionTreeViewRow(setting.LabelDefinitionId, setting.DeclarationSetId, setting.AlternativeSetId)
                {
                    ParentId = labelDefinitionHierarchyId, 
                    DummyHierarchyId = currentHierarchyId++,
                    LayoutComponentId = layoutComponentChild.LayoutComponentId
                });
            }
        }

        // Root rows have no LayoutComponentId, so only child ids reach the single batched cache
        // request. The loaded components are then indexed by Id.
        Dictionary<int, Domain.DomainObjects.LayoutComponent> layoutComponentProductsById =
            (await BusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.LayoutComponent>(result.Where(x => x.LayoutComponentId.HasValue).Select(x => x.LayoutComponentId!.Value))).ToDictionary(x=>x.Id);
        
        foreach (var row in result.Where(x => x.LayoutComponentId.HasValue))
        {
            Domain.DomainObjects.LayoutComponent layoutComponent = layoutComponentProductsById.GetValueForKey(row.LayoutComponentId!.Value);
            // Only child rows receive a QuidRuleName; root rows keep whatever the constructor set.
            row.QuidRuleName = layoutComponent.LayoutSettingsComposition.QuidRule;
        }
        
        await Task.CompletedTask;
        return FunctionResponse.Ok(result);
    }
}
