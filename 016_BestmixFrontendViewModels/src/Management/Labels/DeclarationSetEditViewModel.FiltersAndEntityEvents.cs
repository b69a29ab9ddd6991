/*
 * Keeps the filters of two alternative-set grids in step with the user's choices, and runs the
 * open and save steps of a declaration set edit. Each filter handler matches the chosen filter
 * entries to alternative set ids by display value and stores those ids as JSON in user settings.
 * It then removes tagged bands that are no longer selected and builds bands for newly selected
 * ids. Opening fills the row collections, creates the grid contexts and toolbar buttons, then
 * calls the base and attaches the validator. Saving is refused when more than one ingredient is
 * marked as water, and after a save both grids get user settings if they have none and are
 * refreshed.
 */
using Norrorel.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using DevExpress.Xpf.Grid;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    /// <summary>
    /// ViewModel responsible for editing declaration sets.
    /// Handles initialization of declaration categories, ingredients, nutrients,
    /// grid contexts, filtering behaviors, and entity saving operations.
    /// </summary>
    public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
    {
        /// <summary>
        /// Task that is executed when the filter is edited
        /// </summary>
        private Task OnDeclarationIngredientFilterEdited(IList<FilterArgs> args)
        {
            // The join keeps each alternative set whose display value equals a filter arg's
            // FilterFieldName. For example, sets A (id 4), B (id 5) and C (id 7) with args named
            // "A" and "C" give [4, 7]. A duplicated arg name would yield its id twice.
            var selectedIds = Entity.AvailableAlternativeSets.ListObjects
                .Join(args, set => ((IHasDisplayValue)set).DisplayValue, arg => arg.FilterFieldName, (set, arg) => ((IHasId)set).Id)
                .ToList();

            // The "DeclarationIngredients" segment and the entity id scope the stored selection to
            // this grid of this declaration set.
            var filterKey = UserSettingKey.GetDeclarationSetAvailableAlternativeSetsFilterKey("DeclarationIngredients", Entity.Id);
            UserSettingsService.Data.SetValueForKey(filterKey.Name, selectedIds.ToJson());

            if (DeclarationIngredientsGridContext != null)
            {
                // ToList takes a snapshot, because removing bands from GridBands while enumerating
                // it directly would throw. Bands without a Tag are never removed here.
                foreach (var band in DeclarationIngredientsGridContext.GridBands
                    .Where(b => b.Tag != null)
                    .ToList())
                {
                    var tagId = Convert.ToInt32(band.Tag);
                    if (!selectedIds.Contains(tagId))
                    {
                        DeclarationIngredientsGridContext.GridBands.Remove(band);
                    }
                }

                foreach (var id in selectedIds)
                {
                    // The hash set is rebuilt on each pass, so bands added for earlier ids in this
                    // loop are already counted. Convert.ToInt32 turns a null Tag into 0.
                    var alreadyExists = DeclarationIngredientsGridContext.GridBands
                        .Select(b => Convert.ToInt32(b.Tag))
                        .ToHashSet()
                        .Contains(id);

                    if (!alreadyExists)
                    {
                        // Bands are built one id at a time, and only for ids that have no band
                        // yet, so existing bands are kept as they are.
                        BuildBandsForDeclarationIngredientsAlternativeSets(new List<int> { id }, DeclarationIngredientsGridContext);
                    }
                }
            }

            // The count is written before UpdateFilterButton runs for the ingredients button. The
            // same field is also set by the categories handler.
            _selectedFilterCount = selectedIds.Count;
            UpdateFilterButton(IngredientsFilterButton);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Task that is executed when the filter is edited
        /// </summary>
        private Task OnDeclarationCategoryFilterEdited(IList<FilterArgs> args)
        {
            // Same matching as the ingredients handler. The "DeclarationCategories" key segment
            // below keeps the stored selection apart from the ingredients one.
            var selectedIds = Entity.AvailableAlternativeSets.ListObjects
                .Join(args, set => ((IHasDisplayValue)set).DisplayValue, arg => arg.FilterFieldName, (set, arg) => ((IHasId)set).Id)
                .ToList();

            var filterKey = UserSettingKey.GetDeclarationSetAvailableAlternativeSetsFilterKey("DeclarationCategories", Entity.Id);
            UserSettingsService.Data.SetValueForKey(filterKey.Name, selectedIds.ToJson());

            if (DeclarationCategoriesGridContext != null)
            {
                // The snapshot allows bands to be removed during the loop; untagged bands are left
                // in place.
                foreach (var band in DeclarationCategoriesGridContext.GridBands
                             .Where(b => b.Tag != null)
                             .ToList())
                {
                    var tagId = Convert.ToInt32(band.Tag);
                    if (!selectedIds.Contains(tagId))
                    {
                        DeclarationCategoriesGridContext.GridBands.Remove(band);
                    }
                }

                // Missing bands are built per id against the current GridBands, so an id selected
                // again does not get a second band.
                foreach (var id in selectedIds)
                {
                    var alreadyExists = DeclarationCategoriesGridContext.GridBands
                        .Select(b => Convert.ToInt32(b.Tag))
                        .ToHashSet()
                        .Contains(id);

                    if (!alreadyExists)
                    {
                        BuildBandsForDeclarationCategoriesAlternativeSets(new List<int> { id }, DeclarationCategoriesGridContext);
                    }
                }
            }

            // The count is written before UpdateFilterButton runs for the categories button.
            _selectedFilterCount = selectedIds.Count;
            UpdateFilterButton(CategoriesFilterButton);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called after the entity is opened; loads data, creates grids, toolbar buttons,
        /// nutrients, validation rules and other setup logic.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            // Clearing first means opening the entity again does not duplicate rows.
            DeclarationCategories.Clear();
            DeclarationCategories.AddRange(Entity.DeclarationCategories.Select(x => new DeclarationCategoryRow(x)));

            DeclarationIngredients.Clear();
            DeclarationIngredients.AddRange(Entity.DeclarationIngredients.Select(x => new DeclarationIngredientRow(x)));
            
            // The categories grid context is created before Nutrients is loaded; the ingredients,
            // addenda, methods and parameters contexts are created after Nutrients is assigned.
            CreateDeclarationCategoriesGridContext();

            Nutrients = await ApiClient.GetListObjects<ListNutrient>(null);

            CreateDeclarationIngredientsGridContext();
            CreateAddendaGridContext();
            CreateDeclarationMethodsGridContext();
            CreateParametersGridContext();

            CreateDeclarationCategoriesButtons();
            CreateDeclarationIngredientsButtons();
            CreateAddendaButtons();
            CreateDeclarationMethodsButtons();
            CreateParametersButtons();


            // The base step runs only after all grids and buttons exist, and the validator is
            // attached only after it finishes.
            await base.OnAfterEntityOpened();

            AddValidator();
        }

        /// <summary>
        /// Registers and attaches a validator instance.
        /// </summary>
        private void AddValidator()
        {
            // Each call replaces any earlier Validator with a new one built for this view model.
            Validator = new DeclarationSetValidator(this).AddDefaultRules(true);
        }

        /// <summary>
        /// Validates whether saving the entity is allowed.
        /// Prevents saving when more than one declaration ingredient is flagged as water.
        /// </summary>
        public override Task<bool> OnBeforeEntitySave()
        {
            // Zero or one water ingredient passes. Two or more show a warning and return false
            // without calling the base check.
            if (Entity.DeclarationIngredients.Count(x => x.Water) > 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_YouCannotSaveBecauseOnlyOneDeclarationIngredientCanBeWater, NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
                return Task.FromResult(false);
            }
            return base.OnBeforeEntitySave();
        }

        /// <summary>
        /// Called after the entity has been saved. Refreshes grids and ensures
        /// user settings exist for the declaration category and ingredient grid contexts.
        /// </summary>
        public override Task OnAfterEntitySaved()
        {
            // ??= creates grid user settings only when none exist, using the edit key, which
            // differs from the filter key used above.
            DeclarationCategoriesGridContext.UserSettings ??= UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.GetDeclarationSetEditKey("DeclarationCategories", Entity.Id));
            DeclarationIngredientsGridContext.UserSettings ??= UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.GetDeclarationSetEditKey("DeclarationIngredients", Entity.Id));
            // Both grids are refreshed before the base after-save step runs.
            DeclarationIngredientsGridContext.RefreshData.Invoke();
            DeclarationCategoriesGridContext.RefreshData.Invoke();

            return base.OnAfterEntitySaved();
        }
    }
}
