/*
 * Edits the parameter selections on a ration template's feeding sheet. A grid writes each change
 * to From, Till, Step or Default through an API call as soon as the cell is edited, and there is
 * also an add button and a remove context action. Setup runs in OnInitialized after base
 * initialization and builds the button first, then the grid. Every add, edit and remove calls
 * ExecuteFunction with the current Entity and a FunctionArgument. Grid rows come lazily from
 * Entity.ParameterSelectionFeedingSheet.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Management.FormulaTemplates;

public class ParameterSelectionFeedingSheetViewModel : EditViewModelPartBase<RationTemplate>
{
	private NorrorelMenuItemCollection buttons;

	private NorrorelGridContext<ParameterSelectionFeedingSheetValue> parameterSelectionGridContext;

	public NorrorelMenuItemCollection Buttons
	{
		get
		{
			return buttons;
		}
		set
		{
			if (!object.Equals(buttons, value))
			{
				buttons = value;
				OnPropertyChanged("Buttons");
			}
		}
	}

	public NorrorelGridContext<ParameterSelectionFeedingSheetValue> ParameterSelectionGridContext
	{
		get
		{
			return parameterSelectionGridContext;
		}
		set
		{
			if (!object.Equals(parameterSelectionGridContext, value))
			{
				parameterSelectionGridContext = value;
				OnPropertyChanged("ParameterSelectionGridContext");
			}
		}
	}

	/// <summary>
	/// Base initialization is awaited before the button and grid are created.
	/// </summary>
	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		CreateParameterSelection();
		CreateParameterSelectionGridContext();
	}

	private void CreateParameterSelection()
	{
		Buttons = new NorrorelMenuItemCollection { CreatePlusButton() };
	}

	private NorrorelMenuFlyoutButton CreatePlusButton()
	{
		ISelectModelsFromSearchableFlyoutViewModel handler = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListParameter>();
		// The flyout's parameter list is narrowed by the filter that
		// ParameterFilterHelper.ParameterFilterNumericNoReport returns.
		handler.Filter = ParameterFilterHelper.ParameterFilterNumericNoReport();
		handler.EntitiesSelected += async delegate(object sender, EntitiesSelectedEventArgs args)
		{
			// The ids of the chosen parameters are sent with the current Entity, and the actual
			// adding is left to the API function.
			await ExecuteFunction(ApiFunction.AddParametersToFeedingSheetCollection, base.Entity, new FunctionArgument().WithIntList(args.Entities.Select((IListObject x) => x.Id)));
		};
		return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddParameter, handler);
	}

	private void CreateParameterSelectionGridContext()
	{
		NorrorelGridContext<ParameterSelectionFeedingSheetValue> norrorelGridContext = new NorrorelGridContext<ParameterSelectionFeedingSheetValue>();
		norrorelGridContext.AddSubEntityLookupEditFields((ParameterSelectionFeedingSheetValue x) => x.Parameter, null, isSortable: true);
		// Each numeric column formats its value with the row parameter's NumberOfDecimals. On
		// edit, it passes its property name, which ParameterValuePropertyEdited uses both to
		// choose the value type and as the name sent to the API.
		norrorelGridContext.AddFieldNumeric(BestmixToken.Field_From, (ParameterSelectionFeedingSheetValue x) => x.VisualFeedingSheetFrom, isEditable: true, (ParameterSelectionFeedingSheetValue x) => x.Parameter.NumberOfDecimals, (RowCellValue arg) => ParameterValuePropertyEdited(arg, "VisualFeedingSheetFrom"));
		norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Till, (ParameterSelectionFeedingSheetValue x) => x.VisualFeedingSheetTill, isEditable: true, (ParameterSelectionFeedingSheetValue x) => x.Parameter.NumberOfDecimals, (RowCellValue arg) => ParameterValuePropertyEdited(arg, "VisualFeedingSheetTill"));
		norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Step, (ParameterSelectionFeedingSheetValue x) => x.VisualFeedingSheetStep, isEditable: true, (ParameterSelectionFeedingSheetValue x) => x.Parameter.NumberOfDecimals, (RowCellValue arg) => ParameterValuePropertyEdited(arg, "VisualFeedingSheetStep"));
		// The folder is shown read-only and has no edit callback.
		norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, (ParameterSelectionFeedingSheetValue x) => x.Parameter.Folder.DisplayValue);
		norrorelGridContext.AddFieldCheckBox(BestmixToken.Field_Default, (ParameterSelectionFeedingSheetValue x) => x.IsDefault, isEditable: true, (RowCellValue arg) => ParameterValuePropertyEdited(arg, "IsDefault"));
		// The grid reads from Entity each time the delegate runs, so rows follow whatever the
		// current template holds.
		norrorelGridContext.DynamicItems = () => Entity.ParameterSelectionFeedingSheet;
		norrorelGridContext.ContextMenuItems = new NorrorelMenuItemCollection
		{
			new NorrorelMenuButton(BestmixToken.Button_RemoveParameters, NorrorelImage.Delete, base.CommandBuilder.CreateAsync(async delegate ()
			{
				await RemoveParameterSelections();
			}, null, Key.Delete), () => HasAccessUpdate)
		};
		ParameterSelectionGridContext = norrorelGridContext;
	}

	/// <summary>
	/// The property name decides how the cell value is read: "IsDefault" is unboxed as bool, and
	/// every other name is cast to double?. Either way the value is sent with the row's ParameterId
	/// and the property name. For example, setting Step to 0.5 on parameter 12 sends 12, 0.5 and
	/// "VisualFeedingSheetStep". A null numeric cell is passed on as null.
	/// </summary>
	private async Task ParameterValuePropertyEdited(RowCellValue arg, string propertyName)
	{
		ParameterSelectionFeedingSheetValue row = (ParameterSelectionFeedingSheetValue)arg.CurrentRow;
		if (propertyName == "IsDefault")
		{
			bool value = (bool)arg.CellValue;
			await ExecuteFunction(ApiFunction.SetTemplateFeedingSheetCalculationProperty, base.Entity, new FunctionArgument().WithInt(row.ParameterId).WithBool(value).WithString(propertyName));
		}
		else
		{
			double? value2 = (double?)arg.CellValue;
			await ExecuteFunction(ApiFunction.SetTemplateFeedingSheetCalculationProperty, base.Entity, new FunctionArgument().WithInt(row.ParameterId).WithDouble(value2).WithString(propertyName));
		}
	}

	private async Task RemoveParameterSelections()
	{
		IEnumerable<ParameterSelectionFeedingSheetValue> items = ParameterSelectionGridContext?.SelectedItems;
		// When nothing is selected, the dialog is skipped. Otherwise the rows are removed only if
		// the user answers Yes.
		if (!items.IsNullOrEmpty() && base.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedParameters, BestmixToken.MsgBox_RemoveSelectedParametersTitle, MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
		{
			// Rows are identified for removal by their DomainKey strings, not by parameter ids.
			await ExecuteFunction(ApiFunction.RemoveParametersFromFeedingSheetCollection, base.Entity, new FunctionArgument().WithStringList(items.Select((ParameterSelectionFeedingSheetValue row) => row.DomainKey)));
			// The grid selection is cleared only after the awaited removal call has returned.
			ParameterSelectionGridContext.ResetSelectedItem();
		}
	}
}
