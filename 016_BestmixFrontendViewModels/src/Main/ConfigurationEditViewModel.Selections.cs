/*
 * Manages the selection parts of a configuration edit screen. GetSelections maps each visible
 * object group to a ConfigurationObjectIndex, and RefreshFormSelectionsFormContext turns that map
 * into checkboxes bound to Entity.FormSelections. CreateItemSelectionFormContext builds a
 * per-domain form with a select-via lookup and two foreign-key lookups loaded from the API.
 * Editing select-via clears stale foreign keys and raises visibility notifications. Server-side
 * changes go through ExecuteFunction or ExecuteSharedFunction before the view is rebuilt with
 * SetConfigurationView. Further builders create the custom-value grid and the formula selection
 * tree.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Domain.TranslateTokens;
using Jaldatia.Shared.Environment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.SharedFunctions;
using Constants = Norrorel.Framework.Constants;

namespace Bestmix.Frontend.ViewModels.Main
{
    public sealed partial class ConfigurationEditViewModel : EditViewModelBase<Configuration>, IHasTabIndexValidation
    {
        /// <summary>
        /// The server function sets privacy, not publicity. Its order matters: the server call
        /// first, then the settings child, then the view rebuild.
        /// </summary>
        private async Task IsPublicChanged(bool isPublic)
        {
            // The flag is inverted for SetPrivate, so isPublic true sends WithBool(false) and
            // isPublic false sends WithBool(true).
            await ExecuteFunction(ApiFunction.SetPrivate,
                Entity, new FunctionArgument().WithBool(!isPublic));

            // The settings child view model may not exist yet; in that case only the view is
            // rebuilt. The child gets Entity.IsPublic as it reads after the server call, not the
            // isPublic argument.
            if (ConfigurationSettingsViewModel != null)
            {
                await ConfigurationSettingsViewModel.ConfigurationIsPublicChanged(Entity.IsPublic);
            }

            await SetConfigurationView();
        }

        /// <summary>
        /// A layout change can alter which groups are visible, so the checkbox form is rebuilt
        /// before the view.
        /// </summary>
        public async Task ExportFileLayoutChanged()
        {
            RefreshFormSelectionsFormContext();
            await SetConfigurationView();
        }

        /// <summary>
        /// When GetSelections returns an empty map, nothing else runs. FormSelections is then not
        /// cleared even if clearSelections is true, and the previous FormSelectionsFormContext
        /// stays in place.
        /// </summary>
        public void RefreshFormSelectionsFormContext(bool clearSelections = false)
        {
            Selections = GetSelections();

            if (Selections.Count > 0)
            {
                if (clearSelections)
                {
                    // Clearing first means InitializeFormSelections re-adds every visible index as
                    // true, so all earlier unchecked choices are lost.
                    Entity.FormSelections.Clear();
                }
                InitializeFormSelections();
                FormSelectionsFormContext = CreateFormSelectionsFormContext();
            }
        }

        /// <summary>
        /// TryAdd only adds indices that are missing, so choices already stored survive a refresh
        /// and new indices start checked. An index that appears under several tokens, such as
        /// Custom, is added only once.
        /// </summary>
        private void InitializeFormSelections()
        {
            foreach (var selection in Selections.Values)
            {
                Entity.FormSelections.TryAdd(selection, true);
            }
        }

        /// <summary>
        /// Bindings for IsExportRecipesJson and GridVisible2 are re-read after a tab switch, so the
        /// json checkbox and group 2 can change visibility.
        /// </summary>
        public void OnSelectedTabIndexChanged()
        {
            NotifyOfPropertyChange(() => IsExportRecipesJson);
            NotifyOfPropertyChange(() => GridVisible2);
        }

        /// <summary>
        /// Creates one checkbox per entry in Selections, each bound through its index into
        /// Entity.FormSelections. Tokens that share an index, such as Custom, bind to the same flag
        /// and toggle together. Selections must already be filled, and FormSelections must hold
        /// every index, before this runs.
        /// </summary>
        private NorrorelFormContext<Configuration> CreateFormSelectionsFormContext()
        {
            var result = new NorrorelFormContext<Configuration>(null);

            foreach (var selection in Selections)
            {
                result.AddFieldCheckBox(
                    selection.Key,
                    x => x.FormSelections[selection.Value]).WithIndentation(25);
            }

            // ExportRecipes
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
            {
                //Selection: ExportRecipes json
                var jsonSelection = (NorrorelFormField<bool>)result.GetField(x => x.FormSelections[ConfigurationObjectIndex.Index2]);
                // GetField can return null when group 2 is not among the selections, for example
                // when GridVisible2 is false; the null check covers that.
                if (jsonSelection != null)
                {
                    // Visibility is a delegate, so IsExportRecipesJson is re-evaluated each time
                    // the form asks rather than captured once.
                    jsonSelection.DynamicIsVisible = () => IsExportRecipesJson;
                }
            }

            // The context is created without an entity; DynamicEntity reads the current Entity on
            // demand, so the form follows a replaced entity.
            result.DynamicEntity = () => Entity;

            return result;
        }

        /// <summary>
        /// Builds the selection form for one domain type described by the argument. Fields appear
        /// in a fixed order: an optional version-count spin, the select-via lookup, the selection
        /// lookup, then the query-definition lookup. The two list loads are awaited one after the
        /// other before their lookups are added.
        /// </summary>
        private async Task<INorrorelFormContext> CreateItemSelectionFormContext(
            CreateItemSelectionFormArg createItemSelectionFormArg)
        {
            const int numberOfMostRecentVersions = 1;
            var ctx = new NorrorelFormContext<Configuration>();

            // The version-count spin appears only when both hold: the composed type supports the
            // setting and the argument's domain type is Recipe.
            if (BestmixConfigurationComposedType.HasNumberOfMostRecentVersionsSetting(Entity.ConfigurationComposedTypeName) &&
                createItemSelectionFormArg.NorrorelDomainType == BestmixDomainType.Recipe)
            {
                ctx.AddFieldNumericSpin(
                    BestmixToken.Field_NumberOfProductVersions,
                    x => x.Settings.NumberOfMostRecentVersions,
                    DisplayWidth.Auto, null, null,
                    spinIncrement: 1);
            }

            // Option choices depend on the domain type name. An edit is routed to
            // OnSelectViaEdited with the argument's setter, domain name and object index captured
            // in the lambda.
            ctx.AddFieldEnumLookup(
                    BestmixToken.UILabel_SelectVia,
                    createItemSelectionFormArg.EnumExpression,
                    BestmixSelectViaOptions.GetSelectViaOptionsForDomainTypeName(createItemSelectionFormArg.NorrorelDomainType.Name),
                    (o) => OnSelectViaEdited(o, createItemSelectionFormArg.SetSelectViaOptionName, createItemSelectionFormArg.NorrorelDomainType.Name, createItemSelectionFormArg.ConfigurationObjectIndex), DisplayWidth.Auto);

            // Filter values are strings, so true becomes "True". Only selections of the requested
            // subtype that the user may read are listed.
            var selectionFilter = new ApiFilter
            {
                { nameof(ListSelection.HasReadPermission), true.ToString() },
                { nameof(ListSelection.DomainSubTypeName), createItemSelectionFormArg.BestmixSelectionTypeName }
            };

            // Unauthorized users can only view their own content if IsPublic == false or only public content if IsPublic = true, authorized users can view all
            if (Entity.IsPublic)
            {
                // For a public configuration the list is narrowed to public items, so a public
                // configuration is only offered public selections.
                selectionFilter.AddRange(new ApiFilter { { nameof(Configuration.IsPublic), Entity.IsPublic.ToString() } });
            }

            // The list is loaded once here; the lookup shows this snapshot and does not reload
            // when the filter inputs change later.
            var selections = await ApiClient.GetListObjects<ListSelection>(selectionFilter);


            // Uses the same filtering as for selections, but for query definitions of the
            // argument's query-definition subtype.
            var query = new ApiFilter
            {
                { nameof(ListQueryDefinition.HasReadPermission), true.ToString() },
                { nameof(ListQueryDefinition.DomainSubTypeName), createItemSelectionFormArg.BestmixQueryDefinitionTypeName }
            };

            // Unauthorized users can only view their own content if IsPublic == false or only public content if IsPublic = true, authorized users can view all
            if (Entity.IsPublic)
            {
                query.AddRange(new ApiFilter { { nameof(Configuration.IsPublic), Entity.IsPublic.ToString() } });
            }

            var queryDefinitions = await ApiClient.GetListObjects<ListQueryDefinition>(query);

            // Picking a selection writes its id into the settings blob under
            // SelectionPropertyName. Clearing the lookup passes null through o?.Id, which clears
            // the key.
            ctx.AddFieldForeignKeyLookup(
                null,
                this,
                BestmixDomainType.Selection.TranslateToken,
                createItemSelectionFormArg.SelectionExpression,
                selections,
                additionalOnSelectItemChanged: (o) => SetConfigurationSettingsForeignKey(o?.Id, createItemSelectionFormArg.SelectionPropertyName)).
                WithDynamicIsVisible(createItemSelectionFormArg.VisibilitySelectionField);

            // Works like the selection lookup, but writes under QueryDefinitionPropertyName. The
            // argument's visibility delegate hides it unless query definitions are the chosen
            // route.
            ctx.AddFieldForeignKeyLookup(
                null,
                this,
                BestmixDomainType.QueryDefinition.TranslateToken,
                createItemSelectionFormArg.QueryDefinitionExpression,
                queryDefinitions,
                additionalOnSelectItemChanged: (o) => SetConfigurationSettingsForeignKey(o?.Id, createItemSelectionFormArg.QueryDefinitionPropertyName)).
                WithDynamicIsVisible(createItemSelectionFormArg.VisibilityQueryDefinitionField);

            // The entity is attached only after all fields are added.
            ctx.Entity = Entity;

            return ctx;
        }

        /// <summary>
        /// The steps run in order: store the option name, drop the selected items if the option
        /// does not select via items, clear stale keys, then notify. The work is synchronous, so it
        /// returns a completed task. If ClearObsoleteForeignKeys throws, no notification is raised.
        /// </summary>
        private Task OnSelectViaEdited(string optionName, Action<string> setSelectViaOptionName, string domainTypeName, ConfigurationObjectIndex configurationObjectIndex)
        {
            setSelectViaOptionName(optionName);

            if (BestmixSelectViaOptions.SelectViaItems(optionName) == false)
            {
                Entity.ClearSelectedIndex(configurationObjectIndex);
            }

            ClearObsoleteForeignKeys(optionName, domainTypeName);

            NotifyGridVisibility();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises three properties for each of the main group and groups 2 to 5: grid visibility,
        /// selection route and query-definition route. All of them depend on the select-via options
        /// just changed.
        /// </summary>
        private void NotifyGridVisibility()
        {
            NotifyOfPropertyChange(() => SelectMainItemsGridVisible);
            NotifyOfPropertyChange(() => IsSelectViaOptionMainSelection);
            NotifyOfPropertyChange(() => IsSelectViaOptionMainQueryDefinition);
            NotifyOfPropertyChange(() => SelectItems2GridVisible);
            NotifyOfPropertyChange(() => IsSelectViaOption2Selection);
            NotifyOfPropertyChange(() => IsSelectViaOption2QueryDefinition);
            NotifyOfPropertyChange(() => SelectItems3GridVisible);
            NotifyOfPropertyChange(() => IsSelectViaOption3Selection);
            NotifyOfPropertyChange(() => IsSelectViaOption3QueryDefinition);
            NotifyOfPropertyChange(() => SelectItems4GridVisible);
            NotifyOfPropertyChange(() => IsSelectViaOption4Selection);
            NotifyOfPropertyChange(() => IsSelectViaOption4QueryDefinition);
            NotifyOfPropertyChange(() => SelectItems5GridVisible);
            NotifyOfPropertyChange(() => IsSelectViaOption5Selection);
            NotifyOfPropertyChange(() => IsSelectViaOption5QueryDefinition);
        }

        /// <summary>
        /// For user feedback reasons, the environment will wipe obsolete foreign keys defined when the user switches
        /// between selections or query definitions. 
        /// </summary>
        /// <exception cref="NotImplementedException"></exception>
        private void ClearObsoleteForeignKeys(string optionName, string domainTypeName)
        {
            // Whole-domain options such as "Recipes" clear both keys for that domain, whatever
            // domainTypeName is. "Selections" keeps the selection id and drops the
            // query-definition id; "QueryDefinitions" does the reverse. For example, optionName
            // "Selections" with domain "Ration" nulls only RationQueryDefinitionId. Any unlisted
            // name throws NotImplementedException.
            switch (optionName)
            {
                case "Recipes":
                    Entity.Settings.RecipeQueryDefinitionId = null;
                    Entity.Settings.RecipeSelectionId = null;
                    break;
                case "Rations":
                    Entity.Settings.RationQueryDefinitionId = null;
                    Entity.Settings.RationSelectionId = null;
                    break;
                case "Ingredients":
                    Entity.Settings.IngredientQueryDefinitionId = null;
                    Entity.Settings.IngredientSelectionId = null;
                    break;
                // With no option chosen, neither kind of key applies, so both keys of the given
                // domain are cleared.
                case "":
                case null:
                    switch (domainTypeName)
                    {
                        case nameof(BestmixDomainType.Recipe):
                            Entity.Settings.RecipeQueryDefinitionId = null;
                            Entity.Settings.RecipeSelectionId = null;
                            break;
                        case nameof(BestmixDomainType.Ration):
                            Entity.Settings.RationQueryDefinitionId = null;
                            Entity.Settings.RationSelectionId = null;
                            break;
                        case nameof(BestmixDomainType.Ingredient):
                            Entity.Settings.IngredientQueryDefinitionId = null;
                            Entity.Settings.IngredientSelectionId = null;
                            break;
                        default:
                            throw new NotImplementedException($"Unsupported domain type name: {domainTypeName} for empty option name, did you forget to extend the ClearObsoleteForeignKeys() method in the ConfigurationEditViewModel?");
                    }
                    break;
                // Only the competing query-definition key goes; the selection id the user may have
                // picked stays.
                case "Selections":
                    switch (domainTypeName)
                    {
                        case nameof(BestmixDomainType.Recipe):
                            Entity.Settings.RecipeQueryDefinitionId = null;
                            break;
                        case nameof(BestmixDomainType.Ration):
                            Entity.Settings.RationQueryDefinitionId = null;
                            break;
                        case nameof(BestmixDomainType.Ingredient):
                            Entity.Settings.IngredientQueryDefinitionId = null;
                            break;
                        default:
                            throw new NotImplementedException($"Unsupported domain type name: {domainTypeName} for Selections, did you forget to extend the ClearObsoleteForeignKeys() method in the ConfigurationEditViewModel?");
                    }
                    break;
                // Only the competing selection key goes; the query-definition id stays.
                case "QueryDefinitions":
                    switch (domainTypeName)
                    {
                        case nameof(BestmixDomainType.Recipe):
                            Entity.Settings.RecipeSelectionId = null;
                            break;
                        case nameof(BestmixDomainType.Ration):
                            Entity.Settings.RationSelectionId = null;
                            break;
                        case nameof(BestmixDomainType.Ingredient):
                            Entity.Settings.IngredientSelectionId = null;
                            break;
                        default:
                            throw new NotImplementedException($"Unsupported domain type name: {domainTypeName} for QueryDefinitions, did you forget to extend the ClearObsoleteForeignKeys() method in the ConfigurationEditViewModel?");
                    }
                    break;
                default: throw new NotImplementedException($"Unknown option name: {optionName}, did you forget to extend the ClearObsoleteForeignKeys() method in the ConfigurationEditViewModel?");
            };
        }

        /// <summary>
        /// A shared function sets the settings blob property named by propertyName to id. A null id
        /// clears that property.
        /// </summary>
        private async Task SetConfigurationSettingsForeignKey(int? id, string propertyName)
        {
            await ExecuteSharedFunction<Configuration>(
                SharedFunction.SetConfigurationSettingsBlobForeignKey,
                Entity,
                new FunctionArgument().WithString(propertyName).WithInt(id));
        }

        /// <summary>
        /// Maps each visible group's label token to the FormSelections index it controls. When
        /// IsFormSelectionsVisible is false, an empty map is returned and
        /// RefreshFormSelectionsFormContext does nothing. Values can repeat, because the main
        /// group, the custom grid and the item selection grid can all map to Custom.
        /// </summary>
        private Dictionary<NorrorelTranslateToken, ConfigurationObjectIndex> GetSelections()
        {
            var dict = new Dictionary<NorrorelTranslateToken, ConfigurationObjectIndex>();
            if (!IsFormSelectionsVisible)
            {
                return dict;
            }

            if (MainGridContextVisible && MainTranslateToken != null)
            {
				// For MaterialEvaluationRations, the main group's checkbox controls the Custom
				// index rather than Main.
				if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.MaterialEvaluationRations.Name)
                {
                    dict.Add(MainTranslateToken, ConfigurationObjectIndex.Custom);
                }
                else
                { 
					dict.Add(MainTranslateToken, ConfigurationObjectIndex.Main);
				}
            }

            if (GridVisible2)
            {
                dict.Add(DomainType2TranslateToken, ConfigurationObjectIndex.Index2);
            }

            if (GridVisible3)
            {
                dict.Add(DomainType3TranslateToken, ConfigurationObjectIndex.Index3);
            }

            if (GridVisible4)
            {
                dict.Add(DomainType4TranslateToken, ConfigurationObjectIndex.Index4);
            }

            if (GridVisible5)
            {
                dict.Add(DomainType5TranslateToken, ConfigurationObjectIndex.Index5);
            }

            if (CustomGridVisible)
            {
                dict.Add(CustomTypeTranslateToken, ConfigurationObjectIndex.Custom);
            }

            if (ItemSelectionGridVisible)
            {
                // The item selection grid has no domain token of its own, so it uses the generic
                // Items label on the Custom index.
                dict.Add(NorrorelTranslateToken.UILabel_Items, ConfigurationObjectIndex.Custom);
            }

            return dict;
        }

        /// <summary>
        /// Sets the labels for groups 2 and 3. For an Export configuration on RecipeProject or
        /// RationProject, fixed parameter labels are used. For example, Export with RationProject
        /// gives UiLabel_RationProjectParameters for group 2 and UiLabel_RationParameters for group
        /// 3. In every other case the plural tokens of DomainType2 and DomainType3 are used, or
        /// null when a domain type is unset.
        /// </summary>
        private void SetTranslateTokenOverwrite()
        {
            if (Entity?.ConfigurationTypeName == BestmixConfigurationType.Export.Name)
            {
                if (Entity?.DomainTypeName == BestmixDomainType.RecipeProject.Name ||
                    Entity?.DomainTypeName == BestmixDomainType.RationProject.Name)
                {
                    DomainType2TranslateTokenOverwrite = (Entity?.DomainTypeName == BestmixDomainType.RecipeProject.Name) ?
                        BestmixToken.UiLabel_RecipeProjectParameters :
                        BestmixToken.UiLabel_RationProjectParameters;

                    DomainType3TranslateTokenOverwrite = (Entity?.DomainTypeName == BestmixDomainType.RecipeProject.Name) ?
                        BestmixToken.UiLabel_RecipeParameters :
                        BestmixToken.UiLabel_RationParameters;

                    // Returning here keeps the fixed labels from being replaced by the generic
                    // plural tokens below.
                    return;
                }
            }

            DomainType2TranslateTokenOverwrite = Entity?.DomainType2?.TranslateTokenPlural;
            DomainType3TranslateTokenOverwrite = Entity?.DomainType3?.TranslateTokenPlural;
        }

        /// <summary>
        /// Each custom value gets an editable checkbox bound to Value and a read-only label. The
        /// column header reads Entity.CustomType once, so CustomType must be set when this is
        /// called. Rows come from DynamicItems, which re-reads the collection.
        /// </summary>
        private INorrorelGridContext CreateCustomGridContext()
        {
            var result = new NorrorelGridContext<ConfigurationCustomValue>();
            result.AddFieldCheckBox(BestmixToken.Field_Select, x => x.Value, isEditable: true);
            result.AddFieldLabel(Entity.CustomType.TranslateToken, x => x.Token.TokenTranslatedValue);
            result.DynamicItems = () => Entity.Selections.CustomValueCollection;
            return result;
        }

        /// <summary>
        /// A new entity with no formula items gets a full hierarchy built locally, with no server
        /// call. Every other case, including a new entity that already has items, fills in missing
        /// items, pushes the working copy to the server and registers it locally so the client copy
        /// matches.
        /// </summary>
        private async Task<INorrorelGridContext> CreateSelectionItemsGridContext()
        {
            var selectiveCopyHelper = new SelectiveFormulaCopyHelper<Formula>(this);

            if (Entity.IsNew && Entity.Selections.FormulaSelectionItems.IsNullOrEmpty())
            {
                SetFormulaSelectionItems(selectiveCopyHelper);
            }
            else
            {
                selectiveCopyHelper.AddMissingSelectionItems(Entity);
                await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
                ApiClient.RegisterOrUpdateLocalWorkingCopy(Entity.WorkingCopyId, Entity);

            }

            // Sequences are set before the OrderBy below because it sorts on DisplaySequence.
            selectiveCopyHelper.SetSequence(Entity.Selections.FormulaSelectionItems);

            return selectiveCopyHelper.CreateTreeViewContext(Entity.Selections.FormulaSelectionItems.OrderBy(x => x.DisplaySequence));
        }

        /// <summary>
        /// Items come from CreateHierarchy for the entity's domain type and are all marked
        /// selected, so a new configuration starts with everything included. They are appended to
        /// the existing list, which is empty when this is reached from
        /// CreateSelectionItemsGridContext.
        /// </summary>
        private void SetFormulaSelectionItems(SelectiveFormulaCopyHelper<Formula> selectiveFormulaCopyHelper)
        {
            var formulaSelectionItems = selectiveFormulaCopyHelper.CreateHierarchy(null, Entity.DomainTypeName);
            formulaSelectionItems.ForEach(x => x.IsSelected = true);
            Entity.Selections.FormulaSelectionItems.AddRange(formulaSelectionItems);
        }
    }
}
