/*
 * Displays a production order's main-ratio internal material constraints in a grid. OnInitialized
 * builds the grid context and then an empty row collection; the overridden RebuildGridContext and
 * RebuildConstraintRows hooks later rebuild the columns and the rows. Rows come from the
 * constraints controller after its composition sync is awaited. Each row is given a unit label and
 * a decimal count, then put into the existing collection, so the grid's DynamicItems delegate
 * keeps reading the same list. Columns are seven standard composition fields plus one column per
 * MainRatio constraint on the entity.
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
    ///Class to hold the logic for the ProductionOrderInternalConstraintsRatioControlViewModel
    /// Implements the <see cref="Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ProductionOrderInternalConstraintsControlViewModelBase" />
    /// </summary>
    /// <seealso cref="Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ProductionOrderInternalConstraintsControlViewModelBase" />
    /// <seealso cref="ProductionOrderInternalConstraintsControlViewModelBase" />
    /// <seealso cref="Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ProductionOrderInternalConstraintsControlViewModelBase" />
    public sealed class ProductionOrderInternalConstraintsRatioControlViewModel : ProductionOrderInternalConstraintsControlViewModelBase
    {
        #region private fields

        /// <summary>
        /// Collection the grid reads through DynamicItems; it is created empty in OnInitialized,
        /// and the refresh path afterwards only clears and refills it.
        /// </summary>
        private InternalMaterialConstraintRowCollection _internalMaterialRatioConstraintsRows;

        private NorrorelGridContext<InternalMaterialConstraintRow> _internalMaterialRatioConstraintsContext;
        #endregion

        #region construction and deconstruction
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductionOrderInternalConstraintsRatioControlViewModel" /> class.
        /// </summary>
        /// <param name="productionOrder">The production order.</param>
        /// <param name="internalConstraintsController">The internal constraints controller.</param>
        public ProductionOrderInternalConstraintsRatioControlViewModel(ProductionOrder productionOrder, ProductionOrderInternalConstraintsController internalConstraintsController)
            : base(productionOrder, internalConstraintsController)
        {

        }

        #endregion

        #region properties

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ExtraConstraintsRatio;

        /// <summary>
        /// Gets or sets the internal material ratio constraints rows.
        /// </summary>
        /// <value>
        /// The internal material ratio constraints rows.
        /// </value>
        public InternalMaterialConstraintRowCollection InternalMaterialRatioConstraintsRows
        {
            get => _internalMaterialRatioConstraintsRows;
            private set => SetProperty(ref _internalMaterialRatioConstraintsRows, value);
        }

        /// <summary>
        /// Gets or sets the internal material ratio constraints context.
        /// </summary>
        /// <value>
        /// The internal material ratio constraints context.
        /// </value>
        public NorrorelGridContext<InternalMaterialConstraintRow> InternalMaterialRatioConstraintsContext
        {
            get => _internalMaterialRatioConstraintsContext;
            private set => SetProperty(ref _internalMaterialRatioConstraintsContext, value);
        }

        

        /// <summary>
        /// Gets the user setting key.
        /// </summary>
        /// <value>
        /// The user setting key.
        /// </value>
        public NorrorelUserSettingKey InternalConstraintRatioGridSettingKey
        {
            get
            {
                // Recomputed on every read by combining the fixed ratio-grid setting key with the
                // order's TemplateId.
                return ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Edit_InternalRatioGrid, Entity.TemplateId);
            }
        }


        #endregion

        #region implementation
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The context can be built before the collection exists because DynamicItems reads the
            // property only when the grid asks for items.
            RebuildGridContext();
            // Must exist before any RebuildConstraintRows call, since
            // InitializeMaterialRatioConstraints clears and refills this instance rather than
            // assigning a new one.
            InternalMaterialRatioConstraintsRows = [];
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
        }

        protected override void RebuildGridContext()
        {
            // A fresh context re-derives the constraint columns from
            // Entity.ProductionOrderInternalMaterialConstraints as they are at this moment.
            InternalMaterialRatioConstraintsContext = CreateInternalMaterialRatioConstraintContext();
        }


        protected override async Task RebuildConstraintRows()
        {
            await ConstraintsController.EnsureSyncedCompositionState();
            // Only rows of the MainRatio type are requested, identified by the type's Name string.
            InternalMaterialConstraintRowCollection ratioRows =
                await ConstraintsController.GetInternalConstraintRows(BestmixInternalMaterialConstraintType.MainRatio.Name);
            InitializeMaterialRatioConstraints(ratioRows);
        }




        /// <summary>
        /// Refills the existing collection in place, so the DynamicItems delegate and any bound
        /// view keep the same instance. An empty input leaves the grid with no rows.
        /// </summary>
        private void InitializeMaterialRatioConstraints(InternalMaterialConstraintRowCollection internalMaterialConstraintRows)
        {
            internalMaterialConstraintRows.ForEach(row =>
            {
                row.CompositionWeightUnitDescription = ConstraintsController.CompositionWeightUnitDescription;
                // A row whose TokenName matches the cost-unit token gets PriceValuesDecimals;
                // every other row, for example a percentage row, gets CompositionDecimals.
                row.NumberOfDecimals = row.TokenName == BestmixToken.Field_CostUnit.Name ? PriceValuesDecimals : CompositionDecimals;
            });
            //alles verwijderen
            InternalMaterialRatioConstraintsRows.Clear();
            // alle rijen toevoegen
            InternalMaterialRatioConstraintsRows.AddRange(internalMaterialConstraintRows);

            // Runs after the rows are stamped and added, so the controller maps the same objects
            // the grid now shows.
            ConstraintsController.MapConstraintsToDomainKey(internalMaterialConstraintRows);

        }

        /// <summary>
        /// Creates the internal material ratio constraint context.
        /// </summary>
        private NorrorelGridContext<InternalMaterialConstraintRow> CreateInternalMaterialRatioConstraintContext()
        {
            var context = new NorrorelGridContext<InternalMaterialConstraintRow>
            {
                ShowAutoFilterRow = false
            };

            context.CustomSortHandler = new BestmixFixedItemsSortHandler();
            // we gebruiken de velden van de ProductionOrderMaterialComposition. 
            context.AddFieldImageLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Code, x => x.Code, y => y.Image);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Descr, x => x.Description);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescription).WithIsVisible(false);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Site, x => x.SiteDescription);
            // One-way binding means an edited version in the grid is not written back to the row.
            context.AddFieldNumericInt(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Version, x => x.RecipeVersion, false).WithIsOneWayBinding(true);
            // CompositionDecimals is captured as a value when the context is built, so a later
            // change to it takes effect only after RebuildGridContext.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, false, CompositionDecimals);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Percentage, x => x.VisualAmountPercentage, false, CompositionDecimals);

            // Affects only the seven standard fields added above; the constraint columns are added
            // after this loop and are left unfixed.
            context.GridFields.ForEach(x => x.IsFixed = true);

            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(InternalConstraintRatioGridSettingKey);

            // Running column number that starts at 1 and is post-incremented: three MainRatio
            // constraints receive 1, 2 and 3 in the entity's list order.
            int extraCols = 1;
            foreach (var column in Entity.ProductionOrderInternalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainRatio))
            {
                // Constraints of other types are filtered out by the Where clause, so this grid
                // gets ratio columns only.
                ConstraintsController.SetInternalConstraintColumn(column, context, null, extraCols++);
            }

            // The lambda reads the property each time it is invoked, so it returns whichever
            // collection the property holds then.
            context.DynamicItems = () => InternalMaterialRatioConstraintsRows;
            context.ShowFooter = false;
            return context;
        }
        #endregion
    }
}
