/*
 * Builds the column layouts of the batch-processing grids, and pivots flat per-customer or
 * per-site base rows into one row per ingredient that holds a list of overlay values. The
 * Calculate methods fold base rows, keyed by ingredient and nutrient or by ingredient and
 * pricelist, into rows whose DisplayValues or VisualValues hold one entry per customer/site pair.
 * The AddOverlayFields methods then read the first such row and add one band of columns per entry,
 * each column bound to that entry's position. Column positions therefore only line up when every
 * row holds its entries in the same order as the first row. The remaining methods add fixed
 * parameter columns, columns chosen by configuration, or one column per site. They route cell
 * edits to caller-supplied callbacks tagged with an analysis base name, token name, overlay index
 * or site id.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Holds no state: every method works only on the grid context, rows and callbacks it is given,
    /// so callers own all the collections it fills or rebuilds.
    /// </summary>
    public static class BatchProcessingViewModelHelper
    {
        #region Nutrient Overlay Columns

        /// <summary>
        /// Adds a band and two editable numeric columns, on product and on dry matter, for each
        /// overlay entry of firstRow. Only firstRow decides how many columns exist, and other rows
        /// are read through the same positions, so they must hold their entries in the same order.
        /// A null firstRow adds nothing. Unlike the ingredient variant, bands are appended to the
        /// existing GridBands and carry user-setting keys.
        /// </summary>
        public static void AddOverlayFieldsForNutrientGridContext(NorrorelGridContext<BatchProcessingIngredientAnalysisPerNutrientRow> ctx, BatchProcessingIngredientAnalysisPerNutrientRow firstRow, Func<List<RowCellValue>, string, int, Task> onGridCellUserEdited, System.Linq.Expressions.Expression<Func<bool>> visibleColumnOnProduct, System.Linq.Expressions.Expression<Func<bool>> visibleColumnOnDm)
        {
            if (firstRow == null)
            {
                return;
            }

            for (var i = 0; i < firstRow.DisplayValues.Count; i++)
            {
                // The for-loop variable i is one variable shared by all iterations, so the lambdas
                // below capture this per-iteration copy. Capturing i instead would make every
                // column read the index left after the loop, which is DisplayValues.Count.
                var counter = i;
                // Stays empty when the entry has neither a customer nor a site, -1 meaning no id
                // in both checks; a customer takes precedence when both are set.
                string overlayValueName = "";
                if (firstRow.DisplayValues[i].CustomerId != -1)
                {
                    overlayValueName = firstRow.DisplayValues[i].Customer.Code + " - " + firstRow.DisplayValues[i].Customer.DescriptionOrNoDescription;
                }
                else if (firstRow.DisplayValues[i].SiteId != -1)
                {
                    overlayValueName = firstRow.DisplayValues[i].Site.Code + " - " + firstRow.DisplayValues[i].Site.DescriptionOrNoDescription;
                }

                // The band's user setting is keyed by the entry's OverlayEntityId. Each column
                // below keys its own setting by the band's SerializationName plus its field token.
                var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(overlayValueName)).WithHasDynamicUserSetting(firstRow.DisplayValues[i].OverlayEntityId);
                ctx.GridBands.Add(band);

                // Edits are forwarded with the OnProduct base name and the overlay index, so one
                // caller handler serves every overlay and both bases. Decimals are read per row
                // from the row's nutrient formatter, and read-only state per entry.
                var overlayColumnOnProduct = ctx.AddFieldNumeric(
                    BestmixToken.Field_ValueOnProduct,
                    x => x.DisplayValues[counter].DisplayValueOnProduct.Value,
                    true,
                    x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                    x => onGridCellUserEdited(x, BestmixAnalysisBase.OnProduct.Name, counter))
                    .WithDynamicIsReadonly<BatchProcessingIngredientAnalysisPerNutrientRow>(x => x.DisplayValues[counter].IsReadOnly)
                    .WithIsSortable(false)
                    .WithDynamicIsVisible(visibleColumnOnProduct)
                    .WithHasDynamicUserSetting(band.SerializationName, (string)BestmixToken.Field_ValueOnProduct);
                // The cell colour comes from ValueDecorating for this index and the on-product
                // base; the second expression refers the decorator to that value's OverlayMode.
                overlayColumnOnProduct.WithDecorator<BatchProcessingIngredientAnalysisPerNutrientRow>(x => ValueDecorating(x.CurrentRow.DisplayValues, counter, x.CurrentRow.AnalysisBaseName, BestmixAnalysisBase.OnProduct.Name), x => x.DisplayValues[counter].DisplayValueOnProduct.OverlayMode);
                // Assigning Band places the column under its overlay header; both columns of one
                // entry share the same band.
                overlayColumnOnProduct.Band = band;


                // Same as the on-product column, but bound to DisplayValueOnDryMatter, reported
                // with the OnDryMatter base name and shown by its own visibility expression.
                var overlayColumnOnDm = ctx.AddFieldNumeric(
                    BestmixToken.Field_ValueOnDryMatter,
                    x => x.DisplayValues[counter].DisplayValueOnDryMatter.Value,
                    true,
                    x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                    x => onGridCellUserEdited(x, BestmixAnalysisBase.OnDryMatter.Name, counter))
                    .WithDynamicIsReadonly<BatchProcessingIngredientAnalysisPerNutrientRow>(x => x.DisplayValues[counter].IsReadOnly)
                    .WithIsSortable(false)
                    .WithDynamicIsVisible(visibleColumnOnDm)
                    .WithHasDynamicUserSetting(band.SerializationName, (string)BestmixToken.Field_ValueOnDryMatter);
                overlayColumnOnDm.WithDecorator<BatchProcessingIngredientAnalysisPerNutrientRow>(x => ValueDecorating(x.CurrentRow.DisplayValues, counter, x.CurrentRow.AnalysisBaseName, BestmixAnalysisBase.OnDryMatter.Name), x => x.DisplayValues[counter].DisplayValueOnDryMatter.OverlayMode);
                overlayColumnOnDm.Band = band;

                // Automation ids follow the same customer-before-site precedence as the band
                // title; for example, customer code C1 gives
                // OverlaysByCustomerId.C1.CurrentValueOnProduct. An entry with neither id gets no
                // automation id.
                if (firstRow.DisplayValues[i].CustomerId != -1)
                {
                    overlayColumnOnProduct.WithAutomationId($"OverlaysByCustomerId.{firstRow.DisplayValues[i].Customer.Code}.CurrentValueOnProduct");
                    overlayColumnOnDm.WithAutomationId($"OverlaysByCustomerId.{firstRow.DisplayValues[i].Customer.Code}.CurrentValueOnDryMatter");
                }
                else if (firstRow.DisplayValues[i].SiteId != -1)
                {
                    overlayColumnOnProduct.WithAutomationId($"OverlaysBySiteId.{firstRow.DisplayValues[i].Site.Code}.CurrentValueOnProduct");
                    overlayColumnOnDm.WithAutomationId($"OverlaysBySiteId.{firstRow.DisplayValues[i].Site.Code}.CurrentValueOnDryMatter");
                }
            }
        }

        /// <summary>
        /// Colours one overlay cell: yellow for an own overlay, dark orange for an inherited one.
        /// An index past the end of this row's list returns null, so a row with fewer entries than
        /// the first row gets no decoration instead of an exception. columnAnalysisBaseName picks
        /// the value: the OnProduct name picks DisplayValueOnProduct, and any other name picks
        /// DisplayValueOnDryMatter.
        /// </summary>
        private static NorrorelGridCellDecoration ValueDecorating(List<OverlayAnalysisDisplayValue> displayValues, int index, string analysisBaseName, string columnAnalysisBaseName)
        {
            // For index 3 and a list of 3 entries, 3 > 2 holds and null is returned; for index 2
            // the entry is decorated.
            if (index > displayValues.Count - 1)
            {
                return null;
            }

            var overlayValue = displayValues[index];
            var gridCellDecoration = new NorrorelGridCellDecoration();
            var analysisDisplayValue = columnAnalysisBaseName == BestmixAnalysisBase.OnProduct.Name ? overlayValue.DisplayValueOnProduct : overlayValue.DisplayValueOnDryMatter;

            // An own overlay is tested first, so yellow wins when both flags are set. With
            // neither flag the cell gets an empty decoration.
            if (analysisDisplayValue.OverlayMode.HasFlag(AnalysisOverlayMode.Overlay))
            {
                gridCellDecoration.BackgroundColor = BestmixColor.GridCellColorYellow;
            }
            else if (analysisDisplayValue.OverlayMode.HasFlag(AnalysisOverlayMode.Inherited))
            {
                gridCellDecoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
            }

            return gridCellDecoration;
        }

        /// <summary>
        /// Pivots base rows into one row per ingredient and nutrient, each holding one overlay
        /// entry per customer/site pair. Existing rows in nutrientProcessingRows are reused and
        /// updated, so repeated calls refresh values instead of duplicating rows or entries. Work
        /// grows as ingredients × nutrients × base rows, because each pair scans the whole base
        /// list.
        /// </summary>
        public static void CalculateNutrientRows(List<int> ingredientIds, List<ListNutrient> subEntities, List<BatchProcessingIngredientAnalysisBaseRow> baseProcessingRows, List<BatchProcessingIngredientAnalysisPerNutrientRow> nutrientProcessingRows)
        {
            foreach (var ingredientId in ingredientIds)
            {
                foreach (var nutrient in subEntities)
                {
                    // All customer/site variants of this ingredient and nutrient. An empty list
                    // leaves an existing row untouched apart from the notification below.
                    var nutrientBaseRows = baseProcessingRows.Where(x => x.IngredientId == ingredientId && x.NutrientId == nutrient.Id).ToList();
                    var nutrientDataRow = nutrientProcessingRows.FirstOrDefault(x => x.IngredientId == ingredientId && x.NutrientId == nutrient.Id);

                    // A new row is created only when at least one base row exists, and its
                    // identity, analysis base and unit system come from the first base row.
                    // Example: 2 ingredients and 3 nutrients with base rows for all six pairs
                    // yield six rows.
                    if (nutrientDataRow == null)
                    {
                        var firstRow = nutrientBaseRows.FirstOrDefault();
                        if (firstRow == null)
                        {
                            continue;
                        }

                        nutrientDataRow = new BatchProcessingIngredientAnalysisPerNutrientRow
                        {
                            IngredientId = firstRow.IngredientId,
                            NutrientId = firstRow.NutrientId,
                            AnalysisBaseName = firstRow.AnalysisBaseName,
                            UnitSystemId = firstRow.UnitSystemId
                        };
                        // Added to the caller's list, which is both the lookup source above and
                        // the result.
                        nutrientProcessingRows.Add(nutrientDataRow);
                    }

                    foreach (var nutrientBaseRow in nutrientBaseRows)
                    {
                        // Entries are matched on the CustomerId and SiteId pair. New pairs are
                        // appended, so entry order follows the order in which base rows first
                        // appear, and this order is what the overlay columns index by.
                        var overlayRow = nutrientDataRow.DisplayValues.FirstOrDefault(x => x.CustomerId == nutrientBaseRow.CustomerId && x.SiteId == nutrientBaseRow.SiteId);
                        if (overlayRow == null)
                        {
                            // A new entry takes the base row's read-only flag and its two display
                            // value objects as they are.
                            nutrientDataRow.DisplayValues.Add(new OverlayAnalysisDisplayValue
                            {
                                CustomerId = nutrientBaseRow.CustomerId,
                                SiteId = nutrientBaseRow.SiteId,
                                IsReadOnly = nutrientBaseRow.IsReadonly,
                                DisplayValueOnDryMatter = nutrientBaseRow.DisplayValueOnDryMatter,
                                DisplayValueOnProduct = nutrientBaseRow.DisplayValueOnProduct
                            });
                        }
                        else
                        {
                            // An existing entry keeps its display value objects and has them
                            // overwritten from the base row; IsReadOnly is not changed on this
                            // path.
                            overlayRow.DisplayValueOnDryMatter.OverwriteFrom(nutrientBaseRow.DisplayValueOnDryMatter);
                            overlayRow.DisplayValueOnProduct.OverwriteFrom(nutrientBaseRow.DisplayValueOnProduct);
                        }
                    }

                    // Raises a change notification named after this method rather than after a
                    // grid property. It fires once per ingredient and nutrient pair that has a
                    // row, including rows that already existed.
                    nutrientDataRow.NotifyOfPropertyChange(nameof(CalculateNutrientRows));
                }
            }
        }

        #endregion

        #region Ingredient Overlay Columns

        /// <summary>
        /// Same shape as the nutrient variant, but rebuilds GridBands from scratch: a fresh
        /// collection, an untitled band for the columns already present, then one band per overlay
        /// entry. Bands and overlay columns here cannot be moved and the bands are marked dynamic;
        /// no user-setting keys or automation ids are set. A null firstRow returns before GridBands
        /// is replaced, so the existing bands stay.
        /// </summary>
        public static void AddOverlayFieldsForIngredientGridContext(NorrorelGridContext<BatchProcessingIngredientAnalysisPerIngredientRow> ctx, BatchProcessingIngredientAnalysisPerIngredientRow firstRow, Func<List<RowCellValue>, string, int, Task> onGridCellUserEdited, System.Linq.Expressions.Expression<Func<bool>> visibleColumnOnProduct, System.Linq.Expressions.Expression<Func<bool>> visibleColumnOnDm)
        {
            if (firstRow == null)
            {
                return;
            }

            // Replacing the collection drops bands added earlier, so call this after the fixed
            // columns exist; columns added later are not placed on the empty band.
            ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false);

            // The existing columns are placed on the empty band.
            ctx.GridFields.ForEach(x => x.Band = emptyBand);
            ctx.GridBands.Add(emptyBand);

            for (var i = 0; i < firstRow.DisplayValues.Count; i++)
            {
                // Per-iteration copy of i for the lambdas, for the same reason as in the nutrient
                // variant.
                var counter = i;
                string overlayValueName = "";
                if (firstRow.DisplayValues[i].CustomerId != -1)
                {
                    overlayValueName = firstRow.DisplayValues[i].Customer.Code + " - " + firstRow.DisplayValues[i].Customer.DescriptionOrNoDescription;
                }
                else if (firstRow.DisplayValues[i].SiteId != -1)
                {
                    overlayValueName = firstRow.DisplayValues[i].Site.Code + " - " + firstRow.DisplayValues[i].Site.DescriptionOrNoDescription;
                }

                var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(overlayValueName)).WithAllowMoving(false).WithIsDynamic(true);
                ctx.GridBands.Add(band);

                // No edit delegate is passed to AddFieldNumeric here. The handler is attached
                // through OnGridCellsUserEdited just below, with the OnProduct base name and the
                // overlay index.
                var overlayColumnOnProduct = ctx.AddFieldNumeric(
                    BestmixToken.Field_ValueOnProduct,
                    x => x.DisplayValues[counter].DisplayValueOnProduct.Value,
                    true,
                    x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals)
                    .WithDynamicIsReadonly<BatchProcessingIngredientAnalysisPerIngredientRow>(x => x.DisplayValues[counter].IsReadOnly)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(visibleColumnOnProduct);

                overlayColumnOnProduct.OnGridCellsUserEdited = x => onGridCellUserEdited(x, BestmixAnalysisBase.OnProduct.Name, counter);
                overlayColumnOnProduct.WithDecorator<BatchProcessingIngredientAnalysisPerIngredientRow>(x => ValueDecorating(x.CurrentRow.DisplayValues, counter, x.CurrentRow.AnalysisBaseName, BestmixAnalysisBase.OnProduct.Name), x => x.DisplayValues[counter].DisplayValueOnProduct.OverlayMode);
                overlayColumnOnProduct.Band = band;

                // Dry-matter twin of the column above, reported with the OnDryMatter base name.
                var overlayColumnOnDm = ctx.AddFieldNumeric(
                    BestmixToken.Field_ValueOnDryMatter,
                    x => x.DisplayValues[counter].DisplayValueOnDryMatter.Value,
                    true,
                    x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals)
                    .WithDynamicIsReadonly<BatchProcessingIngredientAnalysisPerIngredientRow>(x => x.DisplayValues[counter].IsReadOnly)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(visibleColumnOnDm);

                overlayColumnOnDm.OnGridCellsUserEdited = x => onGridCellUserEdited(x, BestmixAnalysisBase.OnDryMatter.Name, counter);
                overlayColumnOnDm.WithDecorator<BatchProcessingIngredientAnalysisPerIngredientRow>(x => ValueDecorating(x.CurrentRow.DisplayValues, counter, x.CurrentRow.AnalysisBaseName, BestmixAnalysisBase.OnDryMatter.Name), x => x.DisplayValues[counter].DisplayValueOnDryMatter.OverlayMode);
                overlayColumnOnDm.Band = band;
            }
        }

        /// <summary>
        /// Per-ingredient counterpart of CalculateNutrientRows, with identical matching and
        /// merging, producing BatchProcessingIngredientAnalysisPerIngredientRow items keyed by
        /// ingredient and nutrient.
        /// </summary>
        public static void CalculateIngredientRows(List<int> ingredientIds, List<ListNutrient> subEntities, List<BatchProcessingIngredientAnalysisBaseRow> baseProcessingRows, List<BatchProcessingIngredientAnalysisPerIngredientRow> ingredientProcessingRows)
        {
            foreach (var ingredientId in ingredientIds)
            {
                foreach (var nutrient in subEntities)
                {
                    var nutrientBaseRows = baseProcessingRows.Where(x => x.IngredientId == ingredientId && x.NutrientId == nutrient.Id).ToList();
                    var dataRows = ingredientProcessingRows.FirstOrDefault(x => x.IngredientId == ingredientId && x.NutrientId == nutrient.Id);

                    if (dataRows == null)
                    {
                        // Pairs with no base rows and no existing row are skipped, so no empty
                        // rows are produced.
                        var firstRow = nutrientBaseRows.FirstOrDefault();
                        if (firstRow == null)
                        {
                            continue;
                        }

                        dataRows = new BatchProcessingIngredientAnalysisPerIngredientRow
                        {
                            IngredientId = firstRow.IngredientId,
                            NutrientId = firstRow.NutrientId,
                            AnalysisBaseName = firstRow.AnalysisBaseName,
                            UnitSystemId = firstRow.UnitSystemId
                        };
                        ingredientProcessingRows.Add(dataRows);
                    }

                    foreach (var nutrientBaseRow in nutrientBaseRows)
                    {
                        // Entries are keyed on the CustomerId and SiteId pair, and new pairs are
                        // appended in first-seen order, which the overlay columns rely on.
                        var overlayRow = dataRows.DisplayValues.FirstOrDefault(x => x.CustomerId == nutrientBaseRow.CustomerId && x.SiteId == nutrientBaseRow.SiteId);
                        if (overlayRow == null)
                        {
                            dataRows.DisplayValues.Add(new OverlayAnalysisDisplayValue
                            {
                                CustomerId = nutrientBaseRow.CustomerId,
                                SiteId = nutrientBaseRow.SiteId,
                                IsReadOnly = nutrientBaseRow.IsReadonly,
                                DisplayValueOnDryMatter = nutrientBaseRow.DisplayValueOnDryMatter,
                                DisplayValueOnProduct = nutrientBaseRow.DisplayValueOnProduct
                            });
                        }
                        else
                        {
                            overlayRow.DisplayValueOnDryMatter.OverwriteFrom(nutrientBaseRow.DisplayValueOnDryMatter);
                            overlayRow.DisplayValueOnProduct.OverwriteFrom(nutrientBaseRow.DisplayValueOnProduct);
                        }
                    }

                    // Notification named after this method, raised for every pair that has a row.
                    dataRows.NotifyOfPropertyChange(nameof(CalculateIngredientRows));
                }
            }
        }

        #endregion

        #region Production Parameters

        /// <summary>
        /// Overload for callers that handle one cell at a time. It wraps the handler in a list
        /// handler that awaits each cell in turn, in list order, then delegates to the list
        /// overload. Its own thresholdDecimals default is 4 and is passed on explicitly, so the
        /// other overload's default of 2 never applies through this path.
        /// </summary>
        public static void AddProductionParameterFieldsForSiteGridContext(NorrorelGridContext<BatchProcessingProductionParameterRow> ctx, Configuration configuration, Func<RowCellValue, string, Task> onGridCellUserEdited, Action<bool> availabilitySelectorForAll, INorrorelViewModel viewModel, IList<ListDosingPlace> dosingPlaces, bool dynamicColumns = false, int thresholdDecimals = 4)
        {
            AddProductionParameterFieldsForSiteGridContext(ctx, configuration, async (rowCellValues, tokenName) =>
                {
                    foreach (var cellValue in rowCellValues)
                    {
                        // Cells are awaited one after another, and an exception from the handler
                        // stops the remaining cells of that edit.
                        await onGridCellUserEdited(cellValue, tokenName);
                    }
                },
                availabilitySelectorForAll, viewModel, dosingPlaces, dynamicColumns, thresholdDecimals);
        }

        /// <summary>
        /// Adds one column per production-parameter custom value switched on in the configuration,
        /// in a fixed order: availability, threshold, capacity, rounding factor, scale, dosing
        /// order, dosing place, bin. Each column's edits reach onGridCellsUserEdited tagged with
        /// that custom value's token name, and every column is read-only when its row is.
        /// dynamicColumns marks all added columns as dynamic, and thresholdDecimals serves both the
        /// threshold and capacity columns.
        /// </summary>
        public static void AddProductionParameterFieldsForSiteGridContext(NorrorelGridContext<BatchProcessingProductionParameterRow> ctx, Configuration configuration, Func<List<RowCellValue>, string, Task> onGridCellsUserEdited, Action<bool> availabilitySelectorForAll, INorrorelViewModel viewModel, IList<ListDosingPlace> dosingPlaces, bool dynamicColumns = false, int thresholdDecimals = 2)
        {
            // Token names of the custom values whose Value flag is true. As a set, it makes each
            // check below a single lookup and collapses repeated names.
            var visibleCustomValues = configuration.Selections.CustomValueCollection.Where(x => x.Value).Select(i => i.TokenName).ToHashSet();

            if (visibleCustomValues.Contains(ConfigurationCustomDataProvider.Available.TokenName))
            {
                // The header check box is shown only when a select-all callback is given, and that
                // same callback receives its changes.
                var availabilityColumn = ctx.AddFieldCheckBox(BestmixToken.Field_Availability, x => x.IsAvailable, true)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterRow>(x => x.IsReadOnly)
                    .WithIsDynamic(dynamicColumns)
                    .WithShowHeaderCheckBox(availabilitySelectorForAll != null);
                availabilityColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, ConfigurationCustomDataProvider.Available.TokenName);

                if (availabilitySelectorForAll != null)
                {
                    availabilityColumn.HeaderCheckboxChanged = availabilitySelectorForAll;
                }
            }

            if (visibleCustomValues.Contains(ConfigurationCustomDataProvider.Threshold.TokenName))
            {
                var thresholdColumn = ctx.AddFieldNumeric(BestmixToken.Field_Threshold, x => x.VisualThreshold, true, thresholdDecimals)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterRow>(x => x.IsReadOnly)
                    .WithIsDynamic(dynamicColumns);
                thresholdColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, ConfigurationCustomDataProvider.Threshold.TokenName);
            }

            if (visibleCustomValues.Contains(ConfigurationCustomDataProvider.Capacity.TokenName))
            {
                var capacityColumn = ctx.AddFieldNumeric(BestmixToken.Field_Capacity, x => x.VisualCapacity, true, thresholdDecimals)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterRow>(x => x.IsReadOnly)
                    .WithIsDynamic(dynamicColumns);
                capacityColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, ConfigurationCustomDataProvider.Capacity.TokenName);
            }

            if (visibleCustomValues.Contains(ConfigurationCustomDataProvider.RoundingFactor.TokenName))
            {
                var roundingColumn = ctx.AddFieldText(BestmixToken.Field_RoundingFactor, x => x.VisualRoundingFactor, true)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterRow>(x => x.IsReadOnly)
                    .WithIsDynamic(dynamicColumns);
                // Input mask: a sign or digit first, then any digits, dots or commas, so -0,5 and
                // 2.25 both pass.
                roundingColumn.RegexMask = @"[\+\-0-9][\.\,0-9]*";
                roundingColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, ConfigurationCustomDataProvider.RoundingFactor.TokenName);
            }

            if (visibleCustomValues.Contains(ConfigurationCustomDataProvider.Scale.TokenName))
            {
                var scaleColumn = ctx.AddFieldText(BestmixToken.Field_Scale, x => x.Scale, true)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterRow>(x => x.IsReadOnly)
                    .WithIsDynamic(dynamicColumns);
                scaleColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, ConfigurationCustomDataProvider.Scale.TokenName);
            }

            if (visibleCustomValues.Contains(ConfigurationCustomDataProvider.DosingOrder.TokenName))
            {
                var dosingOrder = ctx.AddFieldNumericInt(BestmixToken.Field_DosingOrder, x => x.DosingOrder, true)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterRow>(x => x.IsReadOnly)
                    .WithIsDynamic(dynamicColumns);
                dosingOrder.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, ConfigurationCustomDataProvider.DosingOrder.TokenName);
            }

            if (visibleCustomValues.Contains(ConfigurationCustomDataProvider.DosingPlace.TokenName))
            {
                // Dosing place is a lookup over the given dosingPlaces, and its change callback is
                // passed in directly instead of through OnGridCellsUserEdited. Clearing via the
                // clear button gives a null place, which is reported and stored as a null id.
                ctx.AddFieldForeignKeyLookup(viewModel, BestmixDomainType.DosingPlace.TranslateToken,
                        x => x.DosingPlace, dosingPlaces, async (row, dosingPlace) =>
                        {
                            // The handler is awaited before DosingPlaceId is set, so the row keeps
                            // its old id until the handler completes, and an exception from the
                            // handler leaves the id unchanged.
                            await onGridCellsUserEdited(new List<RowCellValue> { new RowCellValue(row, dosingPlace?.Id) }, ConfigurationCustomDataProvider.DosingPlace.TokenName);
                            row.DosingPlaceId = dosingPlace?.Id;
                        }, false)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterRow>(x => x.IsReadOnly)
                    .WithIsDynamic(dynamicColumns)
                    .WithShowClearButton(true);
            }

            if (visibleCustomValues.Contains(ConfigurationCustomDataProvider.Bin.TokenName))
            {
                var binColumn = ctx.AddFieldNumericInt(BestmixToken.Field_Bin, x => x.Bin, true)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterRow>(x => x.IsReadOnly)
                    .WithIsDynamic(dynamicColumns);
                binColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, ConfigurationCustomDataProvider.Bin.TokenName);
            }
        }

        #endregion

        #region Ingredient pricelists

        /// <summary>
        /// Adds a band for each price entry of firstRow, with a price column and, when
        /// showFixedCostColumn is true, a fixed-cost column. Both columns pass the entry index to
        /// their edit handlers, and the index plus the band title to their replace-values handlers.
        /// Price cell colours come entirely from the caller's decorator, and the fixed-cost column
        /// has none. A null firstRow adds nothing.
        /// </summary>
        public static void AddOverlayFieldsForIngredientPricelistGridContext(NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> ctx, BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow firstRow, Func<List<RowCellValue>, int, Task> onGridCellUserEdited, Func<System.Collections.IList, int, string, Task> onReplacePriceValue, bool showFixedCostColumn, Func<List<RowCellValue>, int, Task> onFixedCostUserEdited, Func<System.Collections.IList, int, string, Task> onReplaceFixedCostValue, Func<PriceVisualValue, NorrorelGridCellDecoration> decorator, int priceValuesDecimals)
        {
            if (firstRow == null)
            {
                return;
            }

            for (var i = 0; i < firstRow.VisualValues.Count; i++)
            {
                // Copy of i for the closures. overlayValueName is declared inside the loop, so
                // each closure also keeps its own title.
                var counter = i;
                string overlayValueName = "";
                if (firstRow.VisualValues[i].CustomerId != -1)
                {
                    overlayValueName = firstRow.VisualValues[i].Customer.Code + " - " + firstRow.VisualValues[i].Customer.DescriptionOrNoDescription;
                }
                else if (firstRow.VisualValues[i].SiteId != -1)
                {
                    overlayValueName = firstRow.VisualValues[i].Site.Code + " - " + firstRow.VisualValues[i].Site.DescriptionOrNoDescription;
                }

                // The band's user-setting key combines CustomerId and SiteId, unlike the nutrient
                // bands, which are keyed by OverlayEntityId.
                var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(overlayValueName)).WithHasDynamicUserSetting(firstRow.VisualValues[i].CustomerId, firstRow.VisualValues[i].SiteId);
                ctx.GridBands.Add(band);

                var priceOnProductColumn = ctx.AddFieldNumeric(
                    BestmixToken.Field_Price,
                    x => x.VisualValues[counter].VisualValue.Value,
                    true,
                    priceValuesDecimals)
                    .WithDynamicIsReadonly<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(x => x.VisualValues[counter].IsReadonly)
                    .WithDecorator<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(x => decorator(x.CurrentRow.VisualValues[counter].VisualValue), x => x.VisualValues[counter].VisualValue.OverlayMode)
                    .WithIsSortable(false)
                    .WithHasDynamicUserSetting(band.SerializationName, (string)BestmixToken.Field_Price);
                // Column-wide value replacement receives the affected items, this entry's index
                // and its band title.
                priceOnProductColumn.OnColumnReplaceValues = x => onReplacePriceValue(x, counter, overlayValueName);
                priceOnProductColumn.OnGridCellsUserEdited = x => onGridCellUserEdited(x, counter);
                priceOnProductColumn.Band = band;
                if (showFixedCostColumn)
                {
                    var fixedCostOnProductColumn = ctx.AddFieldNumeric(
                        BestmixToken.Field_FixedCost,
                        x => x.VisualValues[counter].VisualValue.FixedCostValue,
                        true,
                        priceValuesDecimals)
                        .WithDynamicIsReadonly<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(x => x.VisualValues[counter].IsReadonly)
                        .WithIsSortable(false)
                        .WithHasDynamicUserSetting(band.SerializationName, (string)BestmixToken.Field_FixedCost);
                    fixedCostOnProductColumn.OnColumnReplaceValues = x => onReplaceFixedCostValue(x, counter, overlayValueName);
                    fixedCostOnProductColumn.OnGridCellsUserEdited = x => onFixedCostUserEdited(x, counter);
                    fixedCostOnProductColumn.Band = band;
                }
            }
        }

        /// <summary>
        /// Pivots price base rows into one row per ingredient and pricelist, with one entry per
        /// customer/site pair, reusing existing rows and entries in the same way as
        /// CalculateNutrientRows. New rows take currency and price weight unit from the first base
        /// row. No change notification is raised here.
        /// </summary>
        public static void CalculateIngredientPricelistRows(List<int> ingredientIds, List<ListIngredientPricelist> ingredientPricelists, List<BatchProcessingIngredientPricelistPricesBaseRow> baseProcessingRows, List<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> ingredientPricelistProcessingRows)
        {
            foreach (var ingredientId in ingredientIds)
            {
                foreach (var ingredientPricelist in ingredientPricelists)
                {
                    var ingredientPricelistBaseRows = baseProcessingRows.Where(x => x.IngredientId == ingredientId && x.IngredientPricelistId == ingredientPricelist.Id).ToList();
                    var ingredientPricelistDataRow = ingredientPricelistProcessingRows.FirstOrDefault(x => x.IngredientId == ingredientId && x.IngredientPricelistId == ingredientPricelist.Id);

                    if (ingredientPricelistDataRow == null)
                    {
                        var firstRow = ingredientPricelistBaseRows.FirstOrDefault();
                        if (firstRow == null)
                        {
                            continue;
                        }

                        ingredientPricelistDataRow = new BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow
                        {
                            IngredientId = firstRow.IngredientId,
                            IngredientPricelistId = firstRow.IngredientPricelistId,
                            CurrencyId = firstRow.CurrencyId,
                            PriceWeightUnitId = firstRow.PriceWeightUnitId
                        };
                        ingredientPricelistProcessingRows.Add(ingredientPricelistDataRow);
                    }

                    foreach (var ingredientPricelistBaseRow in ingredientPricelistBaseRows)
                    {
                        // Matched on the CustomerId and SiteId pair. An existing entry's
                        // VisualValue is overwritten in place, and its IsReadonly is kept.
                        var overlayRow = ingredientPricelistDataRow.VisualValues.FirstOrDefault(x => x.CustomerId == ingredientPricelistBaseRow.CustomerId && x.SiteId == ingredientPricelistBaseRow.SiteId);
                        if (overlayRow == null)
                        {
                            ingredientPricelistDataRow.VisualValues.Add(new OverlayPriceVisualValue
                            {
                                CustomerId = ingredientPricelistBaseRow.CustomerId,
                                SiteId = ingredientPricelistBaseRow.SiteId,
                                IsReadonly = ingredientPricelistBaseRow.IsReadonly,
                                VisualValue = ingredientPricelistBaseRow.VisualValue
                            });
                        }
                        else
                        {
                            overlayRow.VisualValue.OverwriteFrom(ingredientPricelistBaseRow.VisualValue);
                        }
                    }
                }
            }
        }

        #endregion

        #region Ingredient Parameters

        /// <summary>
        /// Lays out the ingredient parameter grid: label columns describing the parameter, the
        /// field-list flag, unit and unit type, then one value column whose editor follows each
        /// row's data type. Extended description starts hidden.
        /// </summary>
        public static void AddParameterFieldsForIngredientsGridContext(NorrorelGridContext<BatchProcessingIngredientParameterRow> context, Func<RowCellValue, Task> onGridCellUserEdited, ControlUserSetting settingForListValuesGridToUse, ControlUserSetting settingForListValuesLookupToUse)
        {
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Parameter.Folder.DisplayValue);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Parameter.DataType.TranslateToken.TokenTranslatedValue);
            context.AddFieldCheckBox(BestmixToken.Field_FieldList, x => x.Parameter.IsFieldList, false);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_UnitType, x => x.Unit.DomainSubType.DisplayValue);

            // Editor kind, list choices and decimals are read per row, so one column can show
            // numbers, text or list values. Single-cell edits go to onGridCellUserEdited, and
            // sorting on this column is turned off.
            context.AddFieldVariableType("paramvalue", NorrorelTranslateToken.Field_Value, x => x.VisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, onGridCellUserEdited, null,
                settingForListValuesGrid: settingForListValuesGridToUse, settingForListValuesLookup: settingForListValuesLookupToUse).IsSortable = false;
        }

        #endregion

        #region Ingredient Availability

        /// <summary>
        /// Adds one check-box column per site, in list order, each bound to the matching position
        /// in the row's Values. The header check box reports its state with the site id, and cell
        /// edits report the site id too.
        /// </summary>
        public static void AddAvailabilityFieldsProductionParameterGridContext(NorrorelGridContext<BatchProcessingProductionParameterPerProductionParameterRow> ctx, Func<List<RowCellValue>, int, Task> onGridCellsUserEdited, Func<bool, int, Task> SiteSelectorForAll, List<ListSite> sites, System.Linq.Expressions.Expression<Func<bool>> isVisible)
        {
            var tempCounter = 0;
            foreach (var site in sites)
            {
                // Per-site copy of the counter: tempCounter is one variable, incremented after
                // each column, so the bindings capture index instead. Example: with three sites,
                // the columns read Values[0], Values[1] and Values[2].
                var index = tempCounter;
                var availabilityColumn = ctx.AddFieldCheckBox(NorrorelTranslateToken.FromText(site.DisplayValue), x => x.Values[index].VisualValue, true)
                    .WithIsDynamic(true)
                    .WithShowHeaderCheckBox(true)
                    .WithHeaderCheckboxChanged(x => SiteSelectorForAll(x, site.Id))
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(isVisible)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterPerProductionParameterRow>(x => x.Values[index].IsReadOnly);
                // site is the foreach variable, which is fresh on each iteration, so each closure
                // reports its own site id.
                availabilityColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, site.Id);
                tempCounter++;
            }
        }

        #endregion

        #region Dosing places

        /// <summary>
        /// Adds one dosing-place lookup column per site, headed by the site's display text. It
        /// rebuilds siteTokenToId so the caller can map a column's header token back to its site
        /// id. Edits arrive through OnGridCellsUserEdited with the site id, and the lookup's own
        /// change callback is null.
        /// </summary>
        public static void AddDosingPlaceFieldsProductionParameterGridContext(NorrorelGridContext<BatchProcessingProductionParameterPerProductionParameterRow> ctx, Func<List<RowCellValue>, int, Task> onGridCellsUserEdited, List<ListSite> sites, Dictionary<NorrorelTranslateToken, int> siteTokenToId, INorrorelViewModel viewModel, IList<ListDosingPlace> dosingPlaces, System.Linq.Expressions.Expression<Func<bool>> isVisible)
        {
            var tempCounter = 0;
            // Cleared first so the map holds only the current sites. Dictionary.Add throws if two
            // sites produce equal tokens.
            siteTokenToId.Clear();
            foreach (var site in sites)
            {
                var siteTranslateToken = NorrorelTranslateToken.FromText(site.DisplayValue);
                siteTokenToId.Add(siteTranslateToken, site.Id);
                var dosingPlaceColumn = ctx.AddFieldForeignKeyLookup(viewModel, siteTranslateToken, x => (ListDosingPlace)x.Values[tempCounter].VisualValue, dosingPlaces, null, false)
                    .WithAllowMoving(false)
                    .WithIsDynamic(true)
                    .WithShowClearButton(true)
                    .WithDynamicIsVisible(isVisible)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterPerProductionParameterRow>(x => x.Values[tempCounter].IsReadOnly);
                dosingPlaceColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, site.Id);
                tempCounter++;
            }
        }

        #endregion

        #region Threshold values

        /// <summary>
        /// Adds one numeric threshold column per site with thresholdDecimals decimals, defaulting
        /// to 2; each column's edits report its site id.
        /// </summary>
        public static void AddThresholdFieldsProductionParameterGridContext(NorrorelGridContext<BatchProcessingProductionParameterPerProductionParameterRow> ctx, Func<List<RowCellValue>, int, Task> onGridCellsUserEdited, List<ListSite> sites, System.Linq.Expressions.Expression<Func<bool>> isVisible, int thresholdDecimals = 2)
        {
            var tempCounter = 0;
            foreach (var site in sites)
            {
                var thresholdColumn = ctx.AddFieldNumeric(NorrorelTranslateToken.FromText(site.DisplayValue), x => x.Values[tempCounter].VisualValue, true, thresholdDecimals)
                    .WithIsDynamic(true)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(isVisible)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterPerProductionParameterRow>(x => x.Values[tempCounter].IsReadOnly);
                thresholdColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, site.Id);
                tempCounter++;
            }
        }

        #endregion

        #region Text values

        /// <summary>
        /// Adds one text column per site. The input pattern is read from each row's RegEx, so rows
        /// can enforce different formats. Edits report the site id.
        /// </summary>
        public static void AddTextFieldsProductionParameterGridContext(NorrorelGridContext<BatchProcessingProductionParameterPerProductionParameterRow> ctx, Func<List<RowCellValue>, int, Task> onGridCellsUserEdited, List<ListSite> sites, System.Linq.Expressions.Expression<Func<bool>> isVisible)
        {
            var tempCounter = 0;
            foreach (var site in sites)
            {
                var textValueColumn = ctx.AddFieldText(NorrorelTranslateToken.FromText(site.DisplayValue), x => x.Values[tempCounter].VisualValue, true)
                    .WithIsDynamic(true)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(isVisible)
                    .WithDynamicRegExBindingPath<BatchProcessingProductionParameterPerProductionParameterRow>(x => x.RegEx)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterPerProductionParameterRow>(x => x.Values[tempCounter].IsReadOnly);
                textValueColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, site.Id);
                tempCounter++;
            }
        }

        #endregion

        #region Numeric Int values

        /// <summary>
        /// Adds one integer column per site; each column's edits report its site id.
        /// </summary>
        public static void AddNumericIntFieldsProductionParameterGridContext(NorrorelGridContext<BatchProcessingProductionParameterPerProductionParameterRow> ctx, Func<List<RowCellValue>, int, Task> onGridCellsUserEdited, List<ListSite> sites, System.Linq.Expressions.Expression<Func<bool>> isVisible)
        {
            var tempCounter = 0;
            foreach (var site in sites)
            {
                var numericIntValueColumn = ctx.AddFieldNumericInt(NorrorelTranslateToken.FromText(site.DisplayValue), x => x.Values[tempCounter].VisualValue, true)
                    .WithIsDynamic(true)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(isVisible)
                    .WithDynamicIsReadonly<BatchProcessingProductionParameterPerProductionParameterRow>(x => x.Values[tempCounter].IsReadOnly);
                numericIntValueColumn.OnGridCellsUserEdited = x => onGridCellsUserEdited(x, site.Id);
                tempCounter++;
            }
        }

        #endregion

        #region Recipe Parameters

        /// <summary>
        /// Lays out the recipe parameter grid in two bands: descriptive label columns on the first
        /// band, then value, target, minimum and maximum on a result band, with a band separator
        /// turned on. Whether each result column is editable follows a function permission. Minimum
        /// and maximum are also read-only for rows that are neither numeric nor price parameters.
        /// </summary>
        public static void AddParameterFieldsForRecipesGridContext(NorrorelGridContext<BatchProcessingRecipeParameterRow> context, Func<RowCellValue, Task> onGridCellUserEdited, Func<RowCellValue, string, NorrorelGridCellDecoration> parameterRestrictionsDecorator, ControlUserSetting settingForListValuesGridToUse, ControlUserSetting settingForListValuesLookupToUse, PermissionSet permissions)
        {
            // Both bands have empty titles and cannot be moved.
            var codeBand = new NorrorelGridBand(NorrorelTranslateToken.Empty) { AllowMoving = false };
            var resultBand = new NorrorelGridBand(NorrorelTranslateToken.Empty) { AllowMoving = false };
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Parameter.Folder.DisplayValue);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.VisualDataTypeName);
            context.AddFieldCheckBox(BestmixToken.Field_FieldList, x => x.Parameter.IsFieldList, false);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_UnitType, x => x.Unit.DomainSubType.DisplayValue);

            // The first fields of the grid always belong to the first band.
            context.GridFields.ForEach(x => x.Band = codeBand);
            context.GridBands.Add(codeBand);
            context.AddBandSeparator = true;

            // Handed alike to the value, minimum and maximum decorators, each of which also passes
            // the name of the property it colours.
            System.Linq.Expressions.Expression<Func<BatchProcessingRecipeParameterRow, object>>[] allColumns = { x => x.VisualValue, x => x.MinimumVisualValue, x => x.MaximumVisualValue, x => x.IsFrameworkValueOverwritten };

            // The decorator receives the cell plus the name of the property it shows, so one
            // caller function can colour value, minimum and maximum differently.
            context.AddFieldVariableType("paramvalue", NorrorelTranslateToken.Field_Value, x => x.VisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, onGridCellUserEdited, null,
                settingForListValuesGrid: settingForListValuesGridToUse,
                settingForListValuesLookup: settingForListValuesLookupToUse)
                .WithDecorator(x => parameterRestrictionsDecorator(x, nameof(BatchProcessingRecipeParameterRow.VisualValue)), allColumns)
                .WithIsEditable(permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterValues, false))
                .WithBand(resultBand);

            // The target column has no restriction decorator, and no read-only rule besides its
            // permission.
            context.AddFieldVariableType("paramtarget", BestmixToken.Field_Target, x => x.TargetVisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, onGridCellUserEdited, null,
                settingForListValuesGrid: settingForListValuesGridToUse,
                settingForListValuesLookup: settingForListValuesLookupToUse)
                .WithIsEditable(permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterTargets, false))
                .WithBand(resultBand);

            context.AddFieldVariableType("paramminimum", BestmixToken.Field_Minimum, x => x.MinimumVisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, onGridCellUserEdited, null,
                settingForListValuesGrid: settingForListValuesGridToUse,
                settingForListValuesLookup: settingForListValuesLookupToUse)
                .WithDynamicIsReadonly<BatchProcessingRecipeParameterRow>(x => x.IsNotNumericAndNotPriceParameter)
                .WithDecorator(x => parameterRestrictionsDecorator(x, nameof(BatchProcessingRecipeParameterRow.MinimumVisualValue)), allColumns)
                .WithIsEditable(permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterMinMax, false))
                .WithBand(resultBand);

            context.AddFieldVariableType("parammaximum", BestmixToken.Field_Maximum, x => x.MaximumVisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, onGridCellUserEdited, null,
                settingForListValuesGrid: settingForListValuesGridToUse,
                settingForListValuesLookup: settingForListValuesLookupToUse)
                .WithDynamicIsReadonly<BatchProcessingRecipeParameterRow>(x => x.IsNotNumericAndNotPriceParameter)
                .WithDecorator(x => parameterRestrictionsDecorator(x, nameof(BatchProcessingRecipeParameterRow.MaximumVisualValue)), allColumns)
                .WithIsEditable(permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterMinMax, false))
                .WithBand(resultBand);

            // The result band is registered after its columns, so it follows the code band in
            // GridBands.
            context.GridBands.Add(resultBand);
        }

        #endregion
    }
}
