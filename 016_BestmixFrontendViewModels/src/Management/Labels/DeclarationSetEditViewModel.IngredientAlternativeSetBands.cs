/*
 * Adds a group of columns for each alternative set to the declaration ingredient grid. The method
 * first makes sure every current and initial ingredient row carries an overlay for each requested
 * set id. It then walks the readable sets among those ids in id order. For each set it builds a
 * coloured band and four columns whose getters read that set's overlay by its id text. Each band
 * is registered with the grid context only after its columns are attached to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Microsoft.Extensions.Logging;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
{
    /// <summary>
    /// An empty filteredAlternativeSets adds no overlays and no bands. Ids missing from the
    /// available sets, or lacking read permission, still get overlays on the rows but no columns.
    /// </summary>
    private void BuildBandsForDeclarationIngredientsAlternativeSets(
        List<int> filteredAlternativeSets,
        NorrorelGridContext<DeclarationIngredientRow> ctx)
    {
        // Add list of dynamic alternative set fields to ingredient rows.
        filteredAlternativeSets
            .ForEach(x =>
            {
                DeclarationIngredients
                    .ForEach(y =>
                    {
                        // All is true on an empty overlay list, so a row with no overlays gets
                        // one. The check keeps one overlay per id, so for [3, 3] only the first
                        // pass adds.
                        if (y.AlternativeSetOverlays.All(z => z.Id != x))
                        {
                            y.AlternativeSetOverlays.Add(new AlternativeSetOverlaysValue { Id = x });
                        }
                    });

                // Add overlays for alternative sets by id to declaration ingredient so we have something to work with when
                // displaying them as bands
                Entity.InitialDeclarationIngredients.ForEach(y =>
                {
                    // The initial rows get the same per-id overlays as the current rows, so both
                    // lists hold an entry for each filtered id.
                    if (y.AlternativeSetOverlays.All(z => z.Id != x))
                    {
                        y.AlternativeSetOverlays.Add(new AlternativeSetOverlaysValue { Id = x });
                    }
                });
            });

        // The join keeps only available sets whose Id appears in the filtered list. Ordering by Id
        // fixes the band order whatever order the filter list has.
        foreach (var alternativeSet in Entity.AvailableAlternativeSets.ListObjects
                     .Cast<ListAlternativeSet>()
                     .Join(filteredAlternativeSets, set => set.Id, filtered => filtered,
                         (set, filtered) => set)
                     .Where(x => x.HasReadPermission)
                     .OrderBy(x => x.Id))
        {
            // The overlay getters below index by this string. Each iteration's lambdas capture
            // their own id, so every column reads its own set's overlay.
            var id = alternativeSet.Id.ToString();
            // The set's Code keys the band's dynamic user setting and, together with the field
            // name, each column's setting.
            var alternativeSetMnemonic = alternativeSet.Code;
            var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(alternativeSet.DescriptionOrNoDescription))
            {
                BackgroundColor = alternativeSet.ColorObject,
                Tag = alternativeSet.Id
            }.WithHasDynamicUserSetting(alternativeSetMnemonic);

            // The column decorators paint each cell in this set's colour; the description is also
            // bold, as in the category grid's bands.
            NorrorelGridCellDecoration DecoratorForHighlight(RowCellValue<DeclarationIngredientRow> cell) =>
                ApplyDecoration(cell, alternativeSet.ColorObject).WithApplyRichTextStyle(NorrorelTextStyle.Bold);
            NorrorelGridCellDecoration DecoratorForFullAllergenHighlight(RowCellValue<DeclarationIngredientRow> cell) =>
                ApplyDecoration(cell, alternativeSet.ColorObject);
            NorrorelGridCellDecoration DecoratorForThreshold(RowCellValue<DeclarationIngredientRow> cell) =>
                ApplyDecoration(cell, alternativeSet.ColorObject);
            NorrorelGridCellDecoration DecoratorForActionWhenThreshold(RowCellValue<DeclarationIngredientRow> cell) =>
                ApplyDecoration(cell, alternativeSet.ColorObject);

            // The description cell is highlighted whenever this set's FullAllergenHighlight is
            // ticked, which ties it to the checkbox column. Text is capped at 300 characters.
            ctx.AddFieldMultiLanguage(
                    BestmixToken.Field_Description,
                    x => x.AlternativeSetOverlays[id].Description,
                    isEditable: true)
                .WithMaxLength(300)
                .WithFooterText(DescriptionInfoToken)
                .WithDecorator<DeclarationIngredientRow>(DecoratorForHighlight, x => x.AlternativeSetOverlays[id].Description)
                .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
                .WithAllowRichTextFormat()
                .WithUseMultiLanguageTextLabel()
                .WithIsEditable(true)
                .WithIsHighlighted<DeclarationIngredientRow>(x => x.AlternativeSetOverlays[id].FullAllergenHighlight)
                .WithHasDynamicUserSetting(alternativeSetMnemonic, BestmixToken.Field_Description.Name)
                .WithBand(band)
                .HeaderBackgroundColor = alternativeSet.ColorObject;

            ctx.AddFieldCheckBox(BestmixToken.Field_FullAllergenHighlight,
                    x => x.AlternativeSetOverlays[id].FullAllergenHighlight,
                    isEditable: true)
                .WithDecorator<DeclarationIngredientRow>(DecoratorForFullAllergenHighlight, x => x.AlternativeSetOverlays[id].FullAllergenHighlight)
                .WithHasDynamicUserSetting(alternativeSetMnemonic, BestmixToken.Field_FullAllergenHighlight.Name)
                .WithBand(band)
                .HeaderBackgroundColor = alternativeSet.ColorObject;

            // The threshold's null state decides whether the action column below can be edited.
            ctx.AddFieldNumeric(BestmixToken.Field_ThresholdWithPercent,
                    x => x.AlternativeSetOverlays[id].Threshold,
                    isEditable: true,
                    numberOfDecimals: 2)
                .WithDecorator<DeclarationIngredientRow>(DecoratorForThreshold, x => x.AlternativeSetOverlays[id].Threshold)
                .WithHasDynamicUserSetting(alternativeSetMnemonic, BestmixToken.Field_ThresholdWithPercent.Name)
                .WithBand(band)
                .HeaderBackgroundColor = alternativeSet.ColorObject;

            // The lookup offers every DeclarationIngredientActionForThreshold value and stays
            // read-only while this set's threshold on the row is null.
            ctx.AddFieldEnumLookup(BestmixToken.Field_ActionForThreshold,
                    x => x.AlternativeSetOverlays[id].ActionForIngredientThreshold,
                    NorrorelEnum.GetAll<DeclarationIngredientActionForThreshold>())
                .WithDynamicIsReadonly<DeclarationIngredientRow>(x => x.AlternativeSetOverlays[id].IsThresholdNull)
                .WithDecorator<DeclarationIngredientRow>(DecoratorForActionWhenThreshold, x => x.AlternativeSetOverlays[id].ActionForIngredientThreshold)
                .WithHasDynamicUserSetting(alternativeSetMnemonic, BestmixToken.Field_ActionForThreshold.Name)
                .WithBand(band)
                .HeaderBackgroundColor = alternativeSet.ColorObject;

            // The band is added once per set, after all four columns have been attached to it.
            ctx.GridBands.Add(band);
        }
    }
}
