/*
 * Loads, edits and saves per-customer price overlays for the ingredients of one ingredient
 * pricelist, shaped as grid rows. LoadDataRowsForSingleCustomerPrices fetches the stored overlays
 * through an API function and builds one row for each readable ingredient whose CustomerId is -1.
 * It then fills in missing overlays, applies inheritance, sets a shared conversion factor and
 * marks each overlay read-only or editable. ValueEdited and ValueDecorating serve the grid while
 * the user edits. SaveChanges sends only the changed overlays and then updates the persisted-value
 * markers on every overlay.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Security;
using Bestmix.Business.Helpers.IngredientPricelistOverlays;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientPricelistOverlayPrices
{

    public class IngredientPricelistCustomerOverlayPricesHelper
    {
        /// <summary>
        /// Supplies the context, the list-object cache, the permissions and the API function
        /// execution that every method here relies on.
        /// </summary>
        private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
        /// <summary>
        /// Built once in the constructor; each later conversion-factor calculation reuses it.
        /// </summary>
        private readonly UnitConverterPrice _priceConverter;
        /// <summary>
        /// Created once from the context and reused for the price weight unit of every row.
        /// </summary>
        private readonly WorkingDataSet _workingDataSet;

        public IngredientPricelistCustomerOverlayPricesHelper(BestmixSharedBusinessServices bestmixSharedBusinessServices)
        {
            _bestmixSharedBusinessServices = bestmixSharedBusinessServices;
            // CurrencyId and PriceWeightUnitId must have values here, because reading .Value on an
            // empty nullable throws.
            _workingDataSet = new WorkingDataSet(_bestmixSharedBusinessServices.Context);
            var units = _bestmixSharedBusinessServices.ListObjectCache.Get<ListUnit>();
            _priceConverter = new UnitConverterPrice(units, _workingDataSet.CurrencyId.Value, _workingDataSet.PriceWeightUnitId.Value);
        }

        /// <summary>
        /// Loads stored overlays for one pricelist and customer and builds one row for each
        /// readable ingredient with CustomerId -1, including ingredients that have no stored
        /// overlays.
        /// </summary>
        public async Task<List<CustomerPriceOverlayIngredientRow>> LoadDataRowsForSingleCustomerPrices(int customerId,
                                                                                                       IngredientPricelist ingredientPricelist,
                                                                                                       int currencyId)
        {
            var ingredientRows = new List<CustomerPriceOverlayIngredientRow>();

            // Limits the fetch to exactly one pricelist and one customer.
            var arg = new GetIngredientPricelistCustomerOverlayPricesDataArg
            {
                IngredientPriceListIds = new List<int> {ingredientPricelist.Id},
                CustomerIds = new List<int> {customerId}
            };

            var function = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetIngredientPricelistCustomerOverlayPricesData,
                                                                                new IngredientPricelist(),
                                                                                new FunctionArgument().WithJsonObject(arg));
            // Indexes the fetched overlays by ingredient; ToDictionary throws if two entries share
            // an IngredientId.
            var fetchedPricesFromDb = function.Result.Json.FromJson<List<IngredientPricelistCustomerOverlays>>()
                                              .ToDictionary(x => x.IngredientId);

            // Get ingredients

            var allIngredients = this._bestmixSharedBusinessServices.ListObjectCache.Get<ListIngredient>()
                                    .Where(i => i.CustomerId == -1 && i.HasReadPermission)
                                    .ToList();

            // Computed once before the loop, so every overlay of every row gets the same factor.
            var conversionFactor = CalculateConversionFactor(ingredientPricelist, currencyId);
            foreach (var ingredient in allIngredients)
            {
                var row = new CustomerPriceOverlayIngredientRow
                {
                    IngredientId = ingredient.Id,
                    CurrencyId = currencyId,
                    PriceWeightUnitId = _workingDataSet.PriceWeightUnitId.Value
                };
                // Ingredients that have no stored entry get a new
                // IngredientPricelistCustomerOverlays for this pricelist and ingredient, so they
                // still produce a row.
                if (!fetchedPricesFromDb.TryGetValue(ingredient.Id, out var pricelistOverlaysFromDb))
                {
                    pricelistOverlaysFromDb = new IngredientPricelistCustomerOverlays(ingredientPricelist.Id, ingredient.Id);
                }
                // BaseValue, OriginalPersistedValue and CurrentPersistedValue all start at the
                // stored value, giving later edits and saves a common starting point.
                row.OverlaysByCustomerId = pricelistOverlaysFromDb.Overlays.Select(x => new CustomerPriceOverlayValue
                                                                  {
                                                                      CustomerId = x.CustomerId,
                                                                      BaseValue = x.Value,
                                                                      OriginalPersistedValue = x.Value,
                                                                      CurrentPersistedValue = x.Value
                                            })
                                            .ToDictionary(x => x.CustomerId);

                // Add missing overlays for the customers
                CustomerOverlayPricesCalculator.AddMissingOverlays(row.OverlaysByCustomerId, customerId);

                // Set the inherited prices
                CustomerOverlayPricesCalculator.ApplyOverlayInheritance(row.OverlaysByCustomerId);

                // An overlay is editable only when it belongs to the selected customer and the
                // user holds Update permission on it; every other overlay, including inherited
                // ones, is read-only.
                foreach (var overlay in row.OverlaysByCustomerId.Values)
                {
                    overlay.ConversionFactor = conversionFactor;

                    var hasEditPermission = overlay.CustomerId == customerId &&
                                         HasUpdatePermissionForCustomerOverlay(overlay.CustomerId, ingredientPricelist.Id);

                    overlay.IsReadonly = !hasEditPermission;
                }

                ingredientRows.Add(row);
            }

            return ingredientRows;
        }

        /// <summary>
        /// Checks data permission against a throwaway overlay with SiteId -1, built only so the
        /// permission check has an object to test.
        /// </summary>
        public bool HasUpdatePermissionForCustomerOverlay(int customerId, int ingredientPricelistId)
        {
            var permissions = this._bestmixSharedBusinessServices.Context.Permissions;
            var overlay = new IngredientPricelistCustomerOverlay
            {
                IngredientPricelistId = ingredientPricelistId,
                SiteId = -1,
                CustomerId = customerId
            };

            return permissions.HasDataPermission(overlay,
                                                 EntityPermission.Update);
        }

        /// <summary>
        /// Converting the value 1 from the base system gives the multiplier for one base unit in
        /// the pricelist and currency; the result can be null.
        /// </summary>
        public double? CalculateConversionFactor(IngredientPricelist ingredientPricelist, int? currencyId)
        {
            return this._priceConverter.ConvertValueFromBaseToUnitSystem(1, ingredientPricelist, currencyId);
        }

        public void ApplyOverlayInheritance(Dictionary<int, CustomerPriceOverlayValue> overlaysByCustomerId)
        {
            CustomerOverlayPricesCalculator.ApplyOverlayInheritance(overlaysByCustomerId);
        }

        /// <summary>
        /// Colors a cell yellow only when it is not the base row (CustomerId -1), it has a
        /// BaseValue, and that value is not inherited. For example, customer 7 with its own value
        /// 3.2 is yellow, while the same value inherited from another customer is not decorated.
        /// </summary>
        public NorrorelGridCellDecoration ValueDecorating(CustomerPriceOverlayValue overlay)
        {
            var dec = new NorrorelGridCellDecoration();

            // Dont decorate base row (customer with customerId = -1)
            if (overlay.CustomerId == -1)
                return dec;

            if (overlay.BaseValue.HasValue)
            {
                if (!overlay.InheritedFromCustomerId.HasValue)
                {
                    dec.BackgroundColor = BestmixColor.GridCellColorYellow;
                }
            }

            return dec;
        }

        /// <summary>
        /// The cast needs the grid row to be a CustomerPriceOverlayIngredientRow, and the indexer
        /// throws if customerId is not a key in OverlaysByCustomerId.
        /// </summary>
        public Task ValueEdited(RowCellValue rowCellValue, int customerId)
        {
            var editedIngredientRow = (CustomerPriceOverlayIngredientRow)rowCellValue.CurrentRow;

            // When we replace the base price to customer
            editedIngredientRow.OverlaysByCustomerId[customerId]
                               .ReplacePriceValue(NorrorelReplaceDialogOption.ReplaceWith.Name, rowCellValue.CellValue as double?);

            // Then we need to reset inherit all higher customer prices
            ApplyOverlayInheritance(editedIngredientRow.OverlaysByCustomerId);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends one IngredientPricelistCustomerOverlays entry for each changed row, holding only
        /// that row's changed overlays, in a single API call.
        /// </summary>
        public async Task SaveChanges(List<CustomerPriceOverlayIngredientRow> rows, int ingredientPricelistId)
        {
            var arg = new ExecuteIngredientPricelistCustomerOverlayPricesArg
            {
                ChangedIngredients = new List<IngredientPricelistCustomerOverlays>()
            };

            // Rows without changes are left out of the request entirely.
            foreach (var row in rows.Where(x => x.HasChanges))
            {
                var changedIngredient = new IngredientPricelistCustomerOverlays
                                        {
                                            IngredientId = row.IngredientId,
                                            IngredientPricelistId = ingredientPricelistId
                                        };
                foreach (var customerOverlay in row.OverlaysByCustomerId.Values.Where(x => x.HasChanges))
                {
                    // The overlay's BaseValue is sent as the new value; a null BaseValue is passed
                    // on as null.
                    changedIngredient.Overlays.Add(new CustomerPriceOverlay(customerOverlay.CustomerId, customerOverlay.BaseValue));
                }

                arg.ChangedIngredients.Add(changedIngredient);
            }

            // The marker update below runs only after this awaited call completes; if the call
            // throws, no markers are updated.
            await this._bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.ExecuteIngredientPricelistCustomerOverlayPrices,
                new IngredientPricelist(),
                new FunctionArgument().WithJsonObject(arg));

            // Update current value that we can toggle in correct order
            foreach (var row in rows)
            {
                foreach (var overlay in row.OverlaysByCustomerId.Values)
                {
                    // Runs for every overlay of every row, not only the changed ones, so the
                    // original marker matches the current persisted value after the save.
                    overlay.OriginalPersistedValue = overlay.CurrentPersistedValue;
                }
            }
        }
    }
}
