/*
 * Reconciles a recipe's list-of-ingredients settings with the label selections passed as JSON,
 * then aligns each setting's per-component entries with its label definition's layout. Rows marked
 * Use become (label definition, declaration set, alternative set) keys. Settings whose key no
 * longer appears are dropped, and a blank setting is appended for each new key. The label
 * definitions of the remaining settings are then loaded and their layouts scanned for used
 * entities, which gives the layout components each setting may hold. Entries for components gone
 * from the layout are removed, and composition-type components without an entry get one with empty
 * settings and details.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("RecipeUpdateListIngredientsSettings")]
    public class RecipeUpdateListIngredientsSettings : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Formulas.Recipe>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // With no existing settings the call returns at once, so selections in the arguments
            // are never added to a null or empty list.
            if (Entity.ListIngredientsSettings == null || Entity.ListIngredientsSettings.Count == 0)
            {
                return FunctionResponse.Ok();
            }
            // Distinct keeps each key once, so duplicate rows in the JSON cannot produce duplicate
            // new settings.
            var usedlabelSelections = args.Json.FromJson<List<ProductMasterLabelDefinitionRow>>().Where(x => x.Use)
                .Select(pmld => (LabelDefinitionId: pmld.LabelDefinitionId.Value, DeclarationSetId: pmld.DeclarationSetId.Value, AlternativeSetId: pmld.AlternativeSetId)).Distinct().ToList();
            var currentListIngSettingSelections = Entity.ListIngredientsSettings.Select(lis => (LabelDefinitionId: lis.LabelDefinitionId, DeclarationSetId: lis.DeclarationSetId, AlternativeSetId: lis.AlternativeSetId)).ToList();

            var comparer = new RecipeLabelSelectionRowsUnicityComparer();
            // Keys on the recipe that are absent from the used selections; for example current
            // keys (5,2,null) and (9,1,null) against used (5,2,null) leave (9,1,null) here when
            // the comparer matches equal triples.
            var notUsedListIngSettingSelections = currentListIngSettingSelections.Except(usedlabelSelections, comparer).ToList();
            if (notUsedListIngSettingSelections.Count > 0)
            {
                notUsedListIngSettingSelections.ForEach(btsd =>
                {
                    // Each unused key removes every setting it matches, so repeated settings with
                    // the same key all go.
                    Entity.ListIngredientsSettings.RemoveAll(lis => comparer.UnicityPropertiesMatch(lis, btsd));
                });
            }
            // The reverse difference gives used keys with no setting yet; it uses the list
            // captured before removal, which gives the same result because removed keys were not
            // used.
            var usedListIngSettingSelections = usedlabelSelections.Except(currentListIngSettingSelections, comparer).ToList();
            if (usedListIngSettingSelections.Count > 0)
            {
                Entity.ListIngredientsSettings.AddRange(usedListIngSettingSelections.Select(CreateNewListIngredientSettingsValue));
            }
            var labelDefinitionIds = Entity.ListIngredientsSettings.Select(lis => lis.LabelDefinitionId).Distinct();
            // Only label definitions still referenced after the remove and add steps are loaded.
            var labelDefinitions = await BusinessServices.DomainObjectCache.Cache<LabelDefinition>(labelDefinitionIds, true);
            foreach (var ld in labelDefinitions)
            {
                // UsedEntities is recomputed from each layout before it is read below.
                ld.Layout.UsedEntities = new LabelDefinitionReferenceHelper().GetUsedEntities(ld.Layout);
            }
            // Maps each label definition id to the ids of the layout components its layout uses;
            // entities of other domain types are filtered out.
            var labelDefinitionLayoutComponentsDictionary = labelDefinitions.ToDictionary(ld => ld.Id, ue => ue.Layout.UsedEntities.Where(a => a.DomainTypeName == BestmixDomainType.LayoutComponent.Name).Select(c => c.Id).ToList());
            var layoutComponentIds = labelDefinitionLayoutComponentsDictionary.SelectMany(v => v.Value);
            // Only components whose sub type is a composition get new entries below; other
            // components can only lose stale entries.
            var layoutComponentsOnlyCompositionIds = BusinessServices.ListObjectCache.Get<ListLayoutComponent>(layoutComponentIds).Where(loc => loc.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentComposition.Name).Select(loc => loc.Id).ToList();
            foreach (var settingValue in Entity.ListIngredientsSettings)
            {
                // Captured as a separate list before removal, so the deferred deleted-ids query
                // and the add check below both see the entries as they were.
                var layoutComponentsPresentInSettingValue = settingValue.Collection.Select(c => c.LayoutComponentId).ToList();
                var deletedLayoutComponentsIds = layoutComponentsPresentInSettingValue.Where(lc => !labelDefinitionLayoutComponentsDictionary[settingValue.LabelDefinitionId].Contains(lc));
                settingValue.Collection.RemoveAll(svc => deletedLayoutComponentsIds.Contains(svc.LayoutComponentId));
                // New entries go only to composition components of this setting's label definition
                // that had no entry before this pass.
                foreach(var lyc in labelDefinitionLayoutComponentsDictionary[settingValue.LabelDefinitionId].Where(lyc => !layoutComponentsPresentInSettingValue.Contains(lyc) && layoutComponentsOnlyCompositionIds.Contains(lyc)))
                {
                    settingValue.Collection.Add(new LabelingComponentSettingsIngredientDetailsValue()
                    {
                        LayoutComponentId = lyc,
                        Settings = new LabelingComponentSettings(),
                        Details = new LabelingListOfIngredientsDetails(),
                    });
                }
            }

            return FunctionResponse.Ok();
        }

        /// <summary>
        /// Builds a setting that carries only the three key values; its per-component entries are
        /// added by the loop in Execute.
        /// </summary>
        private ListIngredientsSettingValue CreateNewListIngredientSettingsValue((int LabelDefinitionId, int DeclarationSetId, int? AlternativeSetId) distinctionValue)
        {
            return new ListIngredientsSettingValue()
            {
                LabelDefinitionId = distinctionValue.LabelDefinitionId,
                DeclarationSetId = distinctionValue.DeclarationSetId,
                AlternativeSetId = distinctionValue.AlternativeSetId
            };
        }

    }
}
