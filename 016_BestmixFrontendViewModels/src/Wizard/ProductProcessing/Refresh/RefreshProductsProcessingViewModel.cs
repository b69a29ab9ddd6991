/*
 * Runs the processing step of the product refresh wizard: it shows a grid of per-product refresh
 * rows and validates them before the wizard saves. The grid is built once on initialization and
 * reads its rows through a delegate, so it always shows the current value of BatchProcessingRows.
 * On activation the rows are rebuilt by a server-side shared function, but only when an earlier
 * page has flagged pending changes in the shared state. On finish the rows are checked in a fixed
 * order, and only a clean result sets CanStartPostProcessing in the shared state.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Refresh
{
    public class RefreshProductsProcessingViewModel : WizardPageViewModelBase, IWizardFinisher
    {
        /// <summary>
        /// Shared with the other pages of the wizard; it carries the configuration, the
        /// pending-changes flag and the post-processing flag.
        /// </summary>
        private readonly ISharedRefreshProductsInfo _sharedState;
        /// <summary>
        /// Key under which the grid's layout settings are stored and loaded.
        /// </summary>
        private readonly NorrorelUserSettingKey _processingGridUserSettingKey;
        private INorrorelGridContext _processingGridContext;
        private BatchProcessingRefreshProductRowCollection _batchProcessingRows;
        public RefreshProductsProcessingViewModel(
            ISharedRefreshProductsInfo sharedState,
            NorrorelUserSettingKey processingGridUserSettingKey)
        {
            _sharedState = sharedState ?? throw new ArgumentNullException(nameof(sharedState));
            _processingGridUserSettingKey = processingGridUserSettingKey ?? throw new ArgumentNullException(nameof(processingGridUserSettingKey));
            Header = HeaderToken;
        }

        public NorrorelTranslateToken HeaderToken => BestmixToken.UILabel_Processing;
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Processing;

        public INorrorelGridContext ProcessingGridContext
        {
            get => _processingGridContext;
            private set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (Equals(_processingGridContext, value))
                {
                    return;
                }
                _processingGridContext = value;
                OnPropertyChanged(nameof(ProcessingGridContext));
            }
        }

        public BatchProcessingRefreshProductRowCollection BatchProcessingRows
        {
            get => _batchProcessingRows;
            private set
            {
                // Skipping equal values avoids a redundant change notification and grid refresh.
                if (Equals(_batchProcessingRows, value))
                {
                    return;
                }
                _batchProcessingRows = value;
                OnPropertyChanged(nameof(BatchProcessingRows));
            }
        }

        public override Task OnInitialized()
        {
            // The grid is created here once; later row changes reach it through DynamicItems
            // rather than by rebuilding it.
            ProcessingGridContext = CreateProductProcessingGridContext();
            return Task.CompletedTask;
        }

        public override async Task OnActivated()
        {
            // Rows are rebuilt only after an earlier page changed the selection or settings, so
            // going back and forth without edits does not call the server again.
            if (_sharedState.HasPendingChanges)
            {
                using (BusyIndicator busyIndicator = new BusyIndicator(this, ProcessingGridContext))
                {
                    // The argument passes the selected entity ids, the active product per product
                    // master, and whether an ingredient pricelist was chosen.
                    var result = await ExecuteSharedFunction(
                        SharedFunction.BatchProcessingBuildRefreshProductRows,
                        _sharedState.Configuration,
                        new BatchProcessingBuildRefreshProductRowsArg(
                            _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList(),
                            _sharedState.ActiveProductByProductMasterId,
                            _sharedState.IngredientPricelist != null));
                    // The shared function returns the row collection as JSON, which is
                    // deserialized into the grid's row type.
                    BatchProcessingRows = result.Result.Json.FromJson<BatchProcessingRefreshProductRowCollection>();
                }

                // The flag is cleared only after the rows were stored; if the call throws, this
                // line is not reached and the next activation tries again.
                _sharedState.HasPendingChanges = false;
            }
        }


        private INorrorelGridContext CreateProductProcessingGridContext()
        {
            var grid = new NorrorelGridContext<BatchProcessingRefreshProductRow>();
            var applicationSettings = new ApplicationSettings(ClientContext);
            // The Result column gets an icon decoration taken from each row's Image.
            grid.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.Result)
                .WithDecorator(ValueDecoratingResult);
            grid.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            grid.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            // Extended description is available but hidden until the user shows it.
            grid.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);
            grid.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            grid.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
            grid.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);

            // The status column exists only when the application uses statuses, and even then
            // starts hidden.
            if (applicationSettings.UseStatuses)
            {
                grid.AddFieldLabel(BestmixToken.Field_Status, x => x.ProductStatus)
                    .WithIsVisible(false);
            }

            grid.EnableCustomRowColoring = true;
            // A delegate rather than a snapshot, so rows assigned later in OnActivated appear
            // without recreating the grid.
            grid.DynamicItems = () => BatchProcessingRows;
            grid.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(
                _processingGridUserSettingKey);
            return grid;
        }

        private NorrorelGridCellDecoration ValueDecoratingResult(RowCellValue x)
        {
            // CurrentRow is cast directly, so this decorator assumes every row in this grid is a
            // BatchProcessingRefreshProductRow.
            var row = (BatchProcessingRefreshProductRow)x.CurrentRow;
            return new NorrorelGridCellDecoration
            {
                Icons = { new NorrorelGridIcon(row.Image)
                }
            };
        }

        public virtual Task<bool> OnFinish()
        {
            var canSave = true;
            // The checks run in order and only the first failing one is reported; a multilevel
            // product blocks saving even when other errors also exist.
            if (BatchProcessingRows.Any(row => row.StatusName == BestmixRefreshProductsStatus.MultilevelProduct.Name))
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.ErrMsg_ProductBatch_MultilevelProducts,
                    BestmixToken.UILabel_Refresh,
                    MsgBoxButton.Ok, MsgBoxImage.Error);
                canSave = false;
            }
            else if (_sharedState.IngredientPricelist == null && BatchProcessingRows.Any(row => row.StatusName == BestmixRefreshProductsStatus.NoPricelist.Name))
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.ErrMsg_ProductBatch_NoPricelist,
                    BestmixToken.UILabel_Refresh,
                    MsgBoxButton.Ok, MsgBoxImage.Error);
                canSave = false;
            }
            else if (!BatchProcessingRows.Any(row => row.StatusName == BestmixRefreshProductsStatus.Refresh.Name))
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.ErrMsg_NoProductsToRefresh,
                    BestmixToken.UILabel_Refresh,
                    MsgBoxButton.Ok, MsgBoxImage.Error);
                canSave = false;
            }
            else
            {
                // Set only on success, telling the shared state that post-processing may start
                // after the save.
                _sharedState.CanStartPostProcessing = true;
            }

            return Task.FromResult(canSave);
        }

        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.UILabel_Save;
        public bool FinishFast => false;
    }
}
