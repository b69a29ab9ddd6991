/*
 * Drives a create-labels wizard page where the user picks product master label definition rows and
 * chooses whether product communications are sent after the labels are created. The constructor
 * loads that choice from user settings into the shared wizard state. OnInitialized then builds a
 * form bound to that shared state and a grid over the rows. EvaluatePage checks that at least one
 * row is selected, asks the API to create the labels and stores the returned previews back in the
 * shared state. OnDeactivated writes the checkbox choice back to user settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Products;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateLabels
{
	/// <summary>
	/// The page is shown with the view of SelectCreateRecipeLabelsViewModel rather than a view of
	/// its own.
	/// </summary>
	[UseViewFrom(typeof(SelectCreateRecipeLabelsViewModel))]
	internal class SelectCreateProductLabelsViewModel : WizardExPageViewModelBase
	{
		private INorrorelFormContext _sendProductCommunicationsContext;
		private INorrorelGridContext _selectGridContext;
		/// <summary>
		/// Wizard state shared with the other pages: the source Entity, the
		/// CanSendProductCommunications flag and the created Labels.
		/// </summary>
		private readonly ISharedCreateLabels _sharedCreateLabel;
		private NorrorelObservableCollection<ProductMasterLabelDefinitionRow> _productMasterLabelDefinitionRows;

		public INorrorelFormContext SendProductCommunicationsContext
		{
			get => _sendProductCommunicationsContext;
			set
			{
				if (Equals(_sendProductCommunicationsContext, value))
				{
					return;
				}

				_sendProductCommunicationsContext = value;
				OnPropertyChanged(nameof(SendProductCommunicationsContext));
			}
		}

		public INorrorelGridContext SelectGridContext
		{
			get => _selectGridContext;
			set
			{
				if (Equals(_selectGridContext, value))
				{
					return;
				}

				_selectGridContext = value;
				OnPropertyChanged(nameof(SelectGridContext));
			}
		}

		private bool _showCanSendProductCommunicationsContext = true;

		public NorrorelObservableCollection<ProductMasterLabelDefinitionRow> ProductMasterLabelDefinitionRows
		{
			get => _productMasterLabelDefinitionRows;
			set
			{
				if (Equals(_productMasterLabelDefinitionRows, value))
				{
					return;
				}

				_productMasterLabelDefinitionRows = value;
				OnPropertyChanged(nameof(ProductMasterLabelDefinitionRows));
			}
		}

		public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_DeclarationSelections;

		public bool ShowCanSendProductCommunicationsContext
		{
			get => _showCanSendProductCommunicationsContext;
			set
			{
				if (_showCanSendProductCommunicationsContext == value)
				{
					return;
				}

				_showCanSendProductCommunicationsContext = value;
				OnPropertyChanged(nameof(ShowCanSendProductCommunicationsContext));
			}
		}

		public SelectCreateProductLabelsViewModel(
			ISharedCreateLabels sharedCreateLabel,
			List<ProductMasterLabelDefinitionRow> createLabelsProductMasterRows)
		{
			_sharedCreateLabel = sharedCreateLabel;
			ProductMasterLabelDefinitionRows = new NorrorelObservableCollection<ProductMasterLabelDefinitionRow>(createLabelsProductMasterRows);
			Header = BestmixToken.UILabel_SelectTheDeclarationSelections;
			// The setting is stored as JSON under the key's Name. When it deserializes to null,
			// the checkbox starts unchecked.
			_sharedCreateLabel.CanSendProductCommunications = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProduct_CanSendProductCommunications.Name).FromJson<bool?>(null) ?? false;
		}

		public override async Task OnInitialized()
		{
			await base.OnInitialized();
			// Both contexts are built only after base initialization, and each is assigned through
			// its property so the view is notified of the change.
			SendProductCommunicationsContext = CreateProductCommunicationsContext();
			SelectGridContext = CreateProductMasterGridContext();
		}

		private INorrorelFormContext CreateProductCommunicationsContext()
		{
			var formContext = new NorrorelFormContext<ISharedCreateLabels>();
			// The checkbox binds to the shared state itself, so ticking it changes the same flag
			// that OnDeactivated persists and other pages can read.
			formContext.AddFieldCheckBox(BestmixToken.Field_SendLabelsProductsAfterCreation, form => form.CanSendProductCommunications)
				.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixDomainType.Label.Image, BestmixToken.Field_SendLabelsProductsAfterCreation, BestmixToken.MsgBox_SendLabelsProductsAfterCreationMessage, this));
			formContext.Entity = _sharedCreateLabel;
			return formContext;
		}

		private INorrorelGridContext CreateProductMasterGridContext()
		{
			var gridContext = new NorrorelGridContext<ProductMasterLabelDefinitionRow>();
			// Rows whose IsReadOnly is true cannot be ticked one by one. The bulk callback
			// UseRecipeLabelSettingChanged still sets Use on every visible row.
			gridContext.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.Use, true, null, true, UseRecipeLabelSettingChanged)
				.WithShowCheckboxAutoFilterOptions(true)
				.WithDynamicIsReadonly<ProductMasterLabelDefinitionRow>(x => x.IsReadOnly);

			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description.Text);
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription.Text).WithIsVisible(false);
			gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
			gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DescriptionOrNoDescription);
			gridContext.AddFieldLabel(BestmixDomainType.ProductMaster.TranslateToken, x => x.ProductMaster.DisplayValue);
			gridContext.AddFieldLabel(BestmixDomainType.LabelDefinition.TranslateToken, x => x.LabelDefinition.DescriptionOrNoDescription);
			gridContext.AddFieldLabel(BestmixDomainType.DeclarationSet.TranslateToken, x => x.DeclarationSet.DescriptionOrNoDescription);
			gridContext.AddFieldLabel(BestmixDomainType.AlternativeSet.TranslateToken, x => x.AlternativeSet.DescriptionOrNoDescription);
			// extra fields
			gridContext.AddFieldLabel(BestmixToken.Field_MainLanguage, x => x.Language1.DescriptionOrNoDescription);
			gridContext.AddFieldLabel(BestmixToken.Field_ExtraLanguages, x => x.ExtraLanguagesDisplayValue).WithWidthInPixels(200);
			// food or pet food licence fields
			if (Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
			{
				gridContext.AddFieldLabel(BestmixToken.Navigation_Servings, x => x.ServingsDisplayValue).WithWidthInPixels(200);
			}
			// Column layout and filters are saved under a key specific to this grid.
			gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Product_SelectCreateProductLabelsGrid);
			// A lambda is used so the grid reads the current collection each time, which picks up
			// a replaced ProductMasterLabelDefinitionRows.
			gridContext.DynamicItems = () => ProductMasterLabelDefinitionRows;
			return gridContext;
		}

		private void UseRecipeLabelSettingChanged(bool use)
		{
			// Only rows left after the grid's filtering are affected. With 10 rows and a filter
			// showing 3, a bulk tick sets Use on those 3 alone. A null result leaves every row
			// unchanged.
			var visibleProductMasterRows = SelectGridContext.VisibleItems();
			if (visibleProductMasterRows == null)
			{
				return;
			}
			// The matching rows are copied to a list first, so changing Use cannot disturb the
			// enumeration.
			foreach (var item in ProductMasterLabelDefinitionRows.Where(x => visibleProductMasterRows.Contains(x)).ToList())
			{
				item.Use = use;
			}
		}

		public override async Task<bool> EvaluatePage()
		{
			// Errors are cleared up front so a page that passes shows no messages from an earlier
			// attempt.
			Errors.Clear(); // clear any (stale) errors
			if (!IsInitialized)
			{
				return false;
			}

			if (!await base.EvaluatePage())
			{
				return false;
			}

			// At least one row must have Use set. Otherwise the page shows an error and stays put.
			if (!ProductMasterLabelDefinitionRows.Any(x => x.Use))
			{
				Errors.Add(BestmixToken.ErrMsg_CreateLabelsMissingDeclarationSelections);
				return false;
			}

			// Entity is read as a Product, giving null when it is not one, and its ProductMasterId
			// is taken through a direct cast to Formula. Only the ticked rows are sent.
			var arg = new ProductCreateProductLabelsArg(
				_sharedCreateLabel.Entity as Product,
				((Formula)_sharedCreateLabel.Entity).ProductMasterId,
				ProductMasterLabelDefinitionRows.Where(x => x.Use).ToList());
			// The call returns the same argument type with CreatedLabels filled in.
			var result = await ApiClient.ExecuteTypedFunction<ProductCreateProductLabelsArg, ProductCreateProductLabelsArg>(ApiFunction.ProductCreateProductLabels, new Product(), arg);
			// The created labels are stored as preview labels for later pages in the wizard.
			_sharedCreateLabel.Labels = result.CreatedLabels.Cast<Bestmix.Domain.Dtos.Labeling.IPreviewLabel>().ToList();
			return true;
		}

		public override async Task OnDeactivated(bool close)
		{
			await base.OnDeactivated(close);
			// The flag is saved as JSON under the same key the constructor reads, so the choice
			// carries over to the next time the wizard is opened.
			UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsProduct_CanSendProductCommunications.Name, _sharedCreateLabel.CanSendProductCommunications.ToJson());
		}
	}
}
