/*
 * Builds the grid columns for the declaration set editor's category grid, with one colored band
 * for each selected alternative set. It first makes sure every row in DeclarationCategories and
 * every entry in Entity.InitialDeclarationCategories has an overlay for each selected set id,
 * because all later field accessors look up overlays by that id. Then, for each available
 * alternative set that is in the filter and has read permission, it adds five editable fields
 * under one band. The fields cover description, plural description, full allergen highlight,
 * threshold and action for threshold. The band and its fields share the set's color and its Code
 * as the dynamic user setting key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Autofac;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using System.ComponentModel;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
    {
        /// <summary>
        /// filteredAlternativeSets holds alternative set ids, and ctx collects the fields and
        /// bands. An id that appears twice in the list passes the Join twice, so it gets its own
        /// band each time.
        /// </summary>
        void BuildBandsForDeclarationCategoriesAlternativeSets(List<int> filteredAlternativeSets, NorrorelGridContext<DeclarationCategoryRow> ctx)
        {
            filteredAlternativeSets.ForEach(x =>
            {
                DeclarationCategories.ForEach(y =>
                {
                    // The Any check keeps at most one overlay per id, so running this again with
                    // the same ids adds nothing.
                    if (!y.AlternativeSetOverlays.Any(z => z.Id == x))
                    {
                        y.AlternativeSetOverlays.Add(new AlternativeSetOverlaysValue() { Id = x });
                    }
                });


                // The initial categories get the same overlay ids as the live rows, so both
                // collections stay aligned for every selected set.
                Entity.InitialDeclarationCategories.ForEach(y =>
                {
                    if (!y.AlternativeSetOverlays.Any(z => z.Id == x))
                    {
                        y.AlternativeSetOverlays.Add(new AlternativeSetOverlaysValue() { Id = x });
                    }
                });

            });



            // The Join keeps only available sets whose id is in the filter, and sets without read
            // permission are dropped. For example, available ids 3, 5, 7 with filter [7, 3] and
            // read permission on 3 only give one band, for set 3. Ordering by id keeps the band
            // order independent of the filter order.
            foreach (var alternativeSet in Entity.AvailableAlternativeSets.ListObjects.Cast<ListAlternativeSet>().Join(filteredAlternativeSets, set => set.Id, filtered => filtered, (set, filtered) => set).Where(x => x.HasReadPermission).OrderBy(x => x.Id))
            {

                // count holds the set's Code, not a number of items. It is passed to
                // WithHasDynamicUserSetting for the band and, together with the field token name,
                // for each field.
                var count = alternativeSet.Code;

                var alternativeSetBand = new NorrorelGridBand(NorrorelTranslateToken.FromText(alternativeSet.DescriptionOrNoDescription))
                {
                    BackgroundColor = alternativeSet.ColorObject,
                    Tag = alternativeSet.Id
                }
                    .WithHasDynamicUserSetting(new object[] { count });


                // Every overlay accessor below indexes AlternativeSetOverlays with this string id.
                // The entry exists because of the first loop.
                var id = alternativeSet.Id.ToString();


                // The description is multi-language rich text, capped at 300 characters and shown
                // bold on the set's color. The cell is highlighted whenever the overlay's
                // FullAllergenHighlight is true.
                var descriptionField = ctx.AddFieldMultiLanguage(BestmixToken.Field_Description, x => x.AlternativeSetOverlays[id].Description)
                    .WithMaxLength(300)
                    .WithFooterText(DescriptionInfoToken)
                    .WithDecorator<DeclarationCategoryRow>(x =>
                    {

                        return new NorrorelGridCellDecoration()
                            .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
                            .WithBackgroundColor(alternativeSet.ColorObject);

                    }, x => x.AlternativeSetOverlays[id].Description)
                    .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
                    .WithAllowRichTextFormat()
                    .WithUseMultiLanguageTextLabel()
                    .WithIsEditable()
                    .WithIsHighlighted<DeclarationCategoryRow>(x => x.AlternativeSetOverlays[id].FullAllergenHighlight)

                    .WithHasDynamicUserSetting(count, BestmixToken.Field_Description.Name);
                // Assigning Band places the field under this set's header, and the header color
                // repeats the band color.
                descriptionField.Band = alternativeSetBand;
                descriptionField.HeaderBackgroundColor = alternativeSet.ColorObject;

                // The plural description is configured the same way as the description, bound to
                // PluralDescription and keyed by its own token name.
                var pluralDescriptionField = ctx.AddFieldMultiLanguage(BestmixToken.Field_PluralDescription, x => x.AlternativeSetOverlays[id].PluralDescription)
                    .WithMaxLength(300)
                    .WithFooterText(DescriptionInfoToken)
                    .WithDecorator<DeclarationCategoryRow>(x =>
                    {
                        return new NorrorelGridCellDecoration()
                            .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
                            .WithBackgroundColor(alternativeSet.ColorObject);
                    }, x => x.AlternativeSetOverlays[id].PluralDescription)
                    .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
                    .WithAllowRichTextFormat()
                    .WithUseMultiLanguageTextLabel()
                    .WithIsEditable()
                    .WithIsHighlighted<DeclarationCategoryRow>(x => x.AlternativeSetOverlays[id].FullAllergenHighlight)

                    .WithHasDynamicUserSetting(count, BestmixToken.Field_PluralDescription.Name);
                pluralDescriptionField.Band = alternativeSetBand;
                pluralDescriptionField.HeaderBackgroundColor = alternativeSet.ColorObject;


                // The value is boxed to object because the check box accessor expects it. Toggling
                // it also drives the highlight on both description fields.
                var fullAllergenHighlightField = ctx.AddFieldCheckBox(BestmixToken.Field_FullAllergenHighlight, x => (object)x.AlternativeSetOverlays[id].FullAllergenHighlight, isEditable: true)
                    .WithDecorator<DeclarationCategoryRow>(x =>
                    {
                        return new NorrorelGridCellDecoration()
                            .WithBackgroundColor(alternativeSet.ColorObject);

                    }, x => (object)x.AlternativeSetOverlays[id].FullAllergenHighlight)
                    .WithHasDynamicUserSetting(count, BestmixToken.Field_FullAllergenHighlight.Name);
                fullAllergenHighlightField.Band = alternativeSetBand;
                fullAllergenHighlightField.HeaderBackgroundColor = alternativeSet.ColorObject;

                // The threshold is edited as a number with two decimals and bound to the overlay's
                // Threshold.
                var thresholdField = ctx.AddFieldNumeric(BestmixToken.Field_ThresholdWithPercent, x => (object)x.AlternativeSetOverlays[id].Threshold,
                        isEditable: true,
                        numberOfDecimals: 2,
                        onGridCellUserEdited: async value =>
                        {
                        })
                    .WithDecorator<DeclarationCategoryRow>(x =>
                    {
                        return new NorrorelGridCellDecoration()
                            .WithBackgroundColor(alternativeSet.ColorObject);
                    }, x => (object)x.AlternativeSetOverlays[id].Threshold)
                    .WithHasDynamicUserSetting(count, BestmixToken.Field_ThresholdWithPercent.Name);
                thresholdField.Band = alternativeSetBand;
                thresholdField.HeaderBackgroundColor = alternativeSet.ColorObject;


                // The lookup offers every DeclarationCategoryActionForThreshold value. It stays
                // read-only while the overlay reports IsThresholdNull, so an action can only be
                // chosen once a threshold exists.
                var actionForThresholdField = ctx.AddFieldEnumLookup(BestmixToken.Field_ActionForThreshold, x => (DeclarationCategoryActionForThreshold)x.AlternativeSetOverlays[id].ActionForCategoryThreshold,
                        NorrorelEnum.GetAll<DeclarationCategoryActionForThreshold>(), null, false)
                    .WithDynamicIsReadonly<DeclarationCategoryRow>(x => x.AlternativeSetOverlays[id].IsThresholdNull)
                    .WithDecorator<DeclarationCategoryRow>(x =>
                    {
                        return new NorrorelGridCellDecoration()
                            .WithBackgroundColor(alternativeSet.ColorObject);
                    }, x => (object)x.AlternativeSetOverlays[id].ActionForCategoryThreshold)
                    .WithHasDynamicUserSetting(count, BestmixToken.Field_ActionForThreshold.Name);
                actionForThresholdField.Band = alternativeSetBand;
                actionForThresholdField.HeaderBackgroundColor = alternativeSet.ColorObject;

                // The band is flagged dynamic before it is added, so it is registered with ctx
                // already carrying that flag.
                alternativeSetBand.IsDynamic = true;
                ctx.GridBands.Add(alternativeSetBand);

            }
        }
    }
}
