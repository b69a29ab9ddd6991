/*
 * Builds the grid for editing a declaration set's ingredient rows and stores it in
 * DeclarationIngredientsGridContext. CreateDeclarationIngredientsGridContext adds the fixed
 * columns, then lets BuildBandsForDeclarationIngredientsAlternativeSets and
 * BuildDynamicParameterColumns add further columns to the same context before it is assigned. Each
 * parameter column opens SelectParameterValues or ClearParameterValues for the row selected at
 * that moment. Both pass their result to SetParameterValues, and clearing does so with an empty
 * code set.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;


namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
    {
        /// <summary>
        /// The order of steps matters here. All fixed fields must exist before the ForEach below
        /// puts them into the unnamed band. Fields added afterwards by the alternative-set and
        /// parameter builders are not touched by that ForEach.
        /// </summary>
        public void CreateDeclarationIngredientsGridContext()
        {
            var ctx = new NorrorelGridContext<DeclarationIngredientRow>();

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code).WithIsEditable(false);
            ctx.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, true, null, null).WithMaxLength(300).WithFooterText(DescriptionInfoToken)
                .WithApplyRichTextStyle(NorrorelTextStyle.Bold).WithAllowRichTextFormat(true).WithUseMultiLanguageTextLabel(true).WithIsEditable(true).WithIsHighlighted((DeclarationIngredientRow x) => x.FullAllergenHighlight)
                .WithCustomSortHandler(new BestmixCustomSortForFormattedDescription());
            ctx.AddFieldText(NorrorelTranslateToken.Field_Folder, x => x.Folder).WithIsEditable(false);
            ctx.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.Type).WithIsEditable(false);
            // The E-number is editable and required only for additive rows. For any other row the
            // decorator returns null, so no required-value marker is drawn.
            ctx.AddFieldText(BestmixToken.Field_Enumber, x => x.Enumber).WithDynamicIsReadonly<DeclarationIngredientRow>(x => x.IsNotTypeAdditive).WithDynamicIsRequired<DeclarationIngredientRow>(x => x.IsTypeAdditive).WithMaxLength(20)
                .WithDecorator<DeclarationIngredientRow>(cell =>
                {
                    if (!cell.CurrentRow.IsTypeAdditive) return null;
                    return CommonGridCellDecorators.InputResultValueRequired(cell);
                }, x => x.Enumber);
            // With one-way binding, categories change only through the SelectCategories and
            // ClearCategories commands. The column is read-only for composite rows, and only
            // additive rows get the required marker.
            ctx.AddFieldMultiSelect(BestmixToken.Field_Categories, x => x.CategoriesDisplayValue, CommandBuilder.CreateAsync(SelectCategories), CommandBuilder.CreateAsync(ClearCategories)).WithIsOneWayBinding(true).WithDynamicIsReadonly<DeclarationIngredientRow>(x => x.IsTypeComposite).WithDynamicIsRequired<DeclarationIngredientRow>(x => x.IsTypeAdditive)
                .WithApplyRichTextStyle(NorrorelTextStyle.Bold).WithDecorator<DeclarationIngredientRow>(cell =>
                {
                    if (!cell.CurrentRow.IsTypeAdditive) return null;
                    return CommonGridCellDecorators.InputResultValueRequired(cell);
                }, x => x.CategoriesDisplayValue).WithCustomSortHandler(new BestmixCustomSortForExtraFormattedDescription());
            // Ticking the header checkbox calls PrintValueSelectorForAllDeclarationIngredients, so
            // one click can set the print value on every row.
            ctx.AddFieldCheckBox(BestmixToken.Field_PrintValue, x => x.PrintPercentage).WithShowHeaderCheckBox(true).HeaderCheckboxChanged = PrintValueSelectorForAllDeclarationIngredients;
            ctx.AddFieldCheckBox(NorrorelTranslateToken.Remove, x => x.IsRemove);
            ctx.AddFieldMultiSelect(BestmixToken.Field_Allergens, x => x.AllergensDisplayValue, CommandBuilder.CreateAsync(SelectAllergens), CommandBuilder.CreateAsync(ClearAllergens)).WithIsOneWayBinding(true).WithDynamicIsReadonly<DeclarationIngredientRow>(x => x.IsTypeComposite).WithApplyRichTextStyle(NorrorelTextStyle.Bold);
            ctx.AddFieldCheckBox(BestmixToken.Field_FullAllergenHighlight, x => x.FullAllergenHighlight);
            ctx.AddFieldMultiSelect(BestmixToken.Field_Origins, x => x.OriginsDisplayValue, CommandBuilder.CreateAsync(SelectOrigins), CommandBuilder.CreateAsync(ClearOrigins)).WithIsOneWayBinding(true).WithDynamicIsReadonly<DeclarationIngredientRow>(x => x.IsTypeComposite);
            ctx.AddFieldCheckBox(BestmixToken.Field_Water, x => x.IsWater);
            // The threshold is edited with two decimals and reported to
            // OnIngredientThresholdEdited. ActionForThreshold stays read-only while
            // IsThresholdNull is true, so an action can only be picked once a threshold exists.
            ctx.AddFieldNumeric(BestmixToken.Field_ThresholdWithPercent, x => x.Threshold, true, 2, OnIngredientThresholdEdited);
            ctx.AddFieldEnumLookup(BestmixToken.Field_ActionForThreshold, x => x.ActionForThreshold, NorrorelEnum.GetAll<DeclarationIngredientActionForThreshold>()).WithDynamicIsReadonly<DeclarationIngredientRow>(x => x.IsThresholdNull);
            // The candidate list comes through a delegate, so the grid reads whatever Nutrients
            // holds when it asks. A null choice is allowed and can be set with the clear button.
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_NutrientForDeclaration, x => x.Nutrient, () => Nutrients, OnNutrientForDeclarationChanged).WithAllowNullInput(true).WithShowClearButton(true).ShowSelectFromList = true;

            // A fresh band list is needed here, and the unnamed band is added first, so the fixed
            // columns come before any band added later.
            ctx.GridBands = new();
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken);
            ctx.GridFields.ForEach(x => x.Band = emptyBand);
            ctx.GridBands.Add(emptyBand);

            // A null filter is replaced with an empty list, so the band builder always receives a
            // list.
            List<int>? filteredSetIdList = this.GetFilteredAlternativeSets("DeclarationIngredients");
            if (filteredSetIdList == null)
                filteredSetIdList = new List<int>();

            BuildBandsForDeclarationIngredientsAlternativeSets(filteredSetIdList, ctx);
            BuildDynamicParameterColumns(ctx);

            // Delete acts on every selected row and is also bound to the Delete key; it is shown
            // only with update access. Edit is enabled only when one row is selected, because
            // SelectedItem must be non-null and the selection count below two.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection()
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_DeleteDeclarationIngredients,
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(async () => await RemoveDeclarationIngredients(NorrorelDomainType.GetByType<DeclarationIngredient>(), ctx.SelectedItems),
                        () => ctx.SelectedItem != null, Key.Delete),
                    () => HasAccessUpdate,
                    false),
                new NorrorelMenuButton(
                    BestmixToken.Button_Edit_WithParams.WithParams(((NorrorelDomainType.GetByType<DeclarationIngredient>()).TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization())),
                    NorrorelImage.Edit,
                    CommandBuilder.CreateAsync(async () => await RowDoubleClicked(ctx.SelectedItem), () => ctx.SelectedItem != null && ctx.SelectedItems.Count < 2),
                    () => HasAccessRead,
                    false) {AutomationTokenParams = new List<NorrorelTranslateToken>(){NorrorelDomainType.GetByType<DeclarationIngredient>().TranslateToken}}
            };

            // A double-click runs the same handler as the Edit menu item.
            ctx.RowDoubleClicked += RowDoubleClicked;
            ctx.Items = this.DeclarationIngredients;
            // Saved layout settings are keyed by Entity.Id and are loaded only for entities that
            // are not newly created.
            if (!IsNewlyCreatedEntity)
                ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.GetDeclarationSetEditKey("DeclarationIngredients", Entity.Id));
            ctx.ShowEditorButtonsAlways = true;

            DeclarationIngredientsGridContext = ctx;
        }

        /// <summary>
        /// With no parameters linked to the set, this returns early and no Parameter band is added.
        /// </summary>
        private void BuildDynamicParameterColumns(NorrorelGridContext<DeclarationIngredientRow> ctx)
        {
            if (!Entity.Parameters.EntityIds.Any())
                return;

            var band = new NorrorelGridBand(NorrorelTranslateToken.Field_Parameter);
            // Each row gets its own list of all parameter ids in the set.
            DeclarationIngredients.ForEach(x => x.AllDeclarationSetParameterIds = Entity.Parameters.EntityIds.ToList());

            var parameters = Entity.Parameters.ListObjects.OfType<ListParameter>();
            
            foreach (var parameter in parameters)
            {
                // Each column reads ParameterFieldListDisplayValuesList at its parameter's id, so
                // every row needs an entry for each parameter. The commands use ctx.SelectedItem
                // when they run, not when they are built. Each loop pass captures its own
                // parameter, so every column refers to its own parameter.
                var gridFieldLookup = ctx.AddFieldMultiSelect(parameter.DescriptionOrNoDescription.AsToken(), x => x.ParameterFieldListDisplayValuesList[parameter.Id],
                    CommandBuilder.CreateAsync(() => SelectParameterValues(ctx.SelectedItem, parameter)), 
                    CommandBuilder.CreateAsync(() => ClearParameterValues(ctx.SelectedItem, parameter.Id)))
                    .WithIsOneWayBinding(true).WithDynamicIsReadonly<DeclarationIngredientRow>(x => x.IsTypeComposite);
                gridFieldLookup.Band = band;
            }

            ctx.GridBands.Add(band);
            ctx?.ForceGridFieldChange();
        }

        /// <summary>
        /// The row comes in as object because it is the grid's SelectedItem. Anything that is not a
        /// DeclarationIngredientRow, null included, is ignored.
        /// </summary>
        private async Task SelectParameterValues(object declarationIngredientRow, ListParameter parameter)
        {
            if (declarationIngredientRow is DeclarationIngredientRow declarationIngredient)
            {
                var declarationParameterValue = declarationIngredient.Entity.ParameterDeclarationValues.FirstOrDefault(x => x.ParameterId == parameter.Id);

                // If the row has no value for this parameter, the lookup yields null and the
                // comparison is false, so the dialog still opens. The stop message is not awaited,
                // and the method returns at once.
                if (declarationParameterValue?.Parameter.BlockedBySecurity == true)
                {
                    _ = DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_ParametersNoAccessRights,
                        BestmixToken.UILabel_ParameterSelection,
                        Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Stop);
                    return;
                }
                
                // The dialog starts with the row's current codes for this parameter already
                // selected.
                var dlg = new SelectFieldListCodesDialogViewModel(parameter, declarationIngredient.Entity.ParameterDeclarationValues.GetCodesByParameterId(parameter.Id).ToHashSet());
                await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                {
                    // Values are written only when the dialog returns true, so cancelling leaves
                    // the row unchanged.
                    if (await DialogProvider.ShowDialog(dlg, this))
                        SetParameterValues(declarationIngredient, dlg.SelectedFieldListCodes, parameter.Id);
                });
            }
        }

        /// <summary>
        /// An empty code set removes every value of this parameter from the row. The work is
        /// synchronous, so a completed task is returned.
        /// </summary>
        private Task ClearParameterValues(object declarationIngredientRow, int parameterId)
        {
            if (declarationIngredientRow is DeclarationIngredientRow declarationIngredient)
            {
                SetParameterValues(declarationIngredient, new HashSet<string>(), parameterId);
            }
            return Task.CompletedTask;
        }

    }
}
