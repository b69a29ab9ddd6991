/*
 * Builds and runs the editable grid of default label selection rows held in the configuration
 * entity's recipe label settings. Creating the grid context loads folders, languages, label
 * definitions and declaration sets, and wires each column to a change handler that writes ids onto
 * the row. It also wires a decorator that colours cells with missing required values or overridden
 * sets. Picking a label definition copies that definition's declaration and alternative set ids
 * onto the row, then rebuilds the alternative sets the row may choose from. A menu button adds
 * rows only when every existing row is complete, and a context menu removes the selected rows
 * after the user confirms.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Jaldatia.Shared.Environment;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Bestmix.Domain.DomainObjects.Configuration>
{
	/// <summary>
	/// Each compare handler below first copies the selection into its matching Show...Values
	/// property, then awaits FlagIsDirty with the same flag.
	/// </summary>
	private async Task OnIsCompareRecipeInputParametersSelected(bool isSelected)
	{
		ShowInputParametersValues = isSelected;
		await FlagIsDirty(isSelected);
	}

	private async Task OnIsCompareRecipeResultParametersSelected(bool isSelected)
	{
		ShowResultParametersValues = isSelected;
		await FlagIsDirty(isSelected);
	}

	private async Task OnIsCompareRecipeExternalSumSelected(bool isSelected)
	{
		ShowExternalSumValues = isSelected;
		await FlagIsDirty(isSelected);
	}

	private async Task OnIsCompareRecipeExternalRatioSelected(bool isSelected)
	{
		ShowExternalRatioValues = isSelected;
		await FlagIsDirty(isSelected);
	}

	private async Task OnIsCompareRecipeExternalCombinationSelected(bool isSelected)
	{
		ShowExternalCombinationValues = isSelected;
		await FlagIsDirty(isSelected);
	}

	private async Task OnIsCompareRecipeDeclarationSelected(bool isSelected)
	{
		ShowDeclarationValues = isSelected;
		await FlagIsDirty(isSelected);
	}

	private async Task CreateDefaultLabelSelectionGridContext()
	{
		IList<ListFolder> source = await base.ApiClient.GetListObjects<ListFolder>();
		// Only folders for the Label domain type are kept, then permissions on FolderId narrow
		// them further.
		List<ListFolder> list = source.Where((ListFolder x) => x.DomainTypeName == BestmixDomainType.Label.Name).ToList();
		list = base.Permissions.FilterForGivenDomainTypeSecurityProperty(list, BestmixDomainType.Label, "FolderId");
		_ = new NorrorelFilter<ListFolder>((System.Linq.Expressions.Expression<Func<ListFolder, object>>)((ListFolder x) => x.DomainTypeName), NorrorelFilterOperator.EqualTo, "Label");
		// The three lookup lists are fetched one after another, each awaited before the next
		// request starts.
		IList<ListDataLanguage> languages = await base.ApiClient.GetListObjects<ListDataLanguage>();
		IList<ListLabelDefinition> labelDefinitions = await base.ApiClient.GetListObjects<ListLabelDefinition>();
		IList<ListDeclarationSet> declarationSets = await base.ApiClient.GetListObjects<ListDeclarationSet>();
		NorrorelGridContext<RecipeLabelSettingsValue> norrorelGridContext = new NorrorelGridContext<RecipeLabelSettingsValue>();
		norrorelGridContext.AddFieldForeignKeyLookup(this, NorrorelTranslateToken.Field_Folder, (RecipeLabelSettingsValue x) => x.Folder, list, OnFolderChanged, isRequired: true).WithDecorator((RowCellValue x) => Decorating(x, "FolderId"));
		norrorelGridContext.AddFieldForeignKeyLookup(this, BestmixToken.UiLabel_LabelDefinition, (RecipeLabelSettingsValue x) => x.LabelDefinition, labelDefinitions, OnLabelDefinitionChanged, isRequired: true).WithDecorator((RowCellValue x) => Decorating(x, "LabelDefinitionId"));
		// The decorator gets OverrideDeclarationSet, so an overridden declaration set shows yellow
		// unless the required-value check marks the cell red first.
		norrorelGridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_DeclarationSet, (RecipeLabelSettingsValue x) => x.DisplayDeclarationSet, declarationSets, DeclarationSetChanged).WithDecorator((RowCellValue x) => Decorating(x, "DeclarationSetId", ((RecipeLabelSettingsValue)x.CurrentRow).OverrideDeclarationSet));
		// Items come from each row's own AlternativeSets, which InitializeAlternativeSetLists
		// fills. Allowing null input and the clear button lets OnAlternativeSetChanged receive
		// null.
		norrorelGridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_AlternativeSet, (RecipeLabelSettingsValue x) => x.DisplayAlternativeSet, (RecipeLabelSettingsValue x) => x.AlternativeSets, OnAlternativeSetChanged, isRequired: false).WithDecorator((RowCellValue x) => Decorating(x, "AlternativeSetId", ((RecipeLabelSettingsValue)x.CurrentRow).OverrideAlternativeSet)).WithAllowNullInput(true).ShowClearButton = true;
		norrorelGridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_MainLanguage, (RecipeLabelSettingsValue x) => x.Language1, languages, OnLanguage1Changed, isRequired: true);
		// One-way binding means the displayed value only changes through the select and clear
		// commands. Each row decides through IsMultiSelectReadOnly whether the cell is editable.
		norrorelGridContext.AddFieldMultiSelect(BestmixToken.Field_ExtraLanguages, (RecipeLabelSettingsValue x) => x.ExtraLanguagesDisplayValue, CommandBuilder.CreateAsync((object x) => LabelSelectionCommandProvider.SelectExtraLanguages(this, x)), CommandBuilder.CreateAsync(LabelSelectionCommandProvider.ClearExtraLanguages), isReadOnly: false).WithIsOneWayBinding(isOneWayBinding: true).WithDynamicIsReadonly((RecipeLabelSettingsValue x) => x.IsMultiSelectReadOnly);
		// The servings column is added only when the FoodOrPetFood feature is present.
		if (base.Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
		{
			norrorelGridContext.AddFieldMultiSelect(BestmixToken.Navigation_Servings, (RecipeLabelSettingsValue x) => x.ServingsDisplayValue, CommandBuilder.CreateAsync((object x) => LabelSelectionCommandProvider.SelectServings(this, x)), CommandBuilder.CreateAsync(LabelSelectionCommandProvider.ClearServings), isReadOnly: false).WithIsOneWayBinding(isOneWayBinding: true).WithDynamicIsReadonly((RecipeLabelSettingsValue x) => x.IsMultiSelectReadOnly);
		}
		norrorelGridContext.EmptyStatesManager.ViewSize = EEmptyStatesViewSize.Small;
		norrorelGridContext.ShowEditorButtonsAlways = true;
		// A lambda is used so the grid reads the current collection each time, including one that
		// AddDefaultLabelSelection creates later.
		norrorelGridContext.DynamicItems = (() => Entity.Settings.RecipeLabelSettings);
		norrorelGridContext.ShowAutoFilterRow = true;
		// The remove command is also bound to the Delete key.
		norrorelGridContext.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(BestmixToken.Button_RemoveSelections, NorrorelImage.Delete, CommandBuilder.CreateAsync(RemoveDefaultLabelSelections, null, Key.Delete), () => true));
		norrorelGridContext.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Configuration_Settings_DefaultLabelSelectionGrid);
		DefaultLabelSelectionGridContext = norrorelGridContext;
	}

	private void CreateAddLabelButton()
	{
		NorrorelMenuItemCollection norrorelMenuItemCollection = new NorrorelMenuItemCollection();
		norrorelMenuItemCollection.Add(new NorrorelMenuButton(BestmixToken.UiLabel_AddLabelSelection, NorrorelImage.Plus, CommandBuilder.Create(AddDefaultLabelSelection), () => true));
		LabelButtons = norrorelMenuItemCollection;
	}

	private void AddDefaultLabelSelection()
	{
		// The collection is created on first use so the Add call below has a target.
		if (base.Entity.Settings.RecipeLabelSettings == null)
		{
			base.Entity.Settings.RecipeLabelSettings = new RecipeLabelSettingsValueCollection();
		}
		// A new row starts with Use set and the main language taken from _wds.DataLanguageId. It
		// is added only if CanAddRow finds no incomplete row.
		if (CanAddRow(base.Entity.Settings.RecipeLabelSettings))
		{
			base.Entity.Settings.RecipeLabelSettings.Add(new RecipeLabelSettingsValue
			{
				Language1Id = _wds.DataLanguageId.Value,
				Use = true
			});
		}
	}

	private Task OnFolderChanged(RecipeLabelSettingsValue row, ListFolder value)
	{
		// When the id is unchanged, the method returns without writing to the row.
		if (row.FolderId == ((ListObject)value).Id)
		{
			return Task.CompletedTask;
		}
		row.FolderId = ((ListObject)value).Id;
		return Task.CompletedTask;
	}

	private async Task OnLabelDefinitionChanged(RecipeLabelSettingsValue row, ListLabelDefinition value)
	{
		// If the id is unchanged, the method returns before the API call below.
		if (row.LabelDefinitionId == ((ListObject)value)?.Id)
		{
			return;
		}
		row.LabelDefinitionId = ((ListObject)value).Id;

		// The full definition is loaded so its declaration and alternative set ids can be copied
		// onto the row. The list of alternative sets is rebuilt because the displayed declaration
		// set may now differ.
		LabelDefinition val = await base.ApiClient.Get<LabelDefinition>(row.LabelDefinitionId, onlyAlwaysAvailableFields: false);
		row.LabelDefinitionDeclarationSetId = val.DeclarationSetId;
		row.LabelDefinitionAlternativeSetId = val.AlternativeSetId;
		await InitializeAlternativeSetLists(row);
	}

	private Task OnAlternativeSetChanged(RecipeLabelSettingsValue row, ListAlternativeSet value)
	{
		if (row.DisplayAlternativeSetId == ((ListObject)value)?.Id)
		{
			return Task.CompletedTask;
		}
		// Picking a set other than the definition's own is stored as an override. For example, if
		// the definition has set 7 and the user picks 9, AlternativeSetId becomes 9.
		if (value != null && row.LabelDefinitionAlternativeSetId != ((ListObject)value)?.Id)
		{
			row.AlternativeSetId = ((ListObject)value)?.Id;
		}
		else
		{
			// Picking the definition's own set (7) stores null with the cleared flag false.
			// Clearing the cell stores null with the cleared flag true, but only when the row has
			// a definition declaration set id; otherwise nothing changes.
			int? declarationSetId = row.LabelDefinitionDeclarationSetId;
			if (declarationSetId.HasValue && value == null)
			{
				row.AlternativeSetId = null;
				row.AlternativeSetIsCleared = true;
			}
			else if (value != null)
			{
				row.AlternativeSetId = null;
				row.AlternativeSetIsCleared = false;
			}
		}
		return Task.CompletedTask;
	}

	public async Task InitializeAlternativeSetLists(NorrorelObservableCollection<RecipeLabelSettingsValue> rowsToFill)
	{
		// Rows are filled one at a time, and each row awaits its own API calls.
		foreach (RecipeLabelSettingsValue item in rowsToFill)
		{
			await InitializeAlternativeSetLists(item);
		}
	}

	private async Task InitializeAlternativeSetLists(RecipeLabelSettingsValue row)
	{
		// A row with no displayed declaration set, or one the user cannot read, gets an empty list
		// rather than null.
		if (!row.DisplayDeclarationSetId.HasValue || ((ListObject)row.DisplayDeclarationSet)?.HasReadPermission == false)
		{
			row.AlternativeSets = new List<ListAlternativeSet>();
			return;
		}
		DeclarationSet declSet = await base.ApiClient.Get<DeclarationSet>(row.DisplayDeclarationSetId.Value, onlyAlwaysAvailableFields: false);
		IList<ListAlternativeSet> altSets = await base.ApiClient.GetListObjects<ListAlternativeSet>();
		// Only alternative sets that the declaration set allows are kept. For example, if it
		// allows ids {3, 5} and the list holds ids 1 to 6, the row gets 3 and 5. The HashSet keeps
		// each lookup cheap.
		HashSet<int> altSetIds = new HashSet<int>(declSet.AvailableAlternativeSets.EntityIds);
		row.AlternativeSets = altSets.Where((ListAlternativeSet x) => altSetIds.Contains(((ListObject)x).Id)).ToList();
	}

	private Task OnLanguage1Changed(RecipeLabelSettingsValue row, ListDataLanguage value)
	{
		if (row.Language1Id == ((ListObject)value).Id)
		{
			return Task.CompletedTask;
		}
		row.Language1Id = ((ListObject)value).Id;
		return Task.CompletedTask;
	}

	private Task RemoveDefaultLabelSelections()
	{
		// The selection is copied first because removing rows from the entity collection can
		// change SelectedItems during the loop.
		List<RecipeLabelSettingsValue> list = DefaultLabelSelectionGridContext.SelectedItems.ToList();
		if (list.IsNullOrEmpty())
		{
			return Task.CompletedTask;
		}
		// GetValueOrDefault treats a dialog that returns null the same as No, so rows are removed
		// only on an explicit Yes.
		if (base.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectionsConfirmation, BestmixToken.Button_RemoveSelections, MsgBoxButton.YesNo, MsgBoxImage.Question).GetValueOrDefault())
		{
			foreach (RecipeLabelSettingsValue item in list)
			{
				base.Entity.Settings.RecipeLabelSettings.Remove(item);
			}
		}
		return Task.CompletedTask;
	}

	/// <summary>
	/// The checks run in order, so a missing required value (red) wins over the override highlight
	/// (yellow). For example, a DeclarationSetId cell with no displayed id is red even when
	/// isOverridden is true. A null result means the cell gets no decoration.
	/// </summary>
	public static NorrorelGridCellDecoration Decorating(RowCellValue rowCell, string fieldName, bool? isOverridden = null)
	{
		RecipeLabelSettingsValue recipeLabelSettingsValue = rowCell.CurrentRow.Cast<RecipeLabelSettingsValue>();
		if (fieldName == "FolderId" && recipeLabelSettingsValue.Folder == null)
		{
			return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
		}
		if (fieldName == "LabelDefinitionId" && recipeLabelSettingsValue.LabelDefinition == null)
		{
			return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
		}
		int? emptyDeclSet = recipeLabelSettingsValue.DisplayDeclarationSetId;
		if (fieldName == "DeclarationSetId" && !emptyDeclSet.HasValue)
		{
			return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
		}
		if (fieldName == "Language1Id" && recipeLabelSettingsValue.Language1 == null)
		{
			return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
		}
		if (fieldName == "DeclarationSetId" && isOverridden == true)
		{
			return new NorrorelGridCellDecoration(BestmixColor.GridCellColorYellow);
		}
		if (fieldName == "AlternativeSetId" && isOverridden == true)
		{
			return new NorrorelGridCellDecoration(BestmixColor.GridCellColorYellow);
		}
		return null;
	}

	private static bool HasLabelSelectionRowChanges(RecipeLabelSettingsValue rowA, RecipeLabelSettingsValue rowB)
	{
		// The scalar ids are compared directly. Extra languages are compared as sets, so order and
		// duplicates are ignored: [1,2] and [2,1,1] count as equal.
		if (rowA.Use != rowB.Use || rowA.LabelDefinitionId != rowB.LabelDefinitionId || rowA.FolderId != rowB.FolderId || rowA.DeclarationSetId != rowB.DeclarationSetId || rowA.AlternativeSetId != rowB.AlternativeSetId || rowA.Language1Id != rowB.Language1Id || !rowA.ExtraLanguageIds.EntityIds.ToHashSet().SetEquals(rowB.ExtraLanguageIds.EntityIds))
		{
			return true;
		}
		// Servings are compared as sets too, and only after every other field has matched.
		return !((IEnumerable<int>)rowA.ServingIds.EntityIds).ToHashSet().SetEquals(rowB.ServingIds.EntityIds);
	}

	/// <summary>
	/// Returns false at the first incomplete row, where folder, definition or main language is 0,
	/// or the displayed declaration set is null or 0. An empty collection returns true.
	/// </summary>
	private bool CanAddRow(RecipeLabelSettingsValueCollection labelSettingRows)
	{
		foreach (RecipeLabelSettingsValue item in (IEnumerable<RecipeLabelSettingsValue>)labelSettingRows)
		{
			if (item.FolderId == 0 || item.LabelDefinitionId == 0)
			{
				return false;
			}
			int? displayDeclarationSetId = item.DisplayDeclarationSetId;
			if (!displayDeclarationSetId.HasValue)
			{
				return false;
			}
			displayDeclarationSetId = item.DisplayDeclarationSetId;
			if (displayDeclarationSetId != 0)
			{
				if (item.Language1Id == 0)
				{
					return false;
				}
				continue;
			}
			return false;
		}
		return true;
	}
}
