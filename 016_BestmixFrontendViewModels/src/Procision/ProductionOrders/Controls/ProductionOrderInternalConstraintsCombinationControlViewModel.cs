/*
 * Shows a production order's combination (MainComb) internal material constraints in an editable
 * grid. The grid has fixed material columns plus one column per MainComb constraint, which the
 * constraints controller adds. OnInitialized builds the grid context and then creates an empty row
 * collection. RebuildConstraintRows fills that collection in place, and the grid reads it on
 * demand. An edited constraint cell is routed by row kind: material rows change combination
 * membership through the controller and refresh the materials-used count, while other rows write
 * minimum or maximum values.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    public sealed class ProductionOrderInternalConstraintsCombinationControlViewModel : ProductionOrderInternalConstraintsControlViewModelBase
    {
        /// <summary>
        /// Set only through the property setter, so replacing the collection raises a property
        /// change notification.
        /// </summary>
        private InternalMaterialConstraintRowCollection internalMaterialCombinationConstraintsRows;
        private NorrorelGridContext<InternalMaterialConstraintRow> internalMaterialCombinationConstraintsContext;

        public ProductionOrderInternalConstraintsCombinationControlViewModel(ProductionOrder productionOrder, ProductionOrderInternalConstraintsController internalConstraintsController)
            : base(productionOrder, internalConstraintsController)
        {
        }

        #region Public Properties

        public override NorrorelTranslateToken DisplayToken => Bestmix.Domain.TranslateTokens.BestmixToken.Navigation_ExtraConstraintsCombination;
        public InternalMaterialConstraintRowCollection InternalMaterialCombinationConstraintsRows
        {
            get => internalMaterialCombinationConstraintsRows;
            private set
            {
                // Assigning the instance already held returns early, so no change notification is
                // raised.
                if (Equals(internalMaterialCombinationConstraintsRows, value))
                {
                    return;
                }

                internalMaterialCombinationConstraintsRows = value;
                OnPropertyChanged(nameof(InternalMaterialCombinationConstraintsRows));
            }
        }

        public NorrorelGridContext<InternalMaterialConstraintRow> InternalMaterialCombinationConstraintsContext
        {
            get => internalMaterialCombinationConstraintsContext;
            private set
            {
                if (Equals(internalMaterialCombinationConstraintsContext, value))
                {
                    return;
                }
                internalMaterialCombinationConstraintsContext = value;
                OnPropertyChanged(nameof(InternalMaterialCombinationConstraintsContext));
            }
        }

        #endregion Public Properties

        #region Protected Properties
        /// <summary>
        /// Combines the combination-grid setting key with the entity's TemplateId, so the stored
        /// grid layout is looked up by that pair.
        /// </summary>
        public NorrorelUserSettingKey InternalConstraintCombinationGridSettingKey => ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.ProductionOrder_Edit_InternalCombinationGrid, Entity.TemplateId);
        #endregion Protected Properties

        #region Protected Methods
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The context is built before the row collection exists. This works because
            // DynamicItems is a lambda that reads the property only when the grid asks for items.
            // RebuildConstraintRows needs this method to have run first, because it calls Clear on
            // the collection.
            RebuildGridContext();

            InternalMaterialCombinationConstraintsRows = new InternalMaterialConstraintRowCollection();
        }

        public override async Task OnActivated()
        {
            // Adds nothing beyond the base activation.
            await base.OnActivated();
        }

        protected override void RebuildGridContext()
        {
            InternalMaterialCombinationConstraintsContext = CreateInternalMaterialCombinationConstraintContext();
        }
        #endregion Protected Methods
        protected override async Task RebuildConstraintRows()
        {
            // Composition state is synced before fetching, so the returned rows reflect the
            // current composition. Only MainComb rows are requested.
            await ConstraintsController.EnsureSyncedCompositionState();

            var internalMaterialConstraintRows = await ConstraintsController.GetInternalConstraintRows(BestmixInternalMaterialConstraintType.MainComb.Name);
            InitializeMaterialCombinationConstraints(internalMaterialConstraintRows);
        }

        private void InitializeMaterialCombinationConstraints(InternalMaterialConstraintRowCollection internalMaterialConstraintRows)
        {
            //zelfde weight unit grid als main formula grid
            internalMaterialConstraintRows.ForEach(row => { row.CompositionWeightUnitDescription = ConstraintsController.CompositionWeightUnitDescription; row.NumberOfDecimals = 0; });

            // The existing collection is cleared and refilled rather than replaced. The grid's
            // DynamicItems keeps reading the same instance, and the property setter is not called.
            InternalMaterialCombinationConstraintsRows.Clear();
            InternalMaterialCombinationConstraintsRows.AddRange(internalMaterialConstraintRows);

            // Runs after the rows are in the collection, and passes the same rows to the
            // controller.
            ConstraintsController.MapConstraintsToDomainKey(internalMaterialConstraintRows);
        }

        #region Private Methods

        private NorrorelGridContext<InternalMaterialConstraintRow> CreateInternalMaterialCombinationConstraintContext()
        {
            // Hides the auto-filter row and sorts with the fixed-items sort handler.
            NorrorelGridContext<InternalMaterialConstraintRow> gridContext = new NorrorelGridContext<InternalMaterialConstraintRow>
            {
                ShowAutoFilterRow = false,
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };

            gridContext.AddFieldImageLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Code, x => x.Code, x => x.Image);
            gridContext.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Descr, x => x.Description);
            // The extended description column exists but is hidden by default.
            gridContext.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescription).WithIsVisible(false);
            gridContext.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Site, x => x.SiteDescription);
            gridContext.AddFieldNumericInt(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Version, x => x.RecipeVersion, false).WithIsOneWayBinding(true);
            gridContext.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, false, CompositionDecimals);
            gridContext.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Percentage, x => x.VisualAmountPercentage, false, CompositionDecimals);

            // Marks only the static columns added above as fixed, because constraint columns are
            // added later.
            gridContext.GridFields.ForEach(x => { x.IsFixed = true; });

            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(InternalConstraintCombinationGridSettingKey);

            // Only MainComb constraints get a column, numbered from 1 in list order. With three
            // MainComb constraints among others, their columns get indexes 1, 2 and 3, and other
            // types use no index. A null or empty list adds no constraint columns.
            var index = 1;
            if (!Entity.ProductionOrderInternalMaterialConstraints.IsNullOrEmpty())
            {
                foreach (InternalMaterialConstraint internalMaterialConstraint in Entity.ProductionOrderInternalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb))
                {
                    ConstraintsController.SetInternalConstraintColumn(internalMaterialConstraint, gridContext, OnInternalMaterialConstraintValueEdited, index++);
                }
            }

            gridContext.DynamicItems = () => InternalMaterialCombinationConstraintsRows;
            gridContext.ShowFooter = false;
            return gridContext;
        }

        private async Task OnInternalMaterialConstraintValueEdited(RowCellValue arg, InternalMaterialConstraint internalMaterialConstraint)
        {
            // If the current row is not an InternalMaterialConstraintRow, nothing is written, but
            // the status below is still set.
            if (arg.CurrentRow is InternalMaterialConstraintRow row)
            {
                if (row.IsMaterial)
                {
                    await InternalMaterialConstraintCombChanged(arg, row, internalMaterialConstraint);
                }
                else
                {
                    InternalMaterialConstraintCombValueEdited(arg, row, internalMaterialConstraint);
                }
            }

            // Every edit sets the optimization status to Loaded, even when the value was ignored.
            Entity.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
        }

        private void InternalMaterialConstraintCombValueEdited(RowCellValue arg, InternalMaterialConstraintRow row, InternalMaterialConstraint internalMaterialConstraint)
        {
            // The cell value is unboxed as a nullable int, so it must be a boxed int or null. A
            // boxed value of another type throws InvalidCastException.
            var value = (int?)arg.CellValue;

            switch (row.FieldName)
            {
                case nameof(InternalMaterialConstraint.VisualMinimum):
                    // The visual and actual bounds get the same value. A cell value of 5 sets
                    // VisualMinimum and Minimum to 5.0, and null clears both.
                    internalMaterialConstraint.VisualMinimum = value == null ? default(double?) : value.Value;
                    internalMaterialConstraint.Minimum = value == null ? default(double?) : value.Value;
                    break;
                case nameof(InternalMaterialConstraint.VisualMaximum):
                    internalMaterialConstraint.VisualMaximum = value == null ? default(double?) : value.Value;
                    internalMaterialConstraint.Maximum = value == null ? default(double?) : value.Value;
                    break;
                // Any other field name leaves the constraint unchanged.
                default: return;
            }
        }

        private async Task InternalMaterialConstraintCombChanged(RowCellValue arg, InternalMaterialConstraintRow row, InternalMaterialConstraint internalMaterialConstraint)
        {
            // A null checkbox value is treated as false.
            var value = ((bool?)arg.CellValue).GetValueOrDefault();
            // The argument carries the constraint id, the row's material id and material type
            // name, and the checked flag.
            var arguments = new ProductionOrderSetInternalMaterialConstraintCombinationArg(internalMaterialConstraint.Id, row.MaterialId, row.MaterialTypeName, value);
            await ConstraintsController.SetInternalMaterialConstraintCombination(arguments);

            // Runs after the controller call completes, so the count is read from the entity after
            // that call.
            UpdateCalculatedNumberUsed(internalMaterialConstraint.DomainKey);
        }

        private void UpdateCalculatedNumberUsed(string domainKey)
        {
            // Looks the constraint up again on the entity by domain key, rather than using the
            // instance passed to the edit handler.
            var internalMaterialConstraint = Entity.ProductionOrderInternalMaterialConstraints.GetByDomainKey(domainKey);
            // Finds the row whose TokenName is Field_MaterialsUsed and writes NumberUsed into that
            // row's cell for this constraint's domain key. First throws if no such row exists, and
            // the dictionary indexer throws if the key is missing.
            InternalMaterialCombinationConstraintsRows.First(x => x.TokenName == NorrorelTranslateToken.Field_MaterialsUsed.Name).VisualValuesDic[internalMaterialConstraint.DomainKey].VisualValue = internalMaterialConstraint.NumberUsed;
        }


        #endregion Private Methods
    }
}
