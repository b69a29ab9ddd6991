/*
 * Shows a hierarchical grid that compares a formula's composition across snapshots, with fixed
 * material columns followed by one value column per snapshot context from the controller.
 * OnInitialized creates the display-type form, then the grid, then an empty row collection.
 * RepopulateRowsForGrid has the controller refill that same collection and then expands every
 * node. The grid reads rows through delegates, so it always sees the current contents of
 * CompositionRows.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Caliburn.Micro;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot
{
    public class MultiblendFormulaSnapshotCompositionControlViewModel : MultiblendFormulaCompositionSnapshotTabViewModelBase
    {
        #region Private Fields

        private NorrorelFormContext2<MultiblendFormulaSnapshotCompositionControlViewModel> _displayTypeFormContext;
        private RecipeMultiblendFormulaSnapshotCompositionRowCollection _compositionRows;

        #endregion Private Fields

        #region Public Constructors

        public MultiblendFormulaSnapshotCompositionControlViewModel(MultiblendFormulaSnapshotController snapshotController, NorrorelUserSettingKey gridUserSettingKey) : base(snapshotController, gridUserSettingKey)
        {
        }

        #endregion Public Constructors

        #region Public Properties

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

        public NorrorelFormContext2<MultiblendFormulaSnapshotCompositionControlViewModel> DisplayTypeFormContext
        {
            get => _displayTypeFormContext;
            set
            {
                // Skipping equal assignments avoids raising a property-changed notification when
                // nothing changed.
                if (Equals(_displayTypeFormContext, value))
                {
                    return;
                }

                _displayTypeFormContext = value;
                OnPropertyChanged(nameof(DisplayTypeFormContext));
            }
        }

        public RecipeMultiblendFormulaSnapshotCompositionRowCollection CompositionRows
        {
            get => _compositionRows;
            // Only this class replaces the collection; callers refill the existing instance
            // instead.
            private set
            {
                if (Equals(_compositionRows, value))
                {
                    return;
                }

                _compositionRows = value;
                OnPropertyChanged(nameof(CompositionRows));
            }
        }

        #endregion Public Properties

        #region Protected Overrides

        protected override void RebuildGrid()
        {
            // Building a new context re-reads the snapshot contexts, so the number of value
            // columns follows whatever the controller currently holds.
            GridContext = CreateCompositionContext();
        }

        protected override async Task RepopulateRowsForGrid()
        {
            // The collection is filled in place, and the grid's item delegates pick up the new
            // rows without a new context.
            await SnapshotController.RepopulateCompositionRows(
                CompositionRows,
                SelectedFormulaTypedId,
                SelectedDimensionId,
                FormulaSiteId,
                ValueOptionName,
                CompositionValueTypeName,
                _compositionDecimals,
                HasFunctionShowPrices);

            // After repopulation the hierarchy is opened fully, so child rows are visible without
            // manual expanding.
            await ExpandAll();
        }

        #endregion Protected Overrides

        #region Overrides

        public async override Task OnInitialized()
        {
            await base.OnInitialized();

            DisplayTypeFormContext = CreateDisplayTypeContext<MultiblendFormulaSnapshotCompositionControlViewModel>();

            // The grid is built before the collection exists; this is safe because its item
            // delegates dereference CompositionRows only when the grid evaluates them.
            RebuildGrid();

            CompositionRows = new RecipeMultiblendFormulaSnapshotCompositionRowCollection();
        }

        public override void Clear()
        {
            // CompositionRows is assigned in OnInitialized, so this guard keeps Clear from
            // reaching the collection before that.
            if (IsInitialized)
            {
                CompositionRows.Clear();
            }
        }

        #endregion Overrides

        #region Grid

        private NorrorelGridContext<RecipeMultiblendFormulaSnapshotCompositionRow> CreateCompositionContext()
        {
            var context = new NorrorelGridContext<RecipeMultiblendFormulaSnapshotCompositionRow>
            {
                ShowAutoFilterRow = false,
                IsHierarchical = true,
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };

            context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);

            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);

            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
               .WithIsVisible(false);

            context.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);

            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion, false);

            // Only the six material columns added so far are marked fixed, because the snapshot
            // columns are appended after this line.
            context.GridFields.ForEach(x => x.IsFixed = true);

            // add dynamic fields
            var snapshotContexts = _snapshotController.GetSnapshotContexts();

            for (int counter = 0; counter < snapshotContexts.Count; counter++)
            {
                var snapshotContext = snapshotContexts[counter];

                // A for-loop variable is shared across iterations, so lambdas capturing counter
                // would all see its final value. With three snapshots, every column would read
                // SnapshotValues[3]; the per-iteration copy pins each column to its own index.
                var tempCounter = counter;
                var snapshotTime = snapshotContext.SnapshotTime;
                var snapshotDescription = snapshotContext.Description;
                var isLoadedResults = snapshotContext.UsesLoadedResults;

                // Column index and SnapshotValues index match, so each row must carry at least one
                // value per snapshot context.
                context.AddFieldVariableType(
                    "RecipeMultiblendFormulaSnapshotCompositionValue",
                    NorrorelTranslateToken.FromText(snapshotDescription),
                    x => x.SnapshotValues[tempCounter].VisualValue,
                    x => x.DataType,
                    x => null,
                    x => x.SnapshotValues[tempCounter].NrOfDecimals)

                     .WithDecorator<RecipeMultiblendFormulaSnapshotCompositionRow>(arg =>
                     {
                         // When the row has no custom colours, the controller chooses the
                         // decoration from the snapshot index, the HighLight setting and whether
                         // this value differs. Otherwise, the colour named at this snapshot's
                         // position is used, which needs one entry per snapshot.
                         if (!arg.CurrentRow.CustomColors.IsNotNullOrEmpty())
                         {
                             return _snapshotController.SnapshotDecorator(
                                tempCounter,
                                HighLight,
                                arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent);
                         }

                         return new NorrorelGridCellDecoration(NorrorelColor.GetByName(arg.CurrentRow.CustomColors[tempCounter]));
                     })
                     .WithIsSortable(false)
                     .WithAllowMoving(false)
                     .WithAlignment(NorrorelGridFieldAlignment.Right)
                     .WithHeaderImage(isLoadedResults ? BestmixImage.LoadResults : NorrorelImage.None)
                     .WithContextMenuItems(_snapshotController.SnapshotContextMenuItem(snapshotTime, isLoadedResults));
            }

            // Rows flagged as top rows are re-queried on each evaluation, so changes to the
            // collection are reflected.
            context.DynamicTopItems = () => CompositionRows.Where(x => x.IsTopRow).ToList();

            context.DynamicItems = () => CompositionRows;

            context.ShowAutoFilterRow = false;

            context.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_Expand,
                    BestmixImage.ExpandAll,
                    CommandBuilder.CreateAsync(ExpandAll)),

                new NorrorelMenuButton(
                    BestmixToken.Button_Collapse,
                    BestmixImage.CollapseAll,
                    CommandBuilder.CreateAsync(CollapseAll))
            };

            // Layout preferences are stored under the key given to the constructor, which lets
            // different instances keep separate settings.
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

            return context;
        }

        /// <summary>
        /// The work is synchronous, but it returns a completed task so it fits
        /// CommandBuilder.CreateAsync and can be awaited after repopulation.
        /// </summary>
        private Task ExpandAll()
        {
            GridContext.ExpandAllNodes();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Like ExpandAll, this returns a completed task so it fits the async menu command.
        /// </summary>
        private Task CollapseAll()
        {
            GridContext.CollapseAllNodes();
            return Task.CompletedTask;
        }

        #endregion Grid
    }
}
