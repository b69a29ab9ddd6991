/*
 * View model for editing a nutrient reference table, with a general tab and a grid of nutrient
 * reference values. OnInitialized picks the starting tab, builds the add-nutrient button and the
 * grid context, whose rows are read from NutrientReferenceValuesCollection. Adding, removing and
 * editing values all go through shared functions run against Entity. After a successful add or
 * remove, the collection is rebuilt from Entity.NutrientReferenceValues so the grid shows the
 * changed entity. Tab validation reports bound fields only for the general tab.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management;

public class NutrientReferenceTableEditViewModel : EditViewModelBase<NutrientReferenceTable>, IHasTabIndexValidation
{
	/// <summary>
	/// Tab indices; OnInitialized and GetFieldsOnTab use the literals 0 and 1 that match these
	/// values.
	/// </summary>
	public const int TabIndexGeneral = 0;
	public const int TabIndexReferenceValues = 1;
	private int selectedTabIndexField;
	private NorrorelGridContext<NutrientReferenceValue> referenceValuesFormContextField;
	private NorrorelMenuItemCollection referenceValuesButtonsField;
	private NorrorelObservableCollection<NutrientReferenceValue> nutrientReferenceValuesCollectionField;
	private IList filteredNutrientReferenceValuesField;

	public int SelectedTabIndex
	{
		get => this.selectedTabIndexField;
		set
		{
			if (this.selectedTabIndexField == value)
				return;
			this.selectedTabIndexField = value;
			this.OnPropertyChanged(nameof(SelectedTabIndex));
		}
	}

	public NorrorelGridContext<NutrientReferenceValue> ReferenceValuesFormContext
	{
		get => this.referenceValuesFormContextField;
		set
		{
			if (object.Equals((object) this.referenceValuesFormContextField, (object) value))
				return;
			this.referenceValuesFormContextField = value;
			this.OnPropertyChanged(nameof(ReferenceValuesFormContext));
		}
	}

	public NorrorelMenuItemCollection ReferenceValuesButtons
	{
		get => this.referenceValuesButtonsField;
		private set
		{
			if (object.Equals((object) this.referenceValuesButtonsField, (object) value))
				return;
			this.referenceValuesButtonsField = value;
			this.OnPropertyChanged(nameof(ReferenceValuesButtons));
		}
	}

	public NorrorelObservableCollection<NutrientReferenceValue> NutrientReferenceValuesCollection
	{
		get => this.nutrientReferenceValuesCollectionField;
		protected set
		{
			if (object.Equals((object) this.nutrientReferenceValuesCollectionField, (object) value))
				return;
			this.nutrientReferenceValuesCollectionField = value;
			this.OnPropertyChanged(nameof(NutrientReferenceValuesCollection));
		}
	}

	/// <summary>
	/// Toolbar for the reference values grid, holding only the add-nutrient flyout button.
	/// </summary>
	private NorrorelMenuItemCollection CreateLookupButtons()
	{
		NorrorelMenuItemCollection collection = new NorrorelMenuItemCollection();
		collection.Add(this.CreatePlusButton());
		return collection;
	}

	public IList FilteredNutrientReferenceValues
	{
		get => this.filteredNutrientReferenceValuesField;
		set
		{
			if (object.Equals((object) this.filteredNutrientReferenceValuesField, (object) value))
				return;
			this.filteredNutrientReferenceValuesField = value;
			this.OnPropertyChanged(nameof(FilteredNutrientReferenceValues));
		}
	}

	private NorrorelMenuFlyoutButton CreatePlusButton()
	{
		NorrorelTranslateToken header = BestmixToken.UiLabel_AddNutrient;
		ISelectModelsFromSearchableFlyoutViewModel asmFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>();
		// Selected nutrients are sent as a list of their Ids. The grid is refreshed only when the
		// shared function reports Success, so a failed add leaves the displayed rows unchanged.
		asmFlyout.EntitiesSelected += async (object sender, EntitiesSelectedEventArgs args) =>
		{
			if (
				(
					await this.ExecuteSharedFunction<NutrientReferenceTable>(
						SharedFunction.AddNutrientReferenceValues,
						this.Entity,
						new FunctionArgument().WithIntList(
							args.Entities.Select(x => x.Id)
						)
					)
					).Success)
				this.RefreshNutrientReferencesGridContext();
		};

		return NorrorelPlusButtonBuilder.Create(header, asmFlyout);
	}

	/// <summary>
	/// Copies the entity's current values into a new collection instance, so the setter sees a
	/// different object and raises the change notification.
	/// </summary>
	private void RefreshNutrientReferencesGridContext()
		=> this.NutrientReferenceValuesCollection = new NorrorelObservableCollection<NutrientReferenceValue>(this.Entity.NutrientReferenceValues);

	public override async Task OnAfterEntityOpened()
	{
		await base.OnAfterEntityOpened();
		this.RefreshNutrientReferencesGridContext();
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// A newly created table opens on the general tab (0); an existing one opens on the
		// reference values tab (1).
		this.SelectedTabIndex = this.IsNewlyCreatedEntity ? 0 : 1;
		this.ReferenceValuesButtons = this.CreateLookupButtons();
		
		this.ReferenceValuesFormContext = this.BuildReferenceValuesGridContext();
		// Takes the collection instance present at this moment.
		// RefreshNutrientReferencesGridContext later assigns a new instance to
		// NutrientReferenceValuesCollection and does not set this property.
		this.FilteredNutrientReferenceValues = this.NutrientReferenceValuesCollection;
	}

	private NorrorelGridContext<NutrientReferenceValue> BuildReferenceValuesGridContext()
	{
		NorrorelGridContext<NutrientReferenceValue> ctx = new NorrorelGridContext<NutrientReferenceValue>();
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.Description);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescription)
			.WithIsVisible(false);
		// The number of decimals is read per row from that row's display formatter. Each user edit
		// of a cell calls OnNutrientValueChanged.
		ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.VisualValue, true, 
			x => x.NutrientDisplayFormatter.AbsoluteNumberOfDecimals, onGridCellUserEdited: OnNutrientValueChanged);
		ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.AbsoluteUnit.DescriptionOrNoDescription);

		// A lambda rather than a fixed list: it reads the property each time it is called, so the
		// grid picks up the new instance created by each refresh.
		ctx.DynamicItems = () => this.NutrientReferenceValuesCollection;
		// The remove command acts on the grid's current selection. Its availability is tied to
		// HasAccessRead.
		ctx.ContextMenuItems = new NorrorelMenuItemCollection(
			new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete,
					CommandBuilder.CreateAsync(() => this.RemoveEntities(ctx.SelectedItems)), 
				hasAccess: () => this.HasAccessRead)
		);
		// Column layout and other grid settings are stored under a key specific to this grid.
		ctx.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.NutrientReferenceTable_Edit_NutrientReferenceValuesGrid);
		return ctx;
	}

	/// <summary>
	/// Sends the edited row's DomainKey and its VisualValue to the shared function. The result is
	/// not checked and the collection is not rebuilt afterwards.
	/// </summary>
	private async Task OnNutrientValueChanged(RowCellValue arg)
	{
		NutrientReferenceValue nutRefVal = (NutrientReferenceValue)arg.CurrentRow;

		await this.ExecuteSharedFunction<NutrientReferenceTable>(
			SharedFunction.SetBaseValueOfNutrientReferenceValues,
			this.Entity,
			new FunctionArgument()
				.WithString(nutRefVal.DomainKey)
				.WithDouble(nutRefVal.VisualValue)
		);
	}

	private async Task RemoveEntities(NorrorelObservableCollection<NutrientReferenceValue> selectedItems)
	{
		// A null or empty selection returns before any dialog is shown.
		if (selectedItems.IsNullOrEmpty())
			return;

		// ShowMessageBox returns a nullable bool; a null result counts as No, the same as an
		// explicit No.
		if (this.DialogProvider.ShowMessageBox(
				    this,
				    BestmixToken.MsgBox_RemoveSelectedNutrients,
				    BestmixToken.MsgBox_RemoveSelectedNutrientsTitle,
				    MsgBoxButton.YesNo,
				    MsgBoxImage.Question
			    ) ?? false)
		{
			// Rows are identified by DomainKey rather than Id. The grid is refreshed only on
			// Success.
			if (
				(
					await this.ExecuteSharedFunction<NutrientReferenceTable>(
						SharedFunction.RemoveNutrientReferenceValues,
						this.Entity,
						new FunctionArgument()
							.WithStringList(
								selectedItems.Select(x => x.DomainKey)
							)
					)
					).Success
			) this.RefreshNutrientReferencesGridContext();
		}
	}

	/// <summary>
	/// Only tab 0 returns fields, namely those bound in HeaderFormContext. Tab 1 or any other index
	/// gets an empty list, so it contributes no fields to validation.
	/// </summary>
	public List<string> GetFieldsOnTab(int tabIndex)
	{
		if (tabIndex == 0)
			return this.TabValidator.GetBoundFields(new INorrorelFormContext[1]
			{
				(INorrorelFormContext) this.HeaderFormContext
			});
		return new List<string>();
	}

	/// <summary>
	/// Ten error flags, which leaves room beyond the two tabs defined here.
	/// </summary>
	public bool[] TabErrors { get; } = new bool[10];
}
