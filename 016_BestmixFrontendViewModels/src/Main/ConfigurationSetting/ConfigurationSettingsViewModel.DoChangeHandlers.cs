/*
 * Reacts to edits on the configuration settings form. It builds the form context for the premix
 * update actions, and each checkbox, lookup, date and tag handler writes into Entity.Settings and
 * updates view-model flags. Flags such as UpdateIngredientPricelistRequired,
 * UpdateAnalysisFieldsRequired and UpdateIsSaveIngredientPricesEnabled are read back by the
 * lambdas given to WithDynamicIsRequired, WithDynamicIsVisible and WithDynamicIsEnabled, so a
 * handler that changes a flag changes how those fields appear. Most DoChange handlers clear the
 * values tied to their checkbox when it is unticked and then set IsDirty. The date editors do the
 * reverse: they tick their checkbox and store the date in universal time.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    /// <summary>
    /// Defines a view model to edit configuration settings for Update function
    /// </summary>
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        /// <summary>
        /// Builds a new form context and waits for the pricelist list from ApiClient before adding
        /// the pricelist lookup. Price fields are added only when ShowPrices is true, while the
        /// analysis fields are always added. The finished context gets Entity and is then assigned
        /// to ActionsSettingsFormContext.
        /// </summary>
        private async Task CreateAndSetIngredientsUpdatePremixActionsSettingsFormContext()
        {
            // The same option set feeds both the save-price and the save-analysis lookups.
            var saveAsOptions = NorrorelEnum.GetAll<BestmixIngredientSaveAs>();

            var ctx = new NorrorelFormContext<Configuration>(this);

            // Information dialogs opened from the wizard show the batch processing image;
            // otherwise they show the configuration image.
            NorrorelImage modalImage = ((IsOpenedFromWizard)) ? BestmixImage.BatchProcessing : BestmixImage.Configuration;

            var informationDialogViewModelAnalysis = new FieldInformationDialogViewModel(modalImage,
                    BestmixToken.Field_InformationUpdatePremixIngredients,
                    BestmixToken.Field_UpdateAnalysisInfoIconMessage);

            if (ShowPrices)
            {
                // Ticking or unticking this box sets UpdateIngredientPricelistRequired through
                // OnUpdatePremixRecalculatePricesChanged. That flag shows or hides the pricelist
                // lookup and the save-price lookup below.
                ctx.AddFieldCheckBox(
                    BestmixToken.Field_RecalculatePrices,
                    x => x.Settings.UpdateRecalculatePrices,
                    OnUpdatePremixRecalculatePricesChanged);

                // The full list is given to the lookup as its options, and the filter built next
                // narrows what the lookup offers.
                var ingredientPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();

                if (!IsOpenedFromWizard)
                {
                    // Outside the wizard, the filter starts from a read-permission condition. In
                    // the wizard, the filter's existing value is kept and becomes the left operand
                    // of the And below.
                    UpdateIngredientPricelistsFilter = new NorrorelFilter<ListIngredientPricelist>(NorrorelBooleanOperator.And,
                        new NorrorelFilter<ListIngredientPricelist>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true));
                }

                // Restricts the lookup to pricelists whose CustomerId is -1.
                // UpdateStatusOfSaveIngredientPrice treats any other CustomerId as a pricelist
                // that locks the save-price choice.
                UpdateIngredientPricelistsFilter = new NorrorelFilter<ListIngredientPricelist>(NorrorelBooleanOperator.And, UpdateIngredientPricelistsFilter,
                        new NorrorelFilter<ListIngredientPricelist>(x => x.CustomerId, NorrorelFilterOperator.Equal, -1));

                // Required and visible are both tied to the same flag, so the lookup is required
                // only while it is shown. A selection goes to OnIngredientPriceChanged.
                ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_IngredientPricelist,
                    x => x.Settings.UpdateIngredientPricelist,
                    ingredientPricelists,
                    UpdateIngredientPricelistsFilter,
                    null, OnIngredientPriceChanged)
                    .WithDynamicIsRequired(() => UpdateIngredientPricelistRequired)
                    .WithDynamicIsVisible(() => UpdateIngredientPricelistRequired)
                    .WithIndentation(25);

                var informationDialogViewModelUpdatePremix = new FieldInformationDialogViewModel(modalImage,
                    BestmixToken.Field_InformationUpdatePremixIngredients,
                    BestmixToken.Field_UpdatePricesInfoIconMessage);

                // The setter passes the chosen option and the settings property name to
                // SetSettingsEnum. The lookup is enabled while UpdateIsSaveIngredientPricesEnabled
                // is true, which stops being the case once a pricelist with a CustomerId other
                // than -1 is picked.
                ctx.AddFieldEnumLookup(
                    BestmixToken.Field_SaveIngredientPrice,
                    x => x.Settings.SaveIngredientPriceTypeName,
                    saveAsOptions,
                    o => SetSettingsEnum(o, "SaveIngredientPriceTypeName"),
                    displayWidth: DisplayWidth.Width300)
                    .WithIndentation(25)
                    .WithDynamicIsEnabled(() => UpdateIsSaveIngredientPricesEnabled)
                    .WithDynamicIsVisible(() => UpdateIngredientPricelistRequired)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(informationDialogViewModelUpdatePremix, this)); 
            }

            // OnRecalculateAnalysisChanged sets UpdateAnalysisFieldsRequired, which decides
            // whether the save-analysis lookup below is visible.
            ctx.AddFieldCheckBox(
                BestmixToken.Field_RecalculateAnalysis,
                x => x.Settings.UpdateRecalculateAnalysis,
                OnRecalculateAnalysisChanged);

            ctx.AddFieldEnumLookup(
                BestmixToken.Field_SaveAnalysisValues,
                x => x.Settings.SaveIngredientAnalysisTypeName,
                saveAsOptions,
                o => SetSettingsEnum(o, "SaveIngredientAnalysisTypeName"),
                displayWidth: DisplayWidth.Width300)
                .WithIndentation(25)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(informationDialogViewModelAnalysis, this))
                .WithDynamicIsVisible(() => UpdateAnalysisFieldsRequired);

            // The context is published through ActionsSettingsFormContext only after all fields
            // are registered and Entity is set on it.
            ctx.Entity = Entity;
            ActionsSettingsFormContext = ctx;
        }

        /// <summary>
        /// Whether the pricelist fields are required and visible depends on this checkbox alone.
        /// </summary>
        private Task OnUpdatePremixRecalculatePricesChanged(bool value)
        {
            UpdateIngredientPricelistRequired = value;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Besides the pricelist flag, each recursive requirement is true only when this checkbox
        /// and its matching recursive setting are both on. For example, value true with
        /// RecursiveUpdateRecalculatePremixIngredientPrices false gives
        /// RecursiveUpdateSaveIngredientPriceRequired false.
        /// </summary>
        private Task OnRecursiveUpdateRecalculatePricesChanged(bool value)
        {
            UpdateIngredientPricelistRequired = value;
            RecursiveUpdateSaveIngredientPriceRequired = value && Entity.Settings.RecursiveUpdateRecalculatePremixIngredientPrices;
            RecursiveUpdateRecalculateRecipePricesRequired = value && Entity.Settings.RecursiveUpdateRecalculateRecipePrices;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The recipe-price requirement is true only when the edited checkbox and
        /// Settings.UpdateRecalculatePrices are both set. For example, value true with
        /// UpdateRecalculatePrices false gives false.
        /// </summary>
        private Task OnRecalculateRecipePricesChanged(bool value)
        {
            RecursiveUpdateRecalculateRecipePricesRequired = value && Entity.Settings.UpdateRecalculatePrices;

            return Task.CompletedTask;
        }


        /// <summary>
        /// Unlike the recursive price handler, this sets the requirement from the checkbox value
        /// alone and reads no other setting.
        /// </summary>
        private Task OnRecalculateIngredientPricesChanged(bool value)
        {
            RecursiveUpdateSaveIngredientPriceRequired = value;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The post-processing requirement is true only when the new value and
        /// Settings.UpdateRecalculateAnalysis are both true.
        /// </summary>
        private Task OnRefreshProductsChanged(bool value)
        {
            RecursiveUpdatePostProcessingRequired = value && Entity.Settings.UpdateRecalculateAnalysis;

            return Task.CompletedTask;
        }

        /// <summary>
        /// This is the counterpart of OnRefreshProductsChanged: the requirement is the new value
        /// combined with Settings.RecursiveUpdateRefreshProducts. It also shows or hides the
        /// save-analysis lookup.
        /// </summary>
        private Task OnRecalculateAnalysisChanged(bool value)
        {
            RecursiveUpdatePostProcessingRequired = value && Entity.Settings.RecursiveUpdateRefreshProducts;
            UpdateAnalysisFieldsRequired = value;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The save-price state is updated first. The foreign key is then stored, and its task is
        /// returned to the caller.
        /// </summary>
        private Task OnIngredientPriceChanged(ListIngredientPricelist value)
        {
            UpdateStatusOfSaveIngredientPrice(value);

            return SetSettingsForeignKey(value, "UpdateIngredientPricelistId");
        }

        /// <summary>
        /// A pricelist whose CustomerId is not -1 forces the save-price option to General and
        /// disables that lookup. Null or a -1 pricelist re-enables the lookup but does not restore
        /// the earlier choice. For example, CustomerId 7 sets General and disables; CustomerId -1
        /// only enables.
        /// </summary>
        private void UpdateStatusOfSaveIngredientPrice(ListIngredientPricelist value)
        {
            if ((value != null) && value.CustomerId != -1)
            {
                Entity.Settings.SaveIngredientPriceTypeName = BestmixIngredientSaveAs.General.Name;

                UpdateIsSaveIngredientPricesEnabled = false;

                return;
            }

            UpdateIsSaveIngredientPricesEnabled = true;
        }

        /// <summary>
        /// Unticking clears the animal type and its update-products flag and makes the
        /// update-products field read-only; ticking makes it editable again. IsDirty is set in both
        /// cases.
        /// </summary>
        private async Task OnDoChangeAnimalTypeEdited(bool value)
        {
            if (!value)
            {
                await SetSettingsForeignKey(null, "ChangeAnimalTypeId");
                Entity.Settings.ChangeAnimalTypeUpdateProducts = false;
            }

            ChangeAnimalTypeUpdateProductsIsReadOnly = !value;
            IsDirty = true;
        }

        /// <summary>
        /// Site handling mirrors the animal type handler: unticking clears the site and its
        /// update-products flag, and the read-only state follows the checkbox.
        /// </summary>
        private async Task OnDoChangeSiteEdited(bool value)
        {
            if (!value)
            {
                await SetSettingsForeignKey(null, "ChangeSiteId");
                Entity.Settings.ChangeSiteUpdateProducts = false;
            }

            ChangeSiteUpdateProductsIsReadOnly = !value;
            IsDirty = true;
        }

        /// <summary>
        /// Unticking sets the batch weight to null. Ticking leaves whatever value is already
        /// stored.
        /// </summary>
        private Task OnDoChangeBatchWeightEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.BatchWeight = null;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The id and the value are set to null first, and then OnReferenceNutrientChanged runs
        /// with null.
        /// </summary>
        private async Task OnDoChangeReferenceNutrientEdited(bool value)
        {
            if (!value)
            {
                await SetSettingsForeignKey(null, "ReferenceNutrientId");
                Entity.Settings.ReferenceNutrientValue = null;
                await OnReferenceNutrientChanged(null);
            }

            IsDirty = true;
        }

        /// <summary>
        /// Unticking resets both evaporation values, hides both evaporation fields, and clears the
        /// method and its DoChange flag. It then runs OnDoChangeEdited(false), which also clears
        /// the foreign key chosen by the entity's domain type.
        /// </summary>
        private async Task OnDoChangeEvaporationEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.EvaporationPercent = null;
                Entity.Settings.EvaporationTill = null;
                ShowEvaporation = false;
                ShowEvaporationTill = false;
                Entity.Settings.EvaporationMethod = null;
                Entity.Settings.DoChangeEvaporationMethod = false;
                await OnDoChangeEdited(false);
            }

            IsDirty = true;
        }

        /// <summary>
        /// The production cost, margin and added cost handlers follow the same pattern: unticking
        /// nulls the single value, and ticking keeps the stored one.
        /// </summary>
        private Task OnDoChangeProductionCostEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.ProductionCost = null;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        private Task OnDoChangeMarginEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.Margin = null;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        private Task OnDoChangeAddedCostEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.AddedCost = null;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unticking clears both the composition state and its own DoChange flag.
        /// </summary>
        private Task OnDoChangeRecipeCompositionEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.CompositionState = null;
                Entity.Settings.DoChangeRecipeComposition = false;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Works like the composition handler, but for the composition state used when the recipe
        /// is a sub-recipe.
        /// </summary>
        private Task OnDoChangeWhenUsedAsSubRecipeEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.CompositionStateInc = null;
                Entity.Settings.DoChangeWhenUsedAsSubRecipe = false;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Like the evaporation handler, unticking also calls OnDoChangeEdited(false). Clearing
        /// this option therefore also clears the domain-type-specific foreign key.
        /// </summary>
        private async Task OnDoChangeWhenUsedInMultiblendEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.TypeWhenUsedInMultiblendName = null;
                Entity.Settings.DoChangeTypeWhenUsedInMultiblend = false;
                await OnDoChangeEdited(false);
            }

            IsDirty = true;
        }

        /// <summary>
        /// Unticking passes null to SetSettingsForeignKey for the responsible; ticking only marks
        /// the form dirty.
        /// </summary>
        private async Task OnDoChangeResponsibleEdited(bool value)
        {
            if (!value)
            {
                await SetSettingsForeignKey(null, "ChangeResponsibleId");
            }

            IsDirty = true;
        }

        /// <summary>
        /// Unticking clears both the universal and the local production date.
        /// </summary>
        private Task OnDoChangeProductionDateEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.ChangeProductionDate = null;
                Entity.Settings.ChangeProductionDateLocal = null;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Any date edit ticks DoChangeProductionDate, even one that clears the date to null.
        /// ChangeProductionDateLocal is not updated here.
        /// </summary>
        private Task OnChangeProductionDateEdited(DateTime? arg)
        {
            Entity.Settings.DoChangeProductionDate = true;
            
            // Ensure changed dateTime is universal time.
            Entity.Settings.ChangeProductionDate = arg?.ToUniversalTime();
            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The production line follows the same clear-on-untick pattern as the responsible.
        /// </summary>
        private async Task OnDoChangeProductionLineEdited(bool value)
        {
            if (!value)
            {
                await SetSettingsForeignKey(null, "ChangeProductionLineId");
            }

            IsDirty = true;
        }

        /// <summary>
        /// The pricelist and its concentrate pricelist are always cleared together.
        /// </summary>
        private async Task OnDoChangeChangeIngredientPriceListEdited(bool value)
        {
            if (!value)
            {
                await SetSettingsForeignKey(null, "ChangeIngredientPriceListId");
                await SetSettingsForeignKey(null, "ChangeIngredientPriceListConcentrateId");
            }

            IsDirty = true;
        }

        /// <summary>
        /// The main-recipe and sub-recipe post-processing configurations each clear only their own
        /// foreign key.
        /// </summary>
        private async Task OnDoChangeChangePPConfigurationMainRecipeEdited(bool value)
        {
            if (!value)
            {
                await SetSettingsForeignKey(null, "PostProcessingConfigurationMainRecipeId");
            }

            IsDirty = true;
        }

        private async Task OnDoChangeChangePPConfigurationSubRecipeEdited(bool value)
        {
            if (!value)
            {
                await SetSettingsForeignKey(null, "PostProcessingConfigurationSubRecipeId");
            }

            IsDirty = true;
        }

        /// <summary>
        /// Chooses which foreign key to clear by comparing Entity.DomainType.Name with known domain
        /// types. Recipe, Ration, Ingredient, Customer and ProductMaster clear their template; Lot
        /// clears the status; Sample clears the customer; IngredientPricelist clears both
        /// pricelists. Any other type throws NorrorelException. Ticking only sets IsDirty.
        /// </summary>
        private async Task OnDoChangeEdited(bool value)
        {
            if (!value)
            {

                if (Entity.DomainType.Name == BestmixDomainType.Recipe.Name)
                {
                    await SetSettingsForeignKey(null, "ChangeRecipeTemplateId");
                }

                else if (Entity.DomainType.Name == BestmixDomainType.Ration.Name)
                {
                    await SetSettingsForeignKey(null, "ChangeRationTemplateId");
                }
                else if (Entity.DomainType.Name == BestmixDomainType.Ingredient.Name)
                {
                    await SetSettingsForeignKey(null, "ChangeIngredientTemplateId");
                }
                else if (Entity.DomainType.Name == BestmixDomainType.Customer.Name)
                {
                    await SetSettingsForeignKey(null, "ChangeCustomerTemplateId");
                }
                else if (Entity.DomainType.Name == BestmixDomainType.ProductMaster.Name)
                {
                    await SetSettingsForeignKey(null, "ChangeProductMasterTemplateId");
                }
                else if (Entity.DomainType.Name == BestmixDomainType.Lot.Name)
                {
                    await SetSettingsForeignKey(null, "ChangeStatusId");
                }
                else if (Entity.DomainType.Name == BestmixDomainType.Sample.Name)
                {
                    await SetSettingsForeignKey(null, "ChangeCustomerId");
                }
                else if (Entity.DomainType.Name == BestmixDomainType.IngredientPricelist.Name)
                {
                    await SetSettingsForeignKey(null, "ChangeIngredientPriceListId");
                    await SetSettingsForeignKey(null, "ChangeIngredientPriceListConcentrateId");
                }
                else
                {
                    throw new NorrorelException(NorrorelExceptionCode.Enums, "Domain type " + Entity.DomainType.Name + " not supported.");
                }
            }

            IsDirty = true;
        }

        /// <summary>
        /// Unlike the DoChange handlers, this one stores a chosen status and passes true as the
        /// third argument of SetSettingsForeignKey.
        /// </summary>
        private async Task OnStatusValueChanged(ListStatus status)
        {
            await SetSettingsForeignKey(status, "ChangeStatusId", true);
            IsDirty = true;
        }

        /// <summary>
        /// Enum-backed settings are cleared by passing null and the property name to
        /// SetSettingsEnum.
        /// </summary>
        private async Task OnDoChangeAnalysisBase(bool value)
        {
            if (!value)
            {
                await SetSettingsEnum(null, "IngredientDetailAnalysisBaseName");
            }

            IsDirty = true;
        }

        private async Task OnDoChangePriceBase(bool value)
        {
            if (!value)
            {
                await SetSettingsEnum(null, "IngredientDetailPriceBaseName");
            }

            IsDirty = true;
        }

        /// <summary>
        /// Unticking passes null to SetSettingsForeignKey for the equation.
        /// </summary>
        private async Task OnDoChangeEquation(bool value)
        {
            if (!value)
            {
                await SetSettingsForeignKey(null, "ChangeEquationId");
            }

            IsDirty = true;
        }

        /// <summary>
        /// Unticking clears both the universal and the local intake date.
        /// </summary>
        private Task OnDoChangeIntakeDateEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.ChangeIntakeDate = null;
                Entity.Settings.ChangeIntakeDateLocal = null;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// As with the production date, any edit ticks DoChangeIntakeDate, and only the universal
        /// value is written.
        /// </summary>
        private Task OnChangeIntakeDateEdited(DateTime? arg)
        {
            Entity.Settings.DoChangeIntakeDate = true;
            // Ensure changed dateTime is universal time.
            Entity.Settings.ChangeIntakeDate = arg?.ToUniversalTime();
            
            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unticking clears both the universal and the local available date.
        /// </summary>
        private Task OnDoChangeAvailableDateEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.ChangeAvailableDate = null;
                Entity.Settings.ChangeAvailableDateLocal = null;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Any edit ticks DoChangeAvailableDate, and only the universal value is stored.
        /// </summary>
        private Task OnChangeAvailableDateEdited(DateTime? arg)
        {
            Entity.Settings.DoChangeAvailableDate = true;
            
            // Ensure  changed dateTime is universal time.
            Entity.Settings.ChangeAvailableDate = arg?.ToUniversalTime();
            
            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unticking clears both the universal and the local shelf-life date.
        /// </summary>
        private Task OnDoChangeShelfLifeDateEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.ChangeShelfLifeDate = null;
                Entity.Settings.ChangeShelfLifeDateLocal = null;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Any edit ticks DoChangeShelfLifeDate, and only the universal value is stored.
        /// </summary>
        private Task OnChangeShelfLifeDateEdited(DateTime? arg)
        {
            Entity.Settings.DoChangeShelfLifeDate = true;
            // Ensure changed dateTime is universal time.
            Entity.Settings.ChangeShelfLifeDate = arg?.ToUniversalTime();
            
            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unticking drops the stored version text.
        /// </summary>
        private Task OnDoChangeVersionInformationEdited(bool value)
        {
            if (!value)
            {
                Entity.Settings.VersionInformation = null;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only non-empty text ticks DoChangeVersionInformation. Clearing the text leaves the flag
        /// as it was, but IsDirty is still set.
        /// </summary>
        private Task OnVersionInformationEdited(MultiLanguageText text)
        {
            if (text != null && !text.IsEmpty())
            {
                Entity.Settings.DoChangeVersionInformation = true;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unticking empties the tag codes field when one is given. DoAddTags always follows the
        /// checkbox value.
        /// </summary>
        private Task OnDoChangeTagsEdited(bool value, NorrorelFormField<IEnumerable> tagCodesField)
        {
            if (!value && tagCodesField != null)
            {
                tagCodesField.Clear();
            }

            Entity.Settings.DoAddTags = value;
            IsDirty = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Rebuilds LinkedTags from the selected codes. Blank codes are dropped and duplicates are
        /// removed case-insensitively. Codes found in allTagCodes link to the matching ListTag by
        /// id, and the rest become new ListTag entries with only Code set. For example, selected a,
        /// A, b and blank with allTagCodes a gives one TagId link and one NewTag b.
        /// </summary>
        private Task OnTagEdited(IEnumerable selectedTags, IList<ListTag> allTags, List<string> allTagCodes)
        {
            // Without allTags nothing changes, and IsDirty is not set.
            if (allTags == null)
            {
                return Task.CompletedTask;
            }

            // A null selection is treated as empty, so LinkedTags is still cleared below.
            var dic = ((IList?)selectedTags ?? new List<string>())
                .Cast<string>()
                .ToList();

            var selectedTagCodes = dic
                .Where(x => x.IsNotNullOrWhiteSpace())
                .Distinct(StringComparer.OrdinalIgnoreCase);

            var existingTagsCodes = selectedTagCodes.Where(x => allTagCodes.Contains(x, StringComparer.OrdinalIgnoreCase));

            var existingTags = allTags.Where(x => existingTagsCodes.Contains(x.Code, StringComparer.OrdinalIgnoreCase));
            var newTags = selectedTagCodes
                .Where(x => !allTagCodes.Contains(x, StringComparer.OrdinalIgnoreCase))
                .Select(x => new ListTag { Code = x });

            // LinkedTags is replaced, not merged. The link list is built first, followed by the
            // new tags.
            Entity.Settings.LinkedTags.Clear();
            Entity.Settings.LinkedTags.AddRange(existingTags.Select(x => new ConfigurationTagValue { TagId = x.Id }));
            Entity.Settings.LinkedTags.AddRange(newTags.Select(x => new ConfigurationTagValue { NewTag = x }));
            // DoAddTags is only ever set to true here, and only when the raw selection has at
            // least one entry, even a blank one. An empty selection leaves the flag unchanged.
            if (selectedTags != null && dic.Any())
            {
                Entity.Settings.DoAddTags = true;
            }

            IsDirty = true;

            return Task.CompletedTask;
        }
    }
}
