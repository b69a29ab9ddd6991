/*
 * Builds the grid for the declaration categories tab of the declaration set editor. It defines the
 * columns, puts them under one unlabeled band, and then adds bands for filtered alternative sets.
 * It also wires a context menu with delete and edit commands, binds the DeclarationCategories
 * rows, and loads per-entity user settings. The header checkbox of the print-value column calls
 * PrintValueSelectorForAllDeclarationCategories. That handler reads
 * DeclarationCategoriesGridContext, which is assigned only at the very end of the build method.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Dtos;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
    {
        public void CreateDeclarationCategoriesGridContext()
        {
            var ctx = new NorrorelGridContext<DeclarationCategoryRow>();

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code)
               .WithIsEditable(false);

            // This column and the plural description column have identical settings except for
            // their custom sort handlers. A row is highlighted in both columns while its
            // FullAllergenHighlight box is checked.
            ctx.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, true)
               .WithMaxLength(300)
               .WithFooterText(DescriptionInfoToken)
               .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
               .WithAllowRichTextFormat(true)
               .WithUseMultiLanguageTextLabel(true)
               .WithIsEditable(true)
               .WithIsHighlighted<DeclarationCategoryRow>(x => x.FullAllergenHighlight)
               .WithCustomSortHandler(new BestmixCustomSortForFormattedDescription());

            ctx.AddFieldMultiLanguage(BestmixToken.Field_PluralDescription, x => x.PluralDescription, true)
               .WithMaxLength(300)
               .WithFooterText(DescriptionInfoToken)
               .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
               .WithAllowRichTextFormat(true)
               .WithUseMultiLanguageTextLabel(true)
               .WithIsEditable(true)
               .WithIsHighlighted<DeclarationCategoryRow>(x => x.FullAllergenHighlight)
               .WithCustomSortHandler(new BestmixCustomSortForExtraFormattedDescription());

            ctx.AddFieldText(NorrorelTranslateToken.Field_Folder, x => x.Folder, true)
               .WithIsEditable(false);
            ctx.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.Type, true)
               .WithIsEditable(false);
            // Toggling the header checkbox sets PrintValue on the visible rows rather than on the
            // whole DeclarationCategories collection.
            ctx.AddFieldCheckBox(BestmixToken.Field_PrintValue, x => x.PrintValue, true, null)
                .WithShowHeaderCheckBox(true)
                .HeaderCheckboxChanged = PrintValueSelectorForAllDeclarationCategories;

            ctx.AddFieldCheckBox(NorrorelTranslateToken.Remove, x => x.IsRemove);
            
            ctx.AddFieldCheckBox(BestmixToken.Field_FullAllergenHighlight, x => x.FullAllergenHighlight);

            // Edits to a threshold value are passed to OnCategoryThresholdEdited.
            ctx.AddFieldNumeric(BestmixToken.Field_ThresholdWithPercent, 
                                x => x.Threshold, true, 2, OnCategoryThresholdEdited);

            var availableActions = NorrorelEnum.GetAll<DeclarationCategoryActionForThreshold>();

            // The action lookup becomes read-only for any row whose IsDisabled is true.
            ctx.AddFieldEnumLookup(BestmixToken.Field_ActionForThreshold, x => x.ActionForThreshold, availableActions)
                .WithDynamicIsReadonly<DeclarationCategoryRow>(x => x.IsDisabled);

            // Every field added so far is moved into one empty-titled band. This must happen
            // before the alternative-set bands are built, so that only the fields added above end
            // up in the empty band.
            ctx.GridBands = [];
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken);
            ctx.GridFields.ForEach(x => x.Band = emptyBand);

            ctx.GridBands.Add(emptyBand);
            // A null result from GetFilteredAlternativeSets becomes an empty collection, so the
            // band builder always receives a non-null list.
            var filteredIds = GetFilteredAlternativeSets("DeclarationCategories") ?? [];
            BuildBandsForDeclarationCategoriesAlternativeSets(filteredIds, ctx);

            // Delete acts on all selected rows, is bound to the Delete key and needs update
            // access. Edit needs read access and is enabled only when exactly one row is selected,
            // because SelectedItem must be non-null and SelectedItems.Count must be below two.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_DeleteDeclarationCategories,
                   NorrorelImage.Delete,
                   CommandBuilder.CreateAsync(async () => await RemoveDeclarationCategories(NorrorelDomainType.GetByType<DeclarationCategory>(),
                                                                  ctx.SelectedItems),
                                              () => ctx.SelectedItem != null,
                                              Key.Delete,
                                              ModifierKeys.None,
                                              true
                   ), () => HasAccessUpdate, false),

                new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(NorrorelDomainType.GetByType<DeclarationCategory>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                        NorrorelImage.Edit,
                        CommandBuilder.CreateAsync(async ()=> await RowDoubleClicked(ctx.SelectedItem),
                            () => ctx.SelectedItem != null && ctx.SelectedItems.Count < 2), () => HasAccessRead, false)
                {
                    AutomationTokenParams = [NorrorelDomainType.GetByType<DeclarationCategory>().TranslateToken]
                }
            };

            // Double-clicking a row and the Edit menu item both go through RowDoubleClicked.
            ctx.RowDoubleClicked += RowDoubleClicked;
            ctx.Items = DeclarationCategories;

            // A new entity gets no stored grid settings, because the settings key is built from
            // Entity.Id.
            if (!IsNewlyCreatedEntity)
            {
                ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.GetDeclarationSetEditKey("DeclarationCategories", Entity.Id));
            }
            ctx.ShowEditorButtonsAlways = true;

            // The context is published last, so the header checkbox handler only ever sees a fully
            // configured grid.
            DeclarationCategoriesGridContext = ctx;
        }

        private void PrintValueSelectorForAllDeclarationCategories(bool selected)
        {
            // If VisibleItems is not set, the null-conditional call yields null, and IsNullOrEmpty
            // then returns early. OfType drops any visible item that is not a
            // DeclarationCategoryRow.
            var declarationEventIds = DeclarationCategoriesGridContext.VisibleItems?.Invoke().OfType<DeclarationCategoryRow>().ToList();
            if (declarationEventIds.IsNullOrEmpty())
                return;

            declarationEventIds.ForEach(r => r.PrintValue = selected);
        }
    }
}
