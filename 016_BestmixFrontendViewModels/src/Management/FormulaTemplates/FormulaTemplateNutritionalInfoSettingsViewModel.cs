/*
 * Shows a formula template's additional nutritional information settings as a master grid and a
 * detail grid, and lets the user add, edit and remove them. The master grid has one row per
 * nutrient-comparison or parameter setting, and the detail grid lists the nutrients or the
 * parameter of the selected row. Both grids get their rows through DynamicItems callbacks that
 * read InfoSettingsMasterRows and the current selection. Adding and editing both end in the
 * AddOrUpdate methods, which call an API function, rebuild both grid contexts from the entity and
 * reselect the saved row by its group id.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Charting;
using Bestmix.Domain.Blobs.FormulaTemplate;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.FormulaTemplates;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.AdditionalNutritionalInformation;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;

namespace Bestmix.Frontend.ViewModels.Management.FormulaTemplates;

public class FormulaTemplateNutritionalInfoSettingsViewModel<TFormulaTemplate> : EditViewModelPartBase<TFormulaTemplate>
	where TFormulaTemplate : FormulaTemplate, new()
{
	private readonly List<BestmixFormulaNutrientValueType> _possibleConstraintTypes;
	private readonly bool _isForRationTemplate = typeof(TFormulaTemplate) == typeof(RationTemplate);

	private NorrorelMenuItemCollection? _buttons;
	private NorrorelGridContext<NutritionalInfoSettingsMasterRow>? _nutritionalInfoMasterContext;
	private NorrorelGridContext<NutritionalInfoSettingsDetailRow>? _nutritionalInfoDetailContext;
	private NorrorelObservableCollection<NutritionalInfoSettingsMasterRow>? _infoSettingsMasterRows;
	private IControlUserSetting? _layoutUserSetting;

	/// <inheritdoc />
	public FormulaTemplateNutritionalInfoSettingsViewModel(List<BestmixFormulaNutrientValueType> possibleConstraintTypes)
	{
		// The list is not used here; it is handed unchanged to the chooser dialog and to the
		// nutrient wizard.
		_possibleConstraintTypes = possibleConstraintTypes;
	}

	/// <inheritdoc />
	public NorrorelMenuItemCollection? Buttons
	{
		get => _buttons;
		set => SetField(ref _buttons, value);
	}

	/// <inheritdoc />
	public NorrorelGridContext<NutritionalInfoSettingsMasterRow>? NutritionalInfoMasterContext
	{
		get => _nutritionalInfoMasterContext;
		set
		{
			// The three derived properties read through the context, so they are raised here;
			// assigning the same instance again returns early and raises nothing.
			if (Equals(_nutritionalInfoMasterContext, value))
			{
				return;
			}

			_nutritionalInfoMasterContext = value;
			NotifyOfPropertyChange(nameof(SelectedMasterToken));
			NotifyOfPropertyChange(nameof(MasterHasSelectedItems));
			NotifyOfPropertyChange(nameof(MasterHasSelectedItem));
			NotifyOfPropertyChange(nameof(NutritionalInfoMasterContext));
		}
	}

	/// <inheritdoc />
	public NorrorelGridContext<NutritionalInfoSettingsDetailRow>? NutritionalInfoDetailContext
	{
		get => _nutritionalInfoDetailContext;
		set => SetField(ref _nutritionalInfoDetailContext, value);
	}

	/// <inheritdoc />
	public NorrorelObservableCollection<NutritionalInfoSettingsMasterRow>? InfoSettingsMasterRows
	{
		get => _infoSettingsMasterRows;
		set => SetField(ref _infoSettingsMasterRows, value);
	}

	/// <inheritdoc />
	public NorrorelTranslateToken? SelectedMasterToken => NutritionalInfoMasterContext?.SelectedItem?.InfoDescriptionToken;

	/// <inheritdoc />
	public bool MasterHasSelectedItems => NutritionalInfoMasterContext?.SelectedItems?.Any() ?? false;

	/// <inheritdoc />
	public bool MasterHasSelectedItem => NutritionalInfoMasterContext?.SelectedItem is not null;

	/// <inheritdoc />
	public IControlUserSetting? LayoutUserSetting
	{
		get => _layoutUserSetting;
		set => SetField(ref _layoutUserSetting, value);
	}

	/// <inheritdoc />
	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		// CreateMasterDetailContext must run before the selection below, because it assigns
		// NutritionalInfoMasterContext, which the null-forgiving access relies on.
		SetButtons();
		CreateMasterDetailContext();

		LayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.FormulaTemplate_NutritionalInfo_LayoutControl);

		// Selects the first row; with no settings, FirstOrDefault yields null and nothing is
		// selected.
		NutritionalInfoMasterContext!.SelectedItem = InfoSettingsMasterRows?.FirstOrDefault();
	}

	/// <inheritdoc />
	protected override async Task OnAfterEntityRefresh()
	{
		await base.OnAfterEntityRefresh();

		// Rows are snapshots of the entity's settings, so they are rebuilt after each refresh; the
		// new context starts with no selection.
		CreateMasterDetailContext();
	}

	private void SetButtons()
	{
		// The single toolbar button opens the chooser; its lambda evaluates HasAccessRead each
		// time it is called.
		Buttons = new NorrorelMenuItemCollection
		{
			new NorrorelMenuButton(BestmixToken.UiLabel_AddAdditionalNutritionalInformation, NorrorelImage.Plus, CommandBuilder.Create(ChooseWizard), () => HasAccessRead)
		};
	}

	private void ChooseWizard()
	{
		// Neither callback passes a domain key, so each entry added through the chooser gets a new
		// GUID group id and is stored as a new setting.
		var chooseWizardViewModel = new SelectNutritionalInfoViewModel(this, _possibleConstraintTypes,
			async (SharedNutrientSettings settings) =>
			{
				await AddOrUpdateNutrientNutritionalInformation(settings);
			},
			async (SharedParameterSettings settings) =>
			{
				await AddOrUpdateParameterNutritionalInformation(settings);
			}, _isForRationTemplate);

		DialogProvider.ShowDialog(chooseWizardViewModel, this);
	}

	private void CreateMasterDetailContext()
	{
		// A fresh context is built on each call, so the event handler and menu items below are
		// attached to the new instance only.
		var masterContext = new NorrorelGridContext<NutritionalInfoSettingsMasterRow>();

		masterContext.AddFieldLabel(BestmixToken.Field_InformationType, x => x.InfoType.TranslateToken.TokenTranslatedValue);
		masterContext.AddFieldMultiLanguage(BestmixToken.Field_InformationDescription, x => x.InfoDescription);

		masterContext.ContextMenuItems = new NorrorelMenuItemCollection
		{
			new NorrorelMenuButton(BestmixToken.Button_EditAdditionalNutritionalInformation, NorrorelImage.Edit, CommandBuilder.CreateAsync(async () => { await EditNutritionalInfo(NutritionalInfoMasterContext!.SelectedItem); }, () => MasterHasSelectedItem, Key.Enter), () => HasAccessRead),
			new NorrorelMenuButton(BestmixToken.Button_RemoveAdditionalNutritionalInformation, NorrorelImage.Delete, CommandBuilder.CreateAsync(async () => { await RemoveNutritionalInfo(); }, () => MasterHasSelectedItems, Key.Delete), () => HasAccessRead)
		};
		// A double-click and the Enter-bound menu command both go through EditNutritionalInfo with
		// the selected row.
		masterContext.RowDoubleClicked += EditNutritionalInfo;

		masterContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.FormulaTemplate_NutritionalInfoOverviewGrid);
		// The delegate reads the property each time it runs, so the collection that
		// CreateMasterDetailInfoRows assigns at the end of this method is picked up.
		masterContext.DynamicItems = () => InfoSettingsMasterRows!;
		// Only the token is raised on selection change; the detail grid reads the selection itself
		// through its own DynamicItems callback.
		masterContext.SelectedItemChanged = async (NutritionalInfoSettingsMasterRow row) =>
		{
			await Task.CompletedTask;
			NotifyOfPropertyChange(nameof(SelectedMasterToken));
		};

		// Assigned before the detail context is built, because the detail callback reads this
		// property, not the local variable, when it runs.
		NutritionalInfoMasterContext = masterContext;

		var detailContext = new NorrorelGridContext<NutritionalInfoSettingsDetailRow>();

		detailContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
		detailContext.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
		// The extended description column exists but starts hidden.
		detailContext.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText).WithIsVisible(false);
		detailContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.TranslateToken.TokenTranslatedValue);
		detailContext.AddFieldLabel(NorrorelTranslateToken.Field_Value, x => x.InformationProperty.TranslateToken.TokenTranslatedValue);

		// Each evaluation returns the detail rows of whichever master row is selected at that
		// moment.
		detailContext.DynamicItems = () => NutritionalInfoMasterContext.SelectedItem!.DetailRows!;
		detailContext.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);

		NutritionalInfoDetailContext = detailContext;

		// Rows are built last, after both contexts exist, and replace InfoSettingsMasterRows.
		CreateMasterDetailInfoRows();
	}

	/// <summary>
	/// Adds or updates nutrient nutritional information.
	/// </summary>
	/// <param name="nutrientSettings">The nutrient settings.</param>
	/// <param name="domainKey">The domain key.</param>
	private async Task AddOrUpdateNutrientNutritionalInformation(SharedNutrientSettings nutrientSettings, string? domainKey = null)
	{
		// A null key means a new entry with a fresh GUID string; when editing a row whose GroupId
		// is "g1", "g1" is passed and reused, so the API call updates that entry.
		var chartId = domainKey ?? Guid.NewGuid().ToString();

		// The chart type comes from the wizard settings, but the graph model name is set to
		// BorderlessSimpleBar2D for every nutrient setting.
		var newNutrientNutritionalInfoSetting = new NutrientNutritionalInfoSetting
		{
			GroupId = chartId,
			Description = nutrientSettings.InfoDescription,
			NutrientInfoGraphTypeName = nutrientSettings.ChartType.Name,
			NutrientInfoGraphModelName = BestmixChartModel.BorderlessSimpleBar2D.Name,
			NutrientPropertyColorSettings = nutrientSettings.NutritionalInfoColorSettings,
			ShowValuesOnGraph = nutrientSettings.ShowValuesOnGraph
		};

		// Each chosen nutrient value is copied with a Sequence looked up by its information
		// property, so values that share a property share a sequence.
		newNutrientNutritionalInfoSetting.NutrientInfoValues.AddRange(nutrientSettings.NutrientInformationValues.Select(niv => new NutrientNutritionalInfoValue
		{
			NutrientId = niv.NutrientId,
			ConstraintTypeName = niv.ConstraintTypeName,
			InformationPropertyName = niv.InformationPropertyName,
			Sequence = nutrientSettings.PropertiesWithSequence.GetValueForKey(niv.InformationProperty)
		}));

		// The grids are rebuilt from Entity after this call, so they show whatever Entity holds
		// once the function has run.
		await ExecuteFunction(ApiFunction.FormulaTemplateAddOrUpdateNutrientNutritionalInfo, Entity,
			new FormulaTemplateAddNutrientNutritionalInfoArg(newNutrientNutritionalInfoSetting));

		CreateMasterDetailContext();

		// Reselects the saved entry by its group id; if no row matches, the selection becomes
		// null.
		NutritionalInfoMasterContext!.SelectedItem = InfoSettingsMasterRows!.FirstOrDefault(r => r.GroupId == chartId);
	}

	/// <summary>
	/// Adds or updates parameter nutritional information.
	/// </summary>
	/// <param name="parameterSettings">The parameter settings.</param>
	/// <param name="domainKey">The domain key.</param>
	private async Task AddOrUpdateParameterNutritionalInformation(SharedParameterSettings parameterSettings, string? domainKey = null)
	{
		// Works like the nutrient variant, but sends a list with a single parameter setting and
		// fixes no graph model.
		var groupId = domainKey ?? Guid.NewGuid().ToString();

		await ExecuteFunction(ApiFunction.FormulaTemplateAddOrUpdateParameterNutritionalInfo, Entity,
			new FormulaTemplateAddParameterNutritionalInfoArg(new List<ParameterNutritionalInfoSetting>
			{
				new()
				{
					GroupId = groupId,
					Description = parameterSettings.InfoDescription,
					ParameterInfoGraphTypeName = parameterSettings.ChartType.Name,
					ParameterInfoGraphArgumentScaleTypeName = parameterSettings.ArgumentScaleType.Name,
					ParameterId = parameterSettings.SelectedParameterId,
					ParameterNutritionalInfoColorSettings = parameterSettings.NutritionalInfoColorSettings,
					ShowValuesOnGraph = parameterSettings.ShowValuesOnGraph
				}
			}));

		CreateMasterDetailContext();

		NutritionalInfoMasterContext!.SelectedItem = InfoSettingsMasterRows!.FirstOrDefault(r => r.GroupId == groupId);
	}

	private async Task EditNutritionalInfo(NutritionalInfoSettingsMasterRow masterRow)
	{
		await Task.CompletedTask;

		// A null row returns without opening a wizard.
		if (masterRow is null)
		{
			return;
		}

		// The wizard is chosen by InfoTypeName; a row of any other type opens nothing.
		if (masterRow.InfoTypeName == BestmixAdvancedNutritionalInformationType.NutrientComparison.Name)
		{
			// Detail rows are turned back into value objects for the wizard; null or empty
			// DetailRows gives an empty list.
			var nutrientInfoValues = masterRow.DetailRows.IsNullOrEmpty() ? [] : new List<ExtraNutrientInformationValue>(masterRow.DetailRows!.Select(dr =>
			{
				return new ExtraNutrientInformationValue
				{
					NutrientId = dr.EntityId,
					ConstraintTypeName = dr.ConstraintTypeName!,
					InformationPropertyName = dr.InformationPropertyName!
				};
			}));

			// This setting is only built to derive a DomainKey from the group id, which is then
			// used to look up the stored blob.
			var settingsForEditing = new NutrientNutritionalInfoSetting { GroupId = masterRow.GroupId! };
			var selectedBlob = Entity?.NutritionalInfoSettings.NutrientInfoSettings.GetByDomainKey(settingsForEditing.DomainKey);
			// Maps each information property to the Sequence of its first value; for example,
			// values A(1), A(1) and B(2) give {A: 1, B: 2}.
			var sequenceForProperties = Entity!.NutritionalInfoSettings.NutrientInfoSettings.GetByDomainKey(settingsForEditing.DomainKey).NutrientInfoValues.GroupBy(v => v.InformationProperty).ToDictionary(g => g.Key, g => g.Select(l => l.Sequence!).First());

			// The constraint type comes from the first detail row and falls back to OnDM when
			// there are none; the chart type is looked up by group id.
			var settings = new SharedNutrientSettings()
			{
				InfoDescription = masterRow.InfoDescription, ChartType = BestmixChartType.GetByName(Entity!.NutritionalInfoSettings.NutrientInfoSettings.FirstOrDefault(i => i.GroupId == masterRow.GroupId)?.NutrientInfoGraphTypeName),
				ConstraintType = BestmixFormulaNutrientValueType.GetByName(masterRow.DetailRows?.FirstOrDefault()?.ConstraintTypeName ?? BestmixFormulaNutrientValueType.OnDM.Name)!,
				NutrientInformationValues = nutrientInfoValues,
				NutritionalInfoColorSettings = new NutrientNutritionalInfoColorSettingCollection(selectedBlob!.NutrientPropertyColorSettings),
				ShowValuesOnGraph = selectedBlob.ShowValuesOnGraph,
				PropertiesWithSequence = sequenceForProperties
			};

			var wizard = new NutritionalInfoWizardHelper(this);
			// The callback passes the row's group id, so saving updates the existing entry rather
			// than adding one.
			await wizard.ShowNutrientNutritionalInformationWizard(_possibleConstraintTypes,
				async (SharedNutrientSettings settings) =>
				{
					await AddOrUpdateNutrientNutritionalInformation(settings, masterRow.GroupId!);
				},
				settings, _isForRationTemplate);
		}
		else if (masterRow.InfoTypeName == BestmixAdvancedNutritionalInformationType.TableParameterComparison.Name)
		{
			var wizard = new NutritionalInfoWizardHelper(this);
			// The parameter blob is found the same way, by a DomainKey derived from a temporary
			// setting built with the group id.
			var selectedBlob = Entity!.NutritionalInfoSettings.ParameterInfoSettings.GetByDomainKey(new ParameterNutritionalInfoSetting { GroupId = masterRow.GroupId! }.DomainKey);

			// The argument scale falls back to Auto when GetByName returns null;
			// SelectedParameterId comes from EntityId, which parameter rows carry as their
			// ParameterId.
			var settings = new SharedParameterSettings()
			{
				InfoDescription = masterRow.InfoDescription,
				ChartType = BestmixChartType.GetByName(selectedBlob.ParameterInfoGraphTypeName),
				ArgumentScaleType = BestmixChartScaleType.GetByName(selectedBlob.ParameterInfoGraphArgumentScaleTypeName) ?? BestmixChartScaleType.Auto,
				SelectedParameterId = masterRow.EntityId!.Value,
				NutritionalInfoColorSettings = new ParameterChartColorSettingCollection(selectedBlob.ParameterNutritionalInfoColorSettings),
				ShowValuesOnGraph = selectedBlob.ShowValuesOnGraph
			};

			await wizard.ShowParameterNutritionalInformationWizard(async (SharedParameterSettings settings) =>
			{
				await AddOrUpdateParameterNutritionalInformation(settings, masterRow.GroupId!);
			}, settings);
		}
	}

	private async Task RemoveNutritionalInfo()
	{
		if (MasterHasSelectedItems)
		{
			// Cancel is the default result, and only a true response goes on to remove anything.
			var response = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedNutritionalInfo, BestmixToken.MsgBox_RemoveNutritionalInfoTitle, MsgBoxButton.OkCancel, MsgBoxImage.Question, false, false, MsgBoxResult.Cancel);
			if (response == true)
			{
				// Nutrient settings are removed by the DomainKey derived from each selected row's
				// group id.
				var selectedNutrientGroupIds = NutritionalInfoMasterContext!.SelectedItems!.Where(ni => ni.InfoTypeName == BestmixAdvancedNutritionalInformationType.NutrientComparison.Name)
					.Select(ni => new NutrientNutritionalInfoSetting { GroupId = ni.GroupId! }.DomainKey).ToList();
				// Each parameter master row has one detail row built from the setting's own
				// DomainKey, so these are the parameter settings' keys.
				var selectedParameterDomainKeys =
					NutritionalInfoMasterContext!.SelectedItems!.Where(ni => ni.InfoTypeName == BestmixAdvancedNutritionalInformationType.TableParameterComparison.Name).SelectMany(ni => ni.DetailRows!.Select(d => d.DomainKey!)).ToList();

				await ExecuteFunction(ApiFunction.FormulaTemplateRemoveNutritionalInfo, Entity,
					new FormulaTemplateRemoveNutritionalInfoArg(selectedNutrientGroupIds, selectedParameterDomainKeys!));

				CreateMasterDetailContext();
			}
		}
	}

	private void CreateMasterDetailInfoRows()
	{
		// Nutrient rows get type NutrientComparison, a null EntityId and one detail row per value;
		// parameter rows take their type from InfoType and get one detail row with null constraint
		// and property names. Union also drops rows that the row type's default equality treats as
		// equal.
		var rows = Entity!.NutritionalInfoSettings.NutrientInfoSettings.Select(ni =>
		{
			var tokenInfoDescription = ni.Description;
			var masterRowInformationType = BestmixAdvancedNutritionalInformationType.NutrientComparison.Name;
			var detailRows = ni.NutrientInfoValues.Select(d => new NutritionalInfoSettingsDetailRow(d.DomainKey, d.NutrientId, d.Nutrient.Code, d.Nutrient.DescriptionText, d.Nutrient.ExtendedDescriptionText,
				d.ConstraintTypeName, d.InformationPropertyName)).ToList();

			return new NutritionalInfoSettingsMasterRow(tokenInfoDescription, masterRowInformationType, detailRows, null, ni.GroupId);
		}).Union(Entity.NutritionalInfoSettings.ParameterInfoSettings.Select(pi =>
				new NutritionalInfoSettingsMasterRow(pi.Description, pi.InfoType.Name, new List<NutritionalInfoSettingsDetailRow>
					{
						new(pi.DomainKey, pi.ParameterId, pi.Parameter.Code, pi.Parameter.DescriptionText, pi.Parameter.ExtendedDescriptionText, null, null)
					}, pi.ParameterId, pi.GroupId)))
			.ToList();

		// A new collection is assigned through the property, so the change is raised before the
		// rows are added.
		InfoSettingsMasterRows = new NorrorelObservableCollection<NutritionalInfoSettingsMasterRow>();
		InfoSettingsMasterRows.AddRange(rows);
	}
}
