/*
 * Holds the part of the layout component editor that drives the preview-settings lookups, the
 * reordering of column order rows, the font form and the culture-based number signs. Choosing a
 * product master stores its id, loads that master's products through an API function, warns and
 * clears the master when none is active, selects the active version and then raises change
 * notifications so the filter, read-only flag and Product refresh. Column order rows can be moved
 * with up/down buttons or by drag and drop. Each move renumbers the collection, and the buttons
 * also install a fresh sequencer on the grid context, which a drag removes while it runs.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct, IHasIncludedProductionOrders
    {
        #region Public Properties

        private IList<ListNutrientSet> _allNutrientSets;
        public IList<ListNutrientSet> AllNutrientSets { get => _allNutrientSets; private set { if (Equals(_allNutrientSets, value)) { return; } _allNutrientSets = value; OnPropertyChanged(() => AllNutrientSets); } }

		private List<ListProduct> _productsFromMaster;
		/// <summary>
		/// Product is derived from this list, so replacing the list also raises a change for
		/// Product.
		/// </summary>
		public List<ListProduct> ProductsFromMaster { get => _productsFromMaster; set { if (Equals(_productsFromMaster, value)) { return; } _productsFromMaster = value; OnPropertyChanged(() => Product); OnPropertyChanged(() => ProductsFromMaster); } }
        /// <summary>
        /// Null when the list is null, when Entity is null, or when no product carries the preview
        /// settings' ProductId.
        /// </summary>
        public ListProduct Product => ProductsFromMaster?.FirstOrDefault(p => p.Id == Entity?.PreviewSettings.ProductId);
        public List<ProductionOrder> IncludedProductionOrders => null; //no support needed

        /// <summary>
        /// Version selection stays read-only until preview settings exist and a master id other
        /// than 0 is stored.
        /// </summary>
        public bool IsVersionSelectionReadOnly => Entity?.PreviewSettings == null || Entity.PreviewSettings.ProductMasterId == 0;

        private NorrorelFilter<ListProduct> _productsFilter;
        public NorrorelFilter<ListProduct> ProductsFilter
        {
            get => _productsFilter;
            private set
            {
                if (Equals(_productsFilter, value))
                    return;
                _productsFilter = value;
                OnPropertyChanged(() => ProductsFilter);
            }
        }

        #endregion Public Properties

        #region Public Methods

        public IDisposable CreateButtonBarDisabler()
        {
            return null;
        }

        /// <summary>
        /// Returns "Ribbon" only for text or conditional text components whose own settings take
        /// the font from the component. Conditional text checks LayoutSettingsConditionalText and
        /// plain text checks LayoutSettingsText. Example: a text component with UseFontFromName
        /// equal to Component's name gives "Ribbon", while any other font source, null settings or
        /// another component type gives "Empty".
        /// </summary>
        public string CommandBarStyleType
        {
            get
            {
                if (!IsConditionalTextLayoutComponent && !IsTextLayoutComponent)
                {
                    return "Empty";
                }

                if (IsConditionalTextLayoutComponent && LayoutSettingsConditionalText?.UseFontFromName == LayoutComponentUseFontFrom.Component.Name)
                {
                    return "Ribbon";
                }
                if (!IsConditionalTextLayoutComponent && LayoutSettingsText?.UseFontFromName == LayoutComponentUseFontFrom.Component.Name)
                {
                    return "Ribbon";
                }
                return "Empty";
            }
        }

		/// <summary>
		/// Refreshes the three bindings that depend on ProductMasterId after it has changed.
		/// </summary>
		public void NotifyEntityProductMasterUpdated(bool restorePrevious)
		{
			NotifyOfPropertyChange(nameof(IsVersionSelectionReadOnly));
			NotifyOfPropertyChange(nameof(ProductsFilter));
			NotifyOfPropertyChange(nameof(Product));
		}

		public void NotifyEntityProductVersionUpdated()
		{
			NotifyOfPropertyChange(nameof(Product));
		}

		#endregion Public Methods

		#region Support for grid ColumnOrders

		private NorrorelObservableCollection<LayoutComponentColumnOrder> _columnOrders;
		public NorrorelObservableCollection<LayoutComponentColumnOrder> ColumnOrders
		{
			get => _columnOrders;
			set
			{
				if (Equals(_columnOrders, value))
					return;
				_columnOrders = value;
				OnPropertyChanged(() => ColumnOrders);
			}
		}

		/// <summary>
		/// Renumbers the rows before creating the sequencer, so the new sequencer and the grid see
		/// the order that was just applied.
		/// </summary>
		private void ApplyNewColumnOrderSequencers(NorrorelGridContext<LayoutComponentColumnOrder> gridContext)
		{
			ColumnOrders.ResequenceAllByOrder();
			_contextSequencer = ColumnOrders.CreateSequencer();
			ApplyNewColumnOrderSequencerToContext(gridContext, _contextSequencer);
		}

		private static void ApplyNewColumnOrderSequencerToContext(INorrorelGridContext<LayoutComponentColumnOrder> context, INorrorelSequencer sequencer)
		{
			// The flag is set before the sequencer, so the grid falls back to this sequencer
			// whenever sorting is cleared.
			context.ForceSequencerOnSortingCleared = true;
			context.Sequencer = sequencer;
		}

		/// <summary>
		/// Runs after a drag ends. It turns forcing back on and renumbers every row from its
		/// current order, but it does not assign a new sequencer to the context.
		/// </summary>
		private Task ColumnOrderAfterDropped(IList<object> items, LayoutComponentColumnOrder row, DragDropTargetMode mode, INorrorelGridContext ctx)
		{

			ctx.ForceSequencerOnSortingCleared = true;
			ColumnOrders.ResequenceAllByOrder();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Removes the context's sequencer for the duration of a drag. ColumnOrderAfterDropped
		/// renumbers the rows afterwards.
		/// </summary>
		private Task ColumnOrderStartDrag(INorrorelGridContext<LayoutComponentColumnOrder> context)
		{
			context.Sequencer = null;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Accepts every drop, whatever its source or mode.
		/// </summary>
		private Task<bool> ColumnOrderDropping(IList<object> objects, LayoutComponentColumnOrder row, DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
		{
			return Task.FromResult(true);
		}

		private NorrorelMenuItemCollection _columnOrderButtons;
		public NorrorelMenuItemCollection ColumnOrderButtons
		{
			get => _columnOrderButtons;
			private set
			{
				if (Equals(_columnOrderButtons, value))
					return;
				_columnOrderButtons = value;
				OnPropertyChanged(() => ColumnOrderButtons);
			}
		}

		/// <summary>
		/// Both buttons capture the same grid context and are always enabled. The button collection
		/// is built in full before it is published, so the binding sees it in a single change.
		/// </summary>
		private void CreateColumnOrderButtons(NorrorelGridContext<LayoutComponentColumnOrder> ctx)
		{
			var columnOrderButtons = new NorrorelMenuItemCollection();
			var moveItemsUpButton = new NorrorelMenuButton(BestmixToken.Button_MoveUp, BestmixImage.Up, CommandBuilder.Create(() => ColumnOrderMoveUp(ctx), null, Key.None, ModifierKeys.None, true), () => true, false);
			var moveItemsDownButton = new NorrorelMenuButton(BestmixToken.Button_MoveDown, BestmixImage.Down, CommandBuilder.Create(() => ColumnOrderMoveDown(ctx), null, Key.None, ModifierKeys.None, true), () => true, false);

			columnOrderButtons.Add(moveItemsUpButton, moveItemsDownButton);

			ColumnOrderButtons = columnOrderButtons;
		}

		/// <summary>
		/// The helper moves the selected rows in ColumnOrders, then the rows are renumbered and a
		/// new sequencer is placed on the context.
		/// </summary>
		private void ColumnOrderMoveUp(NorrorelGridContext<LayoutComponentColumnOrder> ctx)
		{
			MoveItemsHelper.MoveItemsUp(ctx, ColumnOrders);
			ApplyNewColumnOrderSequencers(ctx);
		}

		private void ColumnOrderMoveDown(NorrorelGridContext<LayoutComponentColumnOrder> ctx)
		{
			MoveItemsHelper.MoveItemsDown(ctx, ColumnOrders);
			ApplyNewColumnOrderSequencers(ctx);
		}

		#endregion Support for grid ColumnOrders

		#region form context builders

		/// <summary>
		/// Builds a form with a two-way UseFontFrom lookup, followed by the font fields indented 25
		/// below it. Font size spins from 6 to 72 in steps of 2. The entity is attached only after
		/// all fields have been added.
		/// </summary>
		private INorrorelFormContext BuildFontFormContext<T>(T fontSettings) where T : class, IHasFontSettings
		{
			const int minFontSize = 6;
			const int maxFontSize = 72;
			const int fontGroupIndentation = 25;

			var fontFormContext = new NorrorelFormContext<T>();
			fontFormContext.AddFieldEnumLookup(BestmixToken.Field_UseFontFrom, x => x.UseFontFrom, NorrorelEnum.GetAll<LayoutComponentUseFontFrom>(), null, displayWidth: DisplayWidth.Large)
				.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.LayoutComponent, BestmixToken.Field_UseFontFromInformation, BestmixToken.Field_UseFontFromInfo, this))
				.WithIsOneWayBinding(false);
			fontFormContext.AddFieldFontEdit(BestmixToken.Field_Font, x => x.Font,
					displayWidth: DisplayWidth.Large)
				.WithIndentation(fontGroupIndentation);

			fontFormContext.AddFieldNumericSpin(BestmixToken.Field_FontSize, x => x.FontSize, displayWidth: DisplayWidth.Small, minValue: minFontSize, maxValue: maxFontSize, spinIncrement: 2)
				.WithIndentation(fontGroupIndentation);
			fontFormContext.AddFieldColorEdit(BestmixToken.Field_FontColor, x => x.FontColor, DisplayWidth.Large)
				.WithIndentation(fontGroupIndentation);
			fontFormContext.AddFieldCheckBox(BestmixToken.Field_Bold, x => x.IsBold)
				.WithIndentation(fontGroupIndentation);
			fontFormContext.AddFieldCheckBox(BestmixToken.Field_Underline, x => x.IsUnderline)
				.WithIndentation(fontGroupIndentation);
			fontFormContext.AddFieldCheckBox(BestmixToken.Field_Italic, x => x.IsItalic)
				.WithIndentation(fontGroupIndentation);

			fontFormContext.Entity = fontSettings;
			return fontFormContext;
		}

		#endregion form context builders

		#region productMaster and product methods

		/// <summary>
		/// Does nothing when the chosen master id equals the stored one. A null choice stores 0.
		/// The versions are loaded before the active-version check because that check reads
		/// ProductsFromMaster. Example: a master whose products have no active version shows a
		/// warning, resets ProductMasterId to 0 and sets ProductId to 0, because no active product
		/// is found. The list loaded for that master stays in ProductsFromMaster.
		/// </summary>
		private async Task ProductMasterSelected(ListProductMaster arg, IPreviewSettings previewSettings)
		{
			if (arg?.Id != previewSettings.ProductMasterId)
			{
				previewSettings.ProductMasterId = arg?.Id ?? 0;
				SetPreviewSettingsToken();
				await FillVersionsLookup(previewSettings);
				if (arg != null && !ProductsFromMaster.Any(p => p.ActiveVersion == true))
				{
					DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductMasterNoActiveProduct, BestmixToken.UILabel_NoActiveProduct, MsgBoxButton.OK, MsgBoxImage.Warning);
					previewSettings.ProductMasterId = 0;
				}
				previewSettings.ProductId = ProductsFromMaster.FirstOrDefault(p => p.ActiveVersion == true)?.Id ?? 0;
				NotifyEntityProductMasterUpdated(false);
			}
		}

		private async Task FillVersionsLookup(IPreviewSettings previewSettings)
		{
			// The filter limits the version lookup to products of the stored master id, and it is
			// set before the products are fetched.
			ProductsFilter = new NorrorelFilter<ListProduct>(x => x.ProductMasterId, NorrorelFilterOperator.Equal, previewSettings.ProductMasterId);
			var functionResponse = await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Product(), new FunctionArgument().WithInt(previewSettings.ProductMasterId));
			// The function's JSON result is deserialized into the list, and the same list instance
			// is handed to PossibleVersions.
			ProductsFromMaster = functionResponse.Result.Json.FromJson<List<ListProduct>>();
			previewSettings.PossibleVersions = ProductsFromMaster;
		}

		/// <summary>
		/// A cleared selection stores 0 as the product id.
		/// </summary>
		private Task VersionSelected(ListProduct arg, IPreviewSettings previewSettings)
		{
			previewSettings.ProductId = arg?.Id ?? 0;
			NotifyEntityProductVersionUpdated();
			return Task.CompletedTask;
		}

		#endregion productMaster and product methods

		#region language methods
		private Task Language1Selected(ListDataLanguage arg, PreviewSettingsBase previewSettings)
		{
			previewSettings.Language1Id = arg?.Id ?? 0;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Null entries are skipped. A null list passes null to SetExtraLanguageIds. Cast throws if
		/// an element is not a ListDataLanguage.
		/// </summary>
		private Task ExtraLanguagesSelected(System.Collections.IEnumerable list, PreviewSettingsBase previewSettings)
		{
			var extraLanguages = list?.Cast<ListDataLanguage>().Where(x => x != null);
			previewSettings.SetExtraLanguageIds(extraLanguages?.Select(x => x.Id));
			return Task.CompletedTask;
		}
		#endregion language methods

		#region nutrientSets methods

		private Task NutrientSetSelected(ListNutrientSet arg, IHasNutrientSet previewSettings)
		{
			previewSettings.NutrientSetId = arg?.Id ?? 0;
			return Task.CompletedTask;
		}

		private Task NutrientSetForRiSelected(ListNutrientSet arg, PreviewSettingsServing previewSettings)
		{
			previewSettings.NutrientSetForRiId = arg?.Id ?? 0;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Writes the current culture's separators into the preview settings that match the
		/// entity's subtype. Only the analysis subtype also receives a thousand separator, and
		/// other subtypes are left unchanged. The working copy is updated through the API in every
		/// case, including when no branch matches.
		/// </summary>
		private async Task LoadCurrentCultureProperties()
		{
			switch (Entity.DomainSubTypeName)
			{
				case "LayoutComponentAnalysis":
					Entity.PreviewSettingsAnalysis.DecimalSign = GetCurrentDecimalSign();
					Entity.PreviewSettingsAnalysis.ThousandSeparator = GetCurrentThousandSeparator();
					break;
				case "LayoutComponentComposition":
					Entity.PreviewSettingsComposition.DecimalSign = GetCurrentDecimalSign();
					break;
				case "LayoutComponentGhs":
					Entity.PreviewSettingsGhs.DecimalSign = GetCurrentDecimalSign();
					break;
				case "LayoutComponentCompendium":
					Entity.PreviewSettingsCompendium.DecimalSign = GetCurrentDecimalSign();
					break;
				case "LayoutComponentServing":
					Entity.PreviewSettingsServing.DecimalSign = GetCurrentDecimalSign();
					break;
				case "LayoutComponentPackaging":
					Entity.PreviewSettingsPackaging.DecimalSign = GetCurrentDecimalSign();
					break;
			}

			await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity, new FunctionArgument());
		}

		private static string GetCurrentDecimalSign()
		{
			// Maps the current culture's decimal separator through BestmixDecimalSign and returns
			// the name of the result.
			return BestmixDecimalSign.ConvertDecimalSign(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Name;
		}

		private static string GetCurrentThousandSeparator()
		{
			// Uses the same converter for the culture's group separator and returns the name of
			// the result.
			return BestmixDecimalSign.ConvertDecimalSign(NumberFormatInfo.CurrentInfo.NumberGroupSeparator).Name;
		}

		#endregion nutrientSets methods
	}
}
