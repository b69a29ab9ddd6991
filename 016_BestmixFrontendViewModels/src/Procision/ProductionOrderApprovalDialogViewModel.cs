/*
 * Lets the user approve or unapprove a chosen set of production orders, gathering them in an
 * observable collection that a lookup grid shows. The constructor keeps only orders the user may
 * update. OnInitialized then drops orders below the minimal optimization status when approving,
 * adds the rest, and builds the plus button and the grid. The plus button's flyout adds more
 * orders without repeating an Id, and the grid's Delete command removes rows after a Yes. Confirm
 * asks once more, then sends the collection's PONumber values to one API function with progress
 * reporting and shows messages for the failure flags in its result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Procision
{
	public class ProductionOrderApprovalDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
	{
		private readonly bool _approve;
		private readonly WorkingDataSet _wds;
		private readonly NorrorelDomainType _domainType = BestmixDomainType.ProductionOrder;
		/// <summary>
		/// Working list of the orders passed in. It is filtered again by status before it is copied
		/// into ProductionOrders, and it is not read after that copy.
		/// </summary>
		private List<ListProductionOrder> _productionOrders;
		private bool _canConfirm;
		/// <summary>
		/// Read once from the application settings in the constructor. Every status check in this
		/// dialog compares against this value.
		/// </summary>
		private readonly BestmixFormulaOptimizationStatus _minimalStatusForApproval;
		private NorrorelMenuItemCollection _buttons;
		private INorrorelGridContext _gridContext;
		private double _loadingProgressPercentage;
		private bool _progressBarVisible;

		public override bool CanConfirm => _canConfirm;
		public override NorrorelTranslateToken DisplayToken { get; }
		public override NorrorelImage Image { get; }
		public NorrorelTranslateToken GroupBoxHeader { get; }
		public NorrorelObservableCollection<ListProductionOrder> ProductionOrders { get; }
		public NorrorelMenuItemCollection Buttons
		{
			get => _buttons;
			private set
			{
				if (Equals(_buttons, value))
				{
					return;
				}

				_buttons = value;
				OnPropertyChanged(nameof(Buttons));
			}
		}
		public INorrorelGridContext GridContext
		{
			get => _gridContext;
			private set
			{
				if (Equals(_gridContext, value))
				{
					return;
				}

				_gridContext = value;
				OnPropertyChanged(nameof(GridContext));
			}
		}
		public double LoadingProgressPercentage
		{
			get => _loadingProgressPercentage;
			set
			{
				if (_loadingProgressPercentage == value)
				{
					return;
				}

				_loadingProgressPercentage = value;
				OnPropertyChanged(nameof(LoadingProgressPercentage));
			}
		}
		public bool ProgressBarVisible
		{
			get => _progressBarVisible;
			private set
			{
				if (_progressBarVisible == value)
				{
					return;
				}

				_progressBarVisible = value;
				OnPropertyChanged(nameof(ProgressBarVisible));
			}
		}
		public ProductionOrderApprovalDialogViewModel(bool approve, IEnumerable<ListProductionOrder> selectedProductionOrders)
		{
			_approve = approve;
			_wds = new WorkingDataSet(ClientContext);
			// Orders without update permission are dropped here without any message. For example,
			// if five orders are selected and two lack permission, three remain.
			_productionOrders = selectedProductionOrders.Where(x => x.HasUpdatePermission).ToList();
			_canConfirm = true;

			ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);
			_minimalStatusForApproval = applicationSettings.MinimalStatusForApproval;

			UseModernStyle = false;
			ProgressBarVisible = false;
			GroupBoxHeader = _domainType.TranslateTokenPlural;
			ProductionOrders = new NorrorelObservableCollection<ListProductionOrder>();
			DisplayToken = _approve ? BestmixToken.UILabel_Approve : BestmixToken.UILabel_Unapprove;
			Image = _approve ? BestmixImage.Approve : BestmixImage.Unapprove;
		}
		public override Task OnInitialized()
		{
			CacheBeforeAddingProductionOrders();
			Buttons = CreateAddProductionOrderButton();
			GridContext = CreateProductionOrderGridContext();
			return Task.CompletedTask;
		}
		private void CacheBeforeAddingProductionOrders()
		{
			// The status check applies only to approving. Unapproving keeps every order that
			// passed the permission filter.
			if (_approve && _productionOrders.Any())
			{
				_productionOrders = CheckOptimizationStatus(_productionOrders);
				// If every order fails the status check, the dialog closes with false and neither
				// the product lookup nor the collection fill runs.
				if (!_productionOrders.Any())
				{
					CloseDialog(false);
					return;
				}
			}

			// Requests the products of all remaining orders in one call before the orders reach
			// the collection. The return value is not used.
			IEnumerable<int> productIds = _productionOrders.Select(x => x.ProductId);
			ApiClient.ListObjectCache.Get<ListProduct>(productIds);
			ProductionOrders.AddRange(_productionOrders, default);
		}
		private NorrorelMenuItemCollection CreateAddProductionOrderButton()
		{
			NorrorelMenuFlyoutButton plusButton = CreatePlusButton();
			NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection {plusButton};
			return buttons;
		}
		private NorrorelMenuFlyoutButton CreatePlusButton()
		{
			NorrorelTranslateToken buttonDisplayToken = BestmixToken.UILabel_Add.WithParamsToLower(_domainType.TranslateToken.TokenTranslatedValue);
			// The flyout starts without data and is limited by the combined filter set on the next
			// line.
			ISelectModelsFromSearchableFlyoutViewModel selectEntitiesFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListProductionOrder>(null);
			selectEntitiesFlyout.Filter = CreatePlusButtonFilter();
			// The handler is async, but AddProductionOrderToCollection finishes synchronously and
			// returns a completed task.
			selectEntitiesFlyout.EntitiesSelected += async (sender, args) =>
			{
				await AddProductionOrderToCollection(args.Entities.Cast<ListProductionOrder>());
			};
			return NorrorelPlusButtonBuilder.Create(buttonDisplayToken, selectEntitiesFlyout);
		}
		private NorrorelFilter<ListProductionOrder> CreatePlusButtonFilter()
		{
			List<INorrorelFilter> filters = new List<INorrorelFilter>();
			NorrorelFilter<ListProductionOrder> hasUpdatePermissionFilter = new NorrorelFilter<ListProductionOrder>(x => x.HasUpdatePermission, NorrorelFilterOperator.IsEqual, true);
			filters.Add(hasUpdatePermissionFilter);

			// Comparing with the negation of _approve offers only unapproved orders when approving
			// and only approved orders when unapproving.
			NorrorelFilter<ListProductionOrder> isApprovedFilter = new NorrorelFilter<ListProductionOrder>(x => x.IsApproved, NorrorelFilterOperator.IsEqual, !_approve);
			filters.Add(isApprovedFilter);

			NorrorelFilter<ListProductionOrder> isArchivedFilter = new NorrorelFilter<ListProductionOrder>(x => x.IsArchived, NorrorelFilterOperator.IsEqual, false);
			filters.Add(isArchivedFilter);
			
			// Adds the working data set's site restriction to the same list, so that it is also
			// joined with And below.
			FilterHelper.AddWorkingDataSetSiteFilter(_wds, filters);
			return new NorrorelFilter<ListProductionOrder>(NorrorelBooleanOperator.And, filters.ToArray());
		}
		public INorrorelGridContext CreateProductionOrderGridContext()
		{
			NorrorelGridContext<ListProductionOrder> ctx = GridContextBuilder.CreateLookupEditContext<ListProductionOrder>().WithoutAuditFields();
			// Returns the live collection, so the grid follows every later Add, AddRange or
			// RemoveRange.
			ctx.DynamicItems = () => ProductionOrders;
			// The remove command works on the grid's selected rows at the moment it runs and is
			// also bound to the Delete key with no modifier.
			ctx.ContextMenuItems = new NorrorelMenuItemCollection { new NorrorelMenuButton(BestmixToken.Button_RemoveEntities.WithParams(_domainType.TranslateToken.TokenTranslatedValue), NorrorelImage.Delete, CommandBuilder.Create(_ => RemoveProductionOrders(ctx.SelectedItems), null, Key.Delete, ModifierKeys.None, true)) { AutomationTokenParams = new List<NorrorelTranslateToken> { _domainType.TranslateToken } } };
			return ctx;
		}
		private Task AddProductionOrderToCollection(IEnumerable<ListProductionOrder> productionOrders)
		{
			if (_approve)
			{
				// Orders picked in the flyout pass the same status check as the initial ones. A
				// rejected order triggers the warning box and is not added.
				productionOrders = CheckOptimizationStatus(productionOrders.ToList());
			}

			// Ids already in the collection are collected once before the loop. An incoming order
			// whose Id is already present is skipped.
			HashSet<int> existingIds = new HashSet<int>(ProductionOrders.Select(x => x.Id));
			foreach (ListProductionOrder productionOrder in productionOrders)
			{
				if (!existingIds.Contains(productionOrder.Id))
				{
					ProductionOrders.Add(productionOrder);
				}
			}
			return Task.CompletedTask;
		}
		private void RemoveProductionOrders(IEnumerable<ListProductionOrder> productionOrdersToRemove)
		{
			// Rows are removed only when the message box returns true. Any other answer leaves the
			// collection unchanged.
			if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedEntities.WithParams(_domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParamsToLower(_domainType.TranslateToken.TokenTranslatedValue), MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.Cancel) == true)
			{
				ProductionOrders.RemoveRange(productionOrdersToRemove);
			}
		}
		/// <summary>
		/// Looks up each order's status by its name and collects every order that
		/// CheckStatusForApproval rejects. It shows one warning for the whole batch, not one per
		/// order. For example, with three orders and one too low, the user sees one message and
		/// gets two orders back. When none fail, the same list instance is returned.
		/// </summary>
		private List<ListProductionOrder> CheckOptimizationStatus(List<ListProductionOrder> selectedObjects)
		{
			List<ListProductionOrder> selectedPOsWithInsufficientStatus = new List<ListProductionOrder>();
			selectedObjects.ForEach(x =>
			{
				BestmixFormulaOptimizationStatus selectedObjectsStatus = BestmixFormulaOptimizationStatus.GetByName(x.OptimizationStatusName);
				bool isSufficient = BestmixFormulaOptimizationStatus.CheckStatusForApproval(_minimalStatusForApproval, selectedObjectsStatus);
				if (!isSufficient)
				{
					selectedPOsWithInsufficientStatus.Add(x);
				}
			});

			if (selectedPOsWithInsufficientStatus.Any())
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MinimalStatusForApproval.WithParamsToLower(_minimalStatusForApproval.TranslateToken), BestmixDomainType.ProductionOrder.TranslateToken, MsgBoxButton.Ok, MsgBoxImage.Exclamation, false, false, MsgBoxResult.Cancel);
				selectedObjects = selectedObjects.Except(selectedPOsWithInsufficientStatus).ToList();
			}

			return selectedObjects;
		}

		public override async Task<bool> Confirm()
		{
			// The prompt and its title both depend on the direction chosen when the dialog was
			// created.
			NorrorelTranslateToken messageBoxTextToken = _approve ? BestmixToken.MsgBox_ApprovePO : BestmixToken.MsgBox_UnapprovePO;
			NorrorelTranslateToken messageBoxTitleToken = _approve ? BestmixToken.UILabel_ApprovePO : BestmixToken.UILabel_UnapprovePO;
			// Any answer other than Yes returns false and sends nothing. All later paths return
			// true.
			if (DialogProvider.ShowMessageBox(this, messageBoxTextToken, messageBoxTitleToken, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.Cancel) != true)
			{
				return false;
			}

			// Cleared once the user agrees, and no code in this class sets it back to true.
			_canConfirm = false;
			HashSet<int> productionOrderIds = ProductionOrders.Select(x => x.PONumber).ToHashSet();

			// With an empty collection no request is made, and Confirm still returns true.
			if (productionOrderIds.Any())
			{
				// The wait cursor and the busy indicator are disposed on leaving these blocks,
				// including the early returns below.
				using (WaitCursor.CreateWaitCursor())
				{
					using (new BusyIndicator(this))
					{
						// The progress bar is shown here and this method does not hide it again.
						ProgressBarVisible = true;
						// The handler receives this view model and a delegate that reads
						// LoadingProgressPercentage.
						ProgressNotificationHandler progressNotificationHandler = new ProgressNotificationHandler(this, () => LoadingProgressPercentage);
						// The argument carries the approve flag and the set of PONumber values
						// taken from the collection.
						ProductionOrderApprovalFromOverviewArg approvalFromOverviewArg = new ProductionOrderApprovalFromOverviewArg(_approve, productionOrderIds);
						// The request targets a new, empty ProductionOrder. The orders themselves
						// are identified only through the argument.
						var result = await ExecuteFunction(ApiFunction.ProductionOrderChangeApprovalFromOverview, new ProductionOrder(), approvalFromOverviewArg, progressNotificationHandler);
						// The response's JSON is read into flags that decide which message, if
						// any, appears.
						ProductionOrderProjectApprovalResult approvalResult = result.Result.Json.FromJson<ProductionOrderProjectApprovalResult>();

						NorrorelTranslateToken cancelTitle = _approve ? BestmixToken.MsgBox_ApprovalCancelled : BestmixToken.MsgBox_UnapprovalCancelled;
						// The checks run in a fixed order: lot permissions, then lot amounts, then
						// production order permissions. Either of the first two shows its message
						// and ends Confirm.
						if (approvalResult.InsufficientPermissionsLots)
						{
							NorrorelTranslateToken cancelMessageToken = _approve ? BestmixToken.MsgBox_ProductionOrdersHaveNotBeenApproved_LotPermissions : BestmixToken.MsgBox_ProductionOrdersHaveNotBeenUnapproved_LotPermissions;
							DialogProvider.ShowMessageBox(this, cancelMessageToken, cancelTitle, MsgBoxButton.Ok, MsgBoxImage.Exclamation, false, false, MsgBoxResult.Cancel);
							return true;
						}
						if (approvalResult.LotsHaveInsufficientAvailableAmounts)
						{
							// This message and its title use the approval tokens for both
							// directions.
							DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductionOrdersHaveNotBeenApproved_CanNotAllocateLotAmounts, BestmixToken.MsgBox_ApprovalCancelled, MsgBoxButton.Ok, MsgBoxImage.Exclamation, false, false, MsgBoxResult.Cancel);
							return true;
						}
						// Unlike the lot checks, this warning does not return early. It uses no
						// title, and execution falls through to the final return true.
						if (approvalResult.InsufficientPermissionsProductionOrders)
						{
							NorrorelTranslateToken cancelMessageToken = _approve ? BestmixToken.MsgBox_OneOrMoreProductionOrderHaveNotBeenApproved_ProductionOrderPermissions : BestmixToken.MsgBox_OneOrMoreProductionOrderHaveNotBeenUnapproved_ProductionOrderPermissions;
							DialogProvider.ShowMessageBox(this, cancelMessageToken, NorrorelTranslateToken.NullToken, MsgBoxButton.Ok, MsgBoxImage.Exclamation, false, false, MsgBoxResult.Cancel);
						}
					}
				}
			}
			return true;
		}
	}
}
