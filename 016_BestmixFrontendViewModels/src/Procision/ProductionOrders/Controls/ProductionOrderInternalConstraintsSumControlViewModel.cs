/*
 * Displays a production order's main-sum internal material constraints in a grid. It follows the
 * same sequence as the ratio control. Initialization creates the grid context and then an empty
 * row collection. A refresh first awaits the controller's composition sync, fetches the MainSum
 * rows, stamps units and decimals on them, and swaps them into the existing collection. The grid
 * has seven fixed composition columns followed by one column for each MainSum constraint found on
 * the entity when the context is built.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    /// <summary>
    ///Class to hold the logic for the ProductionOrderInternalConstraintsSumControlViewModel
    /// Implements the <see cref="Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ProductionOrderInternalConstraintsControlViewModelBase" />
    /// </summary>
    /// <seealso cref="Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ProductionOrderInternalConstraintsControlViewModelBase" />
    /// <seealso cref="ProductionOrderInternalConstraintsControlViewModelBase" />
    /// <seealso cref="Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ProductionOrderInternalConstraintsControlViewModelBase" />
    public sealed class ProductionOrderInternalConstraintsSumControlViewModel : ProductionOrderInternalConstraintsControlViewModelBase
    {
        #region private fields

        /// <summary>
        /// Rows shown by the sum grid; assigned once in OnInitialized and afterwards kept as the
        /// same instance, with its contents replaced on each refresh.
        /// </summary>
        private InternalMaterialConstraintRowCollection _internalMaterialSumConstraintsRows;

        /// <summary>
        /// Replaced as a whole on each RebuildGridContext, never patched column by column.
        /// </summary>
        private NorrorelGridContext<InternalMaterialConstraintRow> _internalMaterialSumConstraintsContext;
        #endregion

        #region construction and deconstruction
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductionOrderInternalConstraintsSumControlViewModel" /> class.
        /// </summary>
        /// <param name="productionOrder">The production order.</param>
        /// <param name="internalConstraintsController">The internal constraints controller.</param>
        public ProductionOrderInternalConstraintsSumControlViewModel(ProductionOrder productionOrder, ProductionOrderInternalConstraintsController internalConstraintsController)
            : base(productionOrder, internalConstraintsController)
        {

        }


        #endregion

        #region properties
        /// <summary>
        /// Navigation caption token, distinct from the ratio control's token.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ExtraConstraintsSum;

        /// <summary>
        /// Gets or sets the internal material sum constraints rows.
        /// </summary>
        /// <value>
        /// The internal material sum constraints rows.
        /// </value>
        public InternalMaterialConstraintRowCollection InternalMaterialSumConstraintsRows
        {
            get => _internalMaterialSumConstraintsRows;
            private set => SetProperty(ref _internalMaterialSumConstraintsRows, value);
        }

        /// <summary>
        /// Gets or sets the internal material sum constraints context.
        /// </summary>
        /// <value>
        /// The internal material sum constraints context.
        /// </value>
        public NorrorelGridContext<InternalMaterialConstraintRow> InternalMaterialSumConstraintsContext
        {
            get => _internalMaterialSumConstraintsContext;
            private set => SetProperty(ref _internalMaterialSumConstraintsContext, value);
        }



        /// <summary>
        /// Gets the user setting key.
        /// </summary>
        /// <value>
        /// The user setting key.
        /// </value>
        public NorrorelUserSettingKey InternalConstraintSumGridSettingKey
        {
            get
            {
                // Derived on each read from the sum-grid setting key and the order's TemplateId;
                // it is a different base key from the ratio grid's.
                return ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Edit_InternalSumGrid, Entity.TemplateId);
            }
        }


        #endregion

        #region implementation
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Context first, rows second: the context's DynamicItems lambda does not touch the row
            // property until the grid pulls items.
            RebuildGridContext();
            // Created here because InitializeMaterialSumConstraints calls Clear on it and would
            // fail if RebuildConstraintRows ran before initialization.
            InternalMaterialSumConstraintsRows = [];
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
        }

        protected override void RebuildGridContext()
        {
            // Rebuilding picks up MainSum constraints that were added to or removed from the
            // entity since the last build.
            InternalMaterialSumConstraintsContext = CreateInternalMaterialSumConstraintContext();
        }

        protected override async Task RebuildConstraintRows()
        {
            // Awaited to completion before the rows are requested.
            await ConstraintsController.EnsureSyncedCompositionState();
            InternalMaterialConstraintRowCollection sumRows =
                await ConstraintsController.GetInternalConstraintRows(BestmixInternalMaterialConstraintType.MainSum.Name);
            InitializeMaterialSumConstraints(sumRows);
        }


        /// <summary>
        /// Stamps each row and then moves it into the bound collection. Because Clear plus AddRange
        /// is used rather than reassignment, the grid keeps the same list object.
        /// </summary>
        private void InitializeMaterialSumConstraints(InternalMaterialConstraintRowCollection internalMaterialConstraintRows)
        {
            internalMaterialConstraintRows.ForEach(row =>
            {
                row.CompositionWeightUnitDescription = ConstraintsController.CompositionWeightUnitDescription;
                // Decimal precision depends on the row: a cost-unit row uses PriceValuesDecimals
                // and any other row uses CompositionDecimals.
                row.NumberOfDecimals = row.TokenName == BestmixToken.Field_CostUnit.Name ? PriceValuesDecimals : CompositionDecimals;
            });
            //alles verwijderen
            InternalMaterialSumConstraintsRows.Clear();
            // alle rijen toevoegen
            InternalMaterialSumConstraintsRows.AddRange(internalMaterialConstraintRows);

            // Called last, with the same row objects that were just added to the grid.
            ConstraintsController.MapConstraintsToDomainKey(internalMaterialConstraintRows);

        }

        /// <summary>
        /// Creates the internal material sum constraint context.
        /// </summary>
        private NorrorelGridContext<InternalMaterialConstraintRow> CreateInternalMaterialSumConstraintContext()
        {
            var context = new NorrorelGridContext<InternalMaterialConstraintRow>
            {
                ShowAutoFilterRow = false
            };

            context.CustomSortHandler = new BestmixFixedItemsSortHandler();
            // we gebruiken de velden van de ProductionOrderMaterialComposition. 
            context.AddFieldImageLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Code, x => x.Code, y => y.Image);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Descr, x => x.Description);
            // Extended description column is defined but starts hidden.
            context.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescription).WithIsVisible(false);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Site, x => x.SiteDescription);
            context.AddFieldNumericInt(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Version, x => x.RecipeVersion, false).WithIsOneWayBinding(true);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, false, CompositionDecimals);
            // Percentage uses the CompositionDecimals value current at build time.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Percentage, x => x.VisualAmountPercentage, false, CompositionDecimals);

            // Only the standard fields exist at this point, so the per-constraint columns added
            // below are not marked fixed.
            context.GridFields.ForEach(x => x.IsFixed = true);

            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(InternalConstraintSumGridSettingKey);
            // Counter passed to each column call, beginning at 1; two MainSum constraints get 1
            // and 2, in list order.
            int extraCols = 1;
            foreach (var column in Entity.ProductionOrderInternalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainSum))
            {
                // Filtering on MainSum keeps ratio constraints out of this grid.
                ConstraintsController.SetInternalConstraintColumn(column, context, null, extraCols++);
            }

            // Evaluated lazily on every call, so it always yields the collection the property
            // holds at that moment.
            context.DynamicItems = () => InternalMaterialSumConstraintsRows;
            context.ShowFooter = false;
            return context;
        }
        #endregion
    }
}
