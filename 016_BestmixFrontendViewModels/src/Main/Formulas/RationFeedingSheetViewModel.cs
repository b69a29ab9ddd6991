/*
 * Drives a ration's feeding-sheet tab, which has three parts: an options form for balanced and
 * robot-feeding totals and parameter ranges, a composition grid of material rows, and a results
 * grid. Every edit goes through a shared function run on the entity. Most edits also empty the
 * entity's result list and rebuild the results grid, so stale results are not shown. On
 * deactivation, and after a refresh, a JSON snapshot of the entity is taken. On reactivation and
 * after optimizing, that snapshot is compared with the current JSON to decide whether existing
 * results may stay. OnInitialized loads the nutrient list and decimals that the results grid reads
 * later.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using System.Diagnostics.CodeAnalysis;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
	public sealed class RationFeedingSheetViewModel : FormulaEditViewModelPartBase<Ration>, IHasFieldErrors
	{
		#region Private

		/// <summary>
		/// Supplies the ration template, the translated-enum token, composition decimals,
		/// user-template keys and the balance-change notification used throughout.
		/// </summary>
		private readonly FormulaEditController _controller;

		/// <summary>
		/// Cast once at construction, so a template of another type throws here. A null template is
		/// stored as null: the visibility properties tolerate that, but ActivateDefaultTab does
		/// not.
		/// </summary>
		private readonly RationTemplate _rationTemplate;

		/// <summary>
		/// Tab indices in the order the options and composition sub-tabs appear; ActivateDefaultTab
		/// maps the template's default sub-tab name onto them.
		/// </summary>
		private const int _optionsTabIndex = 0;

		private const int _compositionTabIndex = 1;

		/// <summary>
		/// Filled once in OnInitialized and searched by id when nutrient columns of the results
		/// grid are labelled.
		/// </summary>
		private IList<ListNutrient>? _nutrients;

		/// <summary>
		/// Decimals for the total weight and material columns of the results grid, read from the
		/// user setting in OnInitialized with a default of 4.
		/// </summary>
		private int _rationCompositionDecimals;

		#endregion

		#region Constructor
		public RationFeedingSheetViewModel(FormulaEditController controller)
		{
			_controller = controller;
			_rationTemplate = (RationTemplate)controller.FormulaRelatedTemplate!;
		}
		#endregion

		#region Visible
		public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_FeedingSheet;

		private int _selectedTabIndex;

		/// <summary>
		/// Holds 0 for options, 1 for composition or -1 when the template names neither; change
		/// notification is raised only on a real change.
		/// </summary>
		public int SelectedTabIndex
		{
			get
			{
				return _selectedTabIndex;
			}

			set
			{
				if (_selectedTabIndex == value)
				{
					return;
				}
				_selectedTabIndex = value;
				OnPropertyChanged(nameof(SelectedTabIndex));
			}
		}

		private IControlUserSetting? _compositionLayoutControlSetting;
		public IControlUserSetting? CompositionLayoutControlSetting
		{
			get
			{
				return _compositionLayoutControlSetting;
			}

			private set
			{
				if (Equals(_compositionLayoutControlSetting, value))
				{
					return;
				}
				_compositionLayoutControlSetting = value;
				OnPropertyChanged(nameof(CompositionLayoutControlSetting));
			}
		}

		private FeedingSheetRowCollection? _feedingSheetComposition;
		/// <summary>
		/// Rows come from the FormulaCreateFeedingSheetComposition shared function; the composition
		/// grid reads this property through its DynamicItems delegate, so assigning a new
		/// collection is enough for the grid to pick it up.
		/// </summary>
		public FeedingSheetRowCollection? FeedingSheetComposition
		{
			get
			{
				return _feedingSheetComposition;
			}

			set
			{
				if (Equals(_feedingSheetComposition, value))
				{
					return;
				}

				_feedingSheetComposition = value;
				OnPropertyChanged(nameof(FeedingSheetComposition));
			}
		}

		/// <summary>
		/// Built once in OnInitialized; its columns depend on the entity's flags at that moment,
		/// not on later changes.
		/// </summary>
		private NorrorelGridContext<FeedingSheetRow>? _feedingSheetCompositionContext;

		public NorrorelGridContext<FeedingSheetRow>? FeedingSheetCompositionContext
		{
			get
			{
				return _feedingSheetCompositionContext;
			}
			private set
			{
				if (Equals(_feedingSheetCompositionContext, value))
				{
					return;
				}

				_feedingSheetCompositionContext = value;
				OnPropertyChanged(nameof(FeedingSheetCompositionContext));
			}
		}

		/// <summary>
		/// Replaced every time CreateFeedingSheetResult runs, because its columns depend on which
		/// nutrient cells the first result row contains.
		/// </summary>
		private NorrorelGridContext<FeedingSheetResultRow>? _feedingSheetResultContext;

		public NorrorelGridContext<FeedingSheetResultRow>? FeedingSheetResultContext
		{
			get
			{
				return _feedingSheetResultContext;
			}
			private set
			{
				if (Equals(_feedingSheetResultContext, value))
				{
					return;
				}

				_feedingSheetResultContext = value;
				OnPropertyChanged(nameof(FeedingSheetResultContext));
			}
		}

		/// <summary>
		/// Rebuilt in full on initialization and after every entity refresh; disposed when the
		/// entity closes.
		/// </summary>
		private NorrorelFormContext2<RationFeedingSheetViewModel>? _feedingSheetOptionsContext;
		public NorrorelFormContext2<RationFeedingSheetViewModel>? FeedingSheetOptionsContext
		{
			get
			{
				return _feedingSheetOptionsContext;
			}

			set
			{
				if (Equals(_feedingSheetOptionsContext, value))
				{
					return;
				}

				_feedingSheetOptionsContext = value;
				OnPropertyChanged(nameof(FeedingSheetOptionsContext));
			}
		}

		private NorrorelTranslateToken? _feedingSheetCalculateFailureReason;
		/// <summary>
		/// Cleared at the start of CalculateFeedingSheet and set only when the calculation reports
		/// failure.
		/// </summary>
		public NorrorelTranslateToken? FeedingSheetCalculateFailureReason
		{
			get
			{
				return _feedingSheetCalculateFailureReason;
			}

			set
			{
				if (Equals(_feedingSheetCalculateFailureReason, value))
				{
					return;
				}

				_feedingSheetCalculateFailureReason = value;
				OnPropertyChanged(nameof(FeedingSheetCalculateFailureReason));
			}
		}

		/// <summary>
		/// Handed to FeedingSheetHelper, which fills it with the parameter-range fields it adds to
		/// the options form.
		/// </summary>
		private readonly List<NorrorelFormField<double?>> _feedingSheetParameterRangeFields = new List<NorrorelFormField<double?>>();

		/// <summary>
		/// False when the template, its settings or its sub-tab settings are missing, as well as
		/// when the sub-tab is hidden.
		/// </summary>
		public bool IsOptionsTabVisible =>
			_rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(nameof(TabKeys.FormulaSubTabKey.FeedingSheetOptions)) ?? false;

		public bool IsCompositionTabVisible =>
			_rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(nameof(TabKeys.FormulaSubTabKey.FeedingSheetComposition)) ?? false;

		private string? _entityJson;
		/// <summary>
		/// Snapshot from GetFeedingSheetJson. A difference between it and the current JSON means
		/// the ration changed since the snapshot, and the results are then cleared.
		/// </summary>
		internal string? EntityJson
		{
			get
			{
				return _entityJson;
			}

			private set
			{
				if (_entityJson == value)
				{
					return;
				}
				_entityJson = value;
				OnPropertyChanged(nameof(EntityJson));
			}
		}
		#endregion

		#region HasValidationErrors
		public NorrorelFieldErrors? FieldErrors => Entity?.FieldErrors;

		/// <summary>
		/// Validation state is shown by refreshing the whole view rather than single fields.
		/// </summary>
		public override void NotifyValidation()
		{
			Refresh();
		}

		/// <summary>
		/// Reports errors both when IsValid is false and when there is no entity at all.
		/// </summary>
		public override bool HasValidationErrors => Entity?.IsValid != true;

		public override NorrorelFieldErrors? ValidationErrors => Entity?.FieldErrors;
		#endregion

		#region Fields
		/// <summary>
		/// The getter resolves the translated constraint type from the entity's stored name. The
		/// setter writes to the entity only when one exists, but it raises the change notification
		/// either way.
		/// </summary>
		public BestmixFormulaMaterialConstraintType TranslatedTotalBalancedConstraintType
		{
			get => Bestmix.Domain.Helpers.FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFeedingSheetMaterialConstraintType(TranslatedEnumKey, Entity?.TotalBalancedConstraintTypeName);
			// Only the entity property is changed here; the form field's change callback runs the
			// shared function that applies the new type.
			set
			{
				if (Equals(TranslatedTotalBalancedConstraintType, value))
				{
					return;
				}

				if (Entity != null)
				{
					Entity!.TotalBalancedConstraintType = value;
				}

				OnPropertyChanged(nameof(TranslatedTotalBalancedConstraintType));
			}
		}
		#endregion

		#region Functions
		public string TranslatedEnumKey
			=> _controller.TranslatedEnumHelper.Token;
		#endregion

		#region NorrorelScreenBase<Ration> Members
		/// <summary>
		/// Order matters. The default tab and layout setting come first, then the nutrient list,
		/// before the options form. The options form needs Entity and its
		/// TotalBalancedConstraintType to be set, because SetTotalBalancedUnit dereferences both.
		/// </summary>
		public override async Task OnInitialized()
		{
			await base.OnInitialized();

			ActivateDefaultTab();
			CompositionLayoutControlSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_FeedingSheet_CompositionLayoutUserSettings));
			_nutrients = await ApiClient.GetListObjects<ListNutrient>(null);
			await CreateAndSetFeedingSheetOptionsContext();

			FeedingSheetCompositionContext = CreateFeedingSheetCompositionContext();

			// A missing or null setting falls back to 4 decimals; a stored value of 2 yields 2.
			_rationCompositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
		}

		/// <summary>
		/// The composition is always fetched again. Results are kept only when the current JSON
		/// equals the snapshot taken at deactivation. When there is no snapshot yet, the comparison
		/// differs and the results are cleared.
		/// </summary>
		public override async Task OnTabActivated()
		{
			await CreateFeedingSheetComposition();
			CreateFeedingSheetResult(EntityJson != GetFeedingSheetJson());
		}

		/// <summary>
		/// The snapshot is taken only when switching away, not on close, so a later activation can
		/// detect edits made elsewhere.
		/// </summary>
		public override async Task OnDeactivated(bool close)
		{
			if (!close)
			{
				EntityJson = GetFeedingSheetJson();
			}

			await base.OnDeactivated(close);
		}

		/// <summary>
		/// Releases the options form before the base class closes the entity.
		/// </summary>
		protected override Task OnBeforeEntityClose()
		{
			FeedingSheetOptionsContext?.Dispose();
			return base.OnBeforeEntityClose();
		}

		/// <summary>
		/// The snapshot is taken first, so the next activation compares against the refreshed
		/// entity. Everything else is then rebuilt from the new entity, and the results are cleared
		/// unconditionally.
		/// </summary>
		protected override async Task OnAfterEntityRefresh()
		{
			await base.OnAfterEntityRefresh();
			EntityJson = GetFeedingSheetJson();
			ActivateDefaultTab();
			await CreateAndSetFeedingSheetOptionsContext();
			await CreateFeedingSheetComposition();
			CreateFeedingSheetResult(clearFeedingSheet: true);
			SetTotalBalancedUnit();
		}

		/// <summary>
		/// When the tab is inactive, nothing is done here, because OnTabActivated rebuilds the
		/// composition and compares snapshots once the tab is shown.
		/// </summary>
		public override async Task OnAfterOptimize()
		{
			if (IsActive)
			{
				await CreateFeedingSheetComposition();
				CreateFeedingSheetResult(clearFeedingSheet: EntityJson != GetFeedingSheetJson());
			}
		}

		#endregion

		#region Tabs

		/// <summary>
		/// Asks the template for the default sub-tab of the FeedingSheet tab. Any name other than
		/// the two known sub-tabs selects no tab (-1).
		/// </summary>
		private void ActivateDefaultTab()
		{
			var defaultTab = _rationTemplate.TemplateSettings!.SubTabSettings.GetDefaultSubTabName(nameof(TabKeys.FormulaTabKey.FeedingSheet));
			switch (defaultTab)
			{
				case nameof(TabKeys.FormulaSubTabKey.FeedingSheetOptions):
					SelectedTabIndex = _optionsTabIndex;
					break;
				case nameof(TabKeys.FormulaSubTabKey.FeedingSheetComposition):
					SelectedTabIndex = _compositionTabIndex;
					break;
				default:
					SelectedTabIndex = -1;
					break;
			}
		}

		#endregion

		#region Details
		/// <summary>
		/// Builds a fresh options form on each call. It holds the constraint-type combobox, balance
		/// total min/max, robot-feeding total and per-material min/max, and then the
		/// parameter-range fields. The form is assigned only after it is complete.
		/// </summary>
		private async Task CreateAndSetFeedingSheetOptionsContext()
		{
			var ctx = new NorrorelFormContext2<RationFeedingSheetViewModel>(this);
			// Sets the unit before the numeric fields are added; their postfix delegates read
			// Entity.TotalBalancedUnit whenever they are displayed.
			SetTotalBalancedUnit();

			var constraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFeedingSheetMaterialConstraintTypes(_controller.TranslatedEnumHelper.Token).OrderBy(c => c.DisplaySequence).ToList();
			// After the shared function applies the new type, the unit is recomputed, because
			// switching between absolute and relative types changes the postfix from the
			// composition unit to "%" or back.
			ctx.AddFieldComboboxStyleLookup(BestmixToken.Field_FeedingSheetConstraintType,
				 x => x.TranslatedTotalBalancedConstraintType,
				 () => constraintTypes,
					async dto => { await ExecuteSharedFunction<Bestmix.Domain.DomainObjects.Formulas.Ration>(SharedFunction.SetFeedingSheetBalancedConstraintType, Entity!, new FunctionArgument().WithEnum(dto)); SetTotalBalancedUnit(); });
			ctx.AddFieldLabel(BestmixToken.Field_Balance);
			// Each numeric field passes its own property name, so a single shared function per
			// group handles both minimum and maximum.
			ctx.AddFieldNumeric(BestmixToken.Field_TotalMinimum, x => x.Entity.TotalBalancedVisualMinimum, DisplayWidth.NormalSmall, false, async o => { await SetFeedingSheetBalancedRestriction(nameof(Ration.TotalBalancedVisualMinimum), o); }).WithNumberOfDecimals(_controller.CompositionDecimals).WithDynamicPostfixToken(() => Entity.TotalBalancedUnit!).WithIndentation();
			ctx.AddFieldNumeric(BestmixToken.Field_TotalMaximum, x => x.Entity.TotalBalancedVisualMaximum, DisplayWidth.NormalSmall, false, async o => { await SetFeedingSheetBalancedRestriction(nameof(Ration.TotalBalancedVisualMaximum), o); }).WithNumberOfDecimals(_controller.CompositionDecimals).WithDynamicPostfixToken(() => Entity.TotalBalancedUnit!).WithIndentation();
			ctx.AddFieldLabel(BestmixToken.Field_RobotFeeding);
			ctx.AddFieldNumeric(BestmixToken.Field_TotalMinimum, x => x.Entity.RobotFeedingVisualTotalMinimum, DisplayWidth.NormalSmall, false, async o => { await SetFeedingSheetRobotFeedingRestriction(nameof(Ration.RobotFeedingVisualTotalMinimum), o); }).WithNumberOfDecimals(_controller.CompositionDecimals).WithDynamicPostfixToken(() => Entity.TotalBalancedUnit!).WithIndentation();
			ctx.AddFieldNumeric(BestmixToken.Field_TotalMaximum, x => x.Entity.RobotFeedingVisualTotalMaximum, DisplayWidth.NormalSmall, false, async o => { await SetFeedingSheetRobotFeedingRestriction(nameof(Ration.RobotFeedingVisualTotalMaximum), o); }).WithNumberOfDecimals(_controller.CompositionDecimals).WithDynamicPostfixToken(() => Entity.TotalBalancedUnit!).WithIndentation();
			ctx.AddFieldNumeric(BestmixToken.Field_RobotFeedingMinimum, x => x.Entity.RobotFeedingVisualMinimum, DisplayWidth.NormalSmall, false, async o => { await SetFeedingSheetRobotFeedingRestriction(nameof(Ration.RobotFeedingVisualMinimum), o); }).WithNumberOfDecimals(_controller.CompositionDecimals).WithDynamicPostfixToken(() => Entity.TotalBalancedUnit!).WithIndentation();
			ctx.AddFieldNumeric(BestmixToken.Field_RobotFeedingMaximum, x => x.Entity.RobotFeedingVisualMaximum, DisplayWidth.NormalSmall, false, async o => { await SetFeedingSheetRobotFeedingRestriction(nameof(Ration.RobotFeedingVisualMaximum), o); }).WithNumberOfDecimals(_controller.CompositionDecimals).WithDynamicPostfixToken(() => Entity.TotalBalancedUnit!).WithIndentation();

			// The set of parameter ids that the ration template puts on the feeding sheet, with
			// duplicates removed, tells the helper which parameter ranges to add.
			var parameterIdsOnSheet = new HashSet<int>(((RationTemplate)_controller.FormulaRelatedTemplate!).ParameterSelectionFeedingSheet.Select(pv => pv.ParameterId));
			// The callback clears and rebuilds the results grid, so editing a parameter range
			// drops results computed with the old range.
			await FeedingSheetHelper.CreateFeedingSheetParameterRangeContext(false, ctx, this, Entity!, _feedingSheetParameterRangeFields, () =>
			{
				CreateFeedingSheetResult(clearFeedingSheet: true);
			}, parameterIdsOnSheet);

			FeedingSheetOptionsContext = ctx;
		}

		/// <summary>
		/// An absolute constraint type shows the working data set's composition unit, or an empty
		/// string when there is no unit system; any other type shows "%". A null constraint type
		/// throws here.
		/// </summary>
		private void SetTotalBalancedUnit()
		{
			var totalBalancedCompositionUnit = Entity!.TotalBalancedConstraintType!.IsAbsoluteConstraint()
				? new WorkingDataSet(ClientContext).UnitSystem?.CompositionUnit.DescriptionOrNoDescription ?? string.Empty
				: "%";
			Entity!.TotalBalancedUnit = NorrorelTranslateToken.FromText(totalBalancedCompositionUnit);
		}

		/// <summary>
		/// The property name tells the shared function which balanced bound to set; a null value is
		/// passed on as null.
		/// </summary>
		private async Task SetFeedingSheetBalancedRestriction(string propertyName, double? value)
		{
			await ExecuteSharedFunction<Bestmix.Domain.DomainObjects.Formulas.Ration>(SharedFunction.SetFeedingSheetBalancedRestriction, Entity!, new FunctionArgument().WithString(propertyName).WithDouble(value));
		}

		/// <summary>
		/// Works like SetFeedingSheetBalancedRestriction, but for the robot-feeding total and
		/// per-material bounds.
		/// </summary>
		private async Task SetFeedingSheetRobotFeedingRestriction(string propertyName, double? value)
		{
			await ExecuteSharedFunction<Bestmix.Domain.DomainObjects.Formulas.Ration>(SharedFunction.SetFeedingSheetRobotFeedingRestriction, Entity!, new FunctionArgument().WithString(propertyName).WithDouble(value));
		}

		/// <summary>
		/// Results are emptied before the calculation, so the grid is blank while it runs.
		/// Afterwards the grid is rebuilt without clearing, showing whatever the shared function
		/// left in FeedingSheetResult, and the failure token is set when it reports failure.
		/// </summary>
		public async Task CalculateFeedingSheet()
		{
			FeedingSheetCalculateFailureReason = null;
			CreateFeedingSheetResult(true);
			var calcResult = await ExecuteSharedFunction<Bestmix.Domain.DomainObjects.Formulas.Ration>(SharedFunction.RationCalculateFeedingSheet, Entity!);
			if (!calcResult.Success)
			{
				FeedingSheetCalculateFailureReason = (NorrorelTranslateToken)calcResult.ReasonFailure!;
			}

			CreateFeedingSheetResult(clearFeedingSheet: false);
		}

		private async Task CreateFeedingSheetComposition()
		{
			// The collection is deserialized from the shared function's JSON result; a null result
			// here throws.
			var feedingSheetComposition = (await ExecuteSharedFunction(SharedFunction.FormulaCreateFeedingSheetComposition, Entity!))!.Result.Json!.FromJson<FeedingSheetRowCollection>()!;
			// Delegates and the enum key are not part of the JSON, so each row gets the
			// sub-formula lookup and translation token after deserializing.
			feedingSheetComposition.ForEach(x =>
			{
				x.GetSubFormula = Entity!.GetSubFormula;
				x.TranslatedEnumKey = _controller.TranslatedEnumHelper.Token;
			});
			FeedingSheetComposition = feedingSheetComposition;
		}

		/// <summary>
		/// Column choice follows the entity's flags. The robot-feeding column appears only for
		/// absolute compositions, the status column only when statuses are in use, and the
		/// concentrate column only when formulating as a concentrate.
		/// </summary>
		private NorrorelGridContext<FeedingSheetRow> CreateFeedingSheetCompositionContext()
		{
			var ctx = new NorrorelGridContext<FeedingSheetRow>
			{
				ShowAutoFilterRow = false
			};
			var applicationSettings = new ApplicationSettings(ClientContext);

			// Properties handed to each min/max decorator together with
			// FeedingSheetRowCellDecorator, which compares the row's visual minimum and maximum.
			var dynamicDescriptions = new Expression<Func<FeedingSheetRow, object>>[]
			{
				x => x.RobotFeeding,
				x => x.VisualMinimum,
				x => x.VisualMaximum
			};
			ctx.AddFieldCheckBox(BestmixToken.Field_Balance, x => x.Balance, onGridCellUserEdited: SetBalanceValue);
			if (Entity!.HasAbsoluteComposition)
			{
				ctx.AddFieldCheckBox(BestmixToken.Field_RobotFeeding, x => x.RobotFeeding, onGridCellUserEdited: SetRobotFeedingValue).WithDynamicIsReadonly<FeedingSheetRow>(x => x.RobotFeedingIsReadOnly);
			}
			ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code, x => x.Image);
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
			ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
			ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
			ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, false);

			// status can only be used if RecipeStatus or Status is set
			if (applicationSettings.UseRecipeStatuses || applicationSettings.UseStatuses)
			{
				ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
			}

			if (Entity.FormulateAsConcentrate)
			{
				ctx.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate);
			}

			// The shared function receives the MaterialConstraint field name, not the row's visual
			// property name, to identify the bound being set.
			ctx.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, true, _controller.CompositionDecimals, arg => SetFormulaMaterialValue(nameof(MaterialConstraint.Minimum), arg))
				.WithDynamicIsReadonly<FeedingSheetRow>(x => x.IsReadOnly)
				.WithDecorator(x => FeedingSheetRowCellDecorator(x, nameof(FeedingSheetRow.VisualMinimum)), dynamicDescriptions);
			ctx.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, true, _controller.CompositionDecimals, arg => SetFormulaMaterialValue(nameof(MaterialConstraint.Maximum), arg))
				.WithDynamicIsReadonly<FeedingSheetRow>(x => x.IsReadOnly)
				.WithDecorator(x => FeedingSheetRowCellDecorator(x, nameof(FeedingSheetRow.VisualMaximum)), dynamicDescriptions);
			var constraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFeedingSheetMaterialConstraintTypes(_controller.TranslatedEnumHelper.Token).OrderBy(c => c.DisplaySequence).ToList();
			// Single-cell edits go through ConstraintTypeChanged; replacing values on the whole
			// column opens a dialog that works on the grid's selected items.
			ctx.AddFieldEnumLookup(BestmixToken.Field_ConstraintType, x => x.TranslatedConstraintType, constraintTypes, async (row, dto) => await ConstraintTypeChanged(row, dto)).WithDynamicIsReadonly<FeedingSheetRow>(x => x.IsReadOnly).OnColumnReplaceValues = async x => await ConstraintTypeReplace(x, ctx.SelectedItems);
			ctx.AddFieldNumeric(BestmixToken.Field_AmountType, x => x.VisualAmountOnType, false, _controller.CompositionDecimals);

			// Read on demand, so a new FeedingSheetComposition assignment shows without rebuilding
			// the grid context.
			ctx.DynamicItems = () => FeedingSheetComposition;
			ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_Edit_FeedingSheetCompositionGrid));
			return ctx;
		}

		/// <summary>
		/// Unchecking balance first clears robot feeding on the row and on the entity. The balance
		/// shared function then returns the row's new constraint type and amount. When no
		/// constraint type comes back, the row's minimum, maximum and amount are emptied.
		/// </summary>
		private async Task SetBalanceValue(RowCellValue arg)
		{
			if (arg.CurrentRow is not FeedingSheetRow row)
			{
				return;
			}

			var editvalue = (bool)arg.CellValue!;
			if (!editvalue)
			{
				row.RobotFeeding = false;
				// The cell value in arg is false here, so SetRobotFeedingValue sends 0 and robot
				// feeding is switched off too.
				await SetRobotFeedingValue(arg);
			}
			var rslt = (await ExecuteSharedFunction(SharedFunction.FormulaSetBalance, Entity!, new FunctionArgument().WithTypedId(row.MaterialTypedId).WithBool(row.IsConcentrate).WithInt(editvalue ? 1 : 0)))!.Result.Json!.FromJson<(string? FeedingSheetConstraintTypeName, double? FeedingSheetAmountOnType)>()!;
			row.ConstraintTypeName = rslt.FeedingSheetConstraintTypeName;
			row.VisualAmountOnType = rslt.FeedingSheetAmountOnType;
			if (row.ConstraintTypeName == null)
			{
				row.VisualMinimum = row.VisualMaximum = row.VisualAmountOnType = null;
			}

			// The controller is told that balance changed before the results grid is cleared.
			_controller.OnFeedingSheetBalanceChanged();
			CreateFeedingSheetResult(clearFeedingSheet: true);
		}

		/// <summary>
		/// Results are cleared even when the row is not a FeedingSheetRow.
		/// </summary>
		private async Task SetRobotFeedingValue(RowCellValue arg)
		{
			CreateFeedingSheetResult(clearFeedingSheet: true);
			if (arg.CurrentRow is not FeedingSheetRow row)
			{
				return;
			}

			// The checkbox value is sent as 1 or 0, together with the material id and concentrate
			// flag that identify the row.
			var editvalue = (bool)arg.CellValue!;
			await ExecuteSharedFunction(SharedFunction.FormulaSetRobotFeeding, Entity!, new FunctionArgument().WithTypedId(row.MaterialTypedId).WithBool(row.IsConcentrate).WithInt(editvalue ? 1 : 0));
		}

		/// <summary>
		/// Clears results first, then sends the bound. A cell value that is not a double is sent as
		/// null, which the shared function receives as an empty bound.
		/// </summary>
		private async Task SetFormulaMaterialValue(string fieldName, RowCellValue arg)
		{
			CreateFeedingSheetResult(clearFeedingSheet: true);
			if (arg.CurrentRow is not FeedingSheetRow row)
			{
				return;
			}

			await ExecuteSharedFunction(SharedFunction.FormulaSetFeedingSheetMaterialConstraint, Entity!, new FunctionArgument().WithTypedId(row.MaterialTypedId)
				.WithBool(row.IsConcentrate)
				.WithString(fieldName)
				.WithDouble(arg.CellValue as double?));
		}

		/// <summary>
		/// Used both for single-cell edits and, through the replace dialog, for each affected row.
		/// The row's type is set locally, and the amount on type returned by the shared function is
		/// stored. Notifying TranslatedConstraintType refreshes the displayed type.
		/// </summary>
		private async Task ConstraintTypeChanged(FeedingSheetRow row, BestmixFormulaMaterialConstraintType constraintType)
		{
			CreateFeedingSheetResult(clearFeedingSheet: true);
			row.ConstraintType = constraintType;

			var result = await ExecuteSharedFunction(SharedFunction.FormulaSetFeedingSheetConstraintType, Entity!, new FunctionArgument()
					.WithTypedId(row.MaterialTypedId)
					.WithBool(row.IsConcentrate)
					.WithString(constraintType.Name));

			row.VisualAmountOnType = result.Result.Json.FromJson<double?>();
			row.NotifyOfPropertyChange(nameof(FeedingSheetRow.TranslatedConstraintType));
		}

		/// <summary>
		/// With clearFeedingSheet false, existing results stay and a list is created only when none
		/// exists. The grid context is always rebuilt, because its nutrient columns depend on the
		/// current first result row.
		/// </summary>
		private void CreateFeedingSheetResult(bool clearFeedingSheet)
		{
			if (clearFeedingSheet || Entity!.FeedingSheetResult == null)
			{
				Entity.FeedingSheetResult = new List<FeedingSheetResultRow>();
			}

			FeedingSheetResultContext = CreateFeedingSheetResultContext();
		}

		/// <summary>
		/// Columns in order: step value of the feeding-sheet parameter, nutrient targets, total
		/// weight basis, up to three material columns, and nutrient results. Nutrient columns
		/// appear only when the first result row holds a matching cell, so an empty result list
		/// gives only the step, total and material columns.
		/// </summary>
		private NorrorelGridContext<FeedingSheetResultRow> CreateFeedingSheetResultContext()
		{
			var ctx = new NorrorelGridContext<FeedingSheetResultRow>();

			var ingredientParameter = Entity!.FeedingSheetParameter;

			ctx.AddFieldNumeric(NorrorelTranslateToken.FromText($"{ingredientParameter?.DescriptionOrNoDescription} - {ingredientParameter?.Unit?.DescriptionOrNoDescription}"), x => x.StepValue, false, ingredientParameter?.NumberOfDecimals);

			var wds = new WorkingDataSet(ClientContext);
			// Target columns skip nutrients whose constraint is MinimumMaximum; the result columns
			// further down include them.
			Entity.RationTemplate!.NutrientSelectionFeedingSheet.Where(x => x.Show && x.BestmixFeedingSheetNutrientConstraintName != BestmixFeedingSheetNutrientConstraint.MinimumMaximum.Name).ForEach(x =>
			{
				// Only the first row decides the columns, and the index found there is used for
				// every row, so all rows must list their nutrient cells in the same order.
				var calculatedRow = Entity.FeedingSheetResult?.FirstOrDefault();
				if (calculatedRow != null)
				{
					var calculatedRowCell = calculatedRow.FeedingSheetResultNutrientRows.FirstOrDefault(y => y.NutrientId == x.NutrientId && y.BestmixFeedingSheetNutrientConstraintName == x.BestmixFeedingSheetNutrientConstraintName);
					if (calculatedRowCell != null)
					{
						var nutrient = _nutrients!.FirstOrDefault(y => y.Id == x.NutrientId);
						var formatter = wds.UnitSystem.GetFormatter(x.NutrientId);
						var index = calculatedRow.FeedingSheetResultNutrientRows.IndexOf(calculatedRowCell);

						// Absolute cells use the absolute unit and decimals, others the
						// weight-base ones. Without a formatter, the header has no unit and the
						// column shows 0 decimals.
						var unit = calculatedRowCell.Absolute ? formatter?.AbsoluteUnit : formatter?.WeightBaseUnit;
						var decimals = formatter != null ? calculatedRowCell.Absolute ? formatter.AbsoluteNumberOfDecimals : formatter.WeightBaseNumberOfDecimals : 0;
						// The column's user setting is keyed by nutrient id; for nutrient 12 the
						// key parts are "Field_Target", "Nutrient", "12".
						ctx.AddFieldNumeric(NorrorelTranslateToken.FromText($"{BestmixToken.Field_Target.TokenTranslatedValue} {nutrient?.DescriptionOrNoDescription} - {unit?.DescriptionOrNoDescription}"), x => x.FeedingSheetResultNutrientRows[index].Target, false, decimals).WithHasDynamicUserSetting("Field_Target", "Nutrient", nutrient!.Id.ToString());
					}
				}
			});

			ctx.AddFieldNumeric(BestmixToken.Field_TotalWeightBasis, x => x.TotalWeightBasis, false, _rationCompositionDecimals).WithHasDynamicUserSetting(nameof(FeedingSheetResultRow.TotalWeightBasis));

			if (Entity.FeedingSheetParameterMaterial1 != null)
			{
				// The header prefers the constraint's ingredient overlay description and falls
				// back to the material's description, then to an empty string.
				var columnHeader = Entity.MaterialConstraints.GetByDomainKey(Entity.FeedingSheetParameterDomainKey1)?.IngredientOverlayDescription;
				if (string.IsNullOrWhiteSpace(columnHeader))
				{
					columnHeader = Entity.FeedingSheetParameterMaterial1?.DescriptionOrNoDescription;
				}
				ctx.AddFieldNumeric(NorrorelTranslateToken.FromText(columnHeader ?? ""), x => x.Material1Value, false, _rationCompositionDecimals).WithHasDynamicUserSetting(nameof(FeedingSheetResultRow.Material1Value));
			}

			if (Entity.FeedingSheetParameterMaterial2 != null)
			{
				var columnHeader = Entity.MaterialConstraints.GetByDomainKey(Entity.FeedingSheetParameterDomainKey2)?.IngredientOverlayDescription;
				if (string.IsNullOrWhiteSpace(columnHeader))
				{
					columnHeader = Entity.FeedingSheetParameterMaterial2?.DescriptionOrNoDescription;
				}
				ctx.AddFieldNumeric(NorrorelTranslateToken.FromText(columnHeader ?? ""), x => x.Material2Value, false, _rationCompositionDecimals).WithHasDynamicUserSetting(nameof(FeedingSheetResultRow.Material2Value));
			}

			if (Entity.FeedingSheetParameterMaterial3 != null)
			{
				var columnHeader = Entity.MaterialConstraints.GetByDomainKey(Entity.FeedingSheetParameterDomainKey3)?.IngredientOverlayDescription;
				if (string.IsNullOrWhiteSpace(columnHeader))
				{
					columnHeader = Entity.FeedingSheetParameterMaterial3?.DescriptionOrNoDescription;
				}
				ctx.AddFieldNumeric(NorrorelTranslateToken.FromText(columnHeader ?? ""), x => x.Material3Value, false, _rationCompositionDecimals).WithHasDynamicUserSetting(nameof(FeedingSheetResultRow.Material3Value));
			}

			Entity.RationTemplate!.NutrientSelectionFeedingSheet.Where(x => x.Show).ForEach(x =>
			{
				var calculatedRow = Entity.FeedingSheetResult?.FirstOrDefault();
				if (calculatedRow != null)
				{
					var calculatedRowCell = calculatedRow.FeedingSheetResultNutrientRows.FirstOrDefault(y => y.NutrientId == x.NutrientId && y.BestmixFeedingSheetNutrientConstraintName == x.BestmixFeedingSheetNutrientConstraintName);
					if (calculatedRowCell != null)
					{
						var nutrient = _nutrients!.FirstOrDefault(y => y.Id == x.NutrientId);
						var formatter = wds.UnitSystem.GetFormatter(x.NutrientId);
						var index = calculatedRow.FeedingSheetResultNutrientRows.IndexOf(calculatedRowCell);

						var unit = calculatedRowCell.Absolute ? formatter?.AbsoluteUnit : formatter?.WeightBaseUnit;
						var decimals = formatter != null ? calculatedRowCell.Absolute ? formatter.AbsoluteNumberOfDecimals : formatter.WeightBaseNumberOfDecimals : 0;
						// Same per-nutrient lookup as the target columns, but for every shown
						// nutrient and reading Value instead of Target.
						ctx.AddFieldNumeric(NorrorelTranslateToken.FromText($"{NorrorelTranslateToken.Field_Result.TokenTranslatedValue} {nutrient?.DescriptionOrNoDescription} - {unit?.DescriptionOrNoDescription}"), x => x.FeedingSheetResultNutrientRows[index].Value, false, decimals).WithHasDynamicUserSetting("Field_Result", "Nutrient", nutrient!.Id.ToString());
					}
				}
			});

			ctx.DynamicItems = () => Entity.FeedingSheetResult;
			ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_Edit_FeedingSheetResultGrid));
			return ctx;
		}

		/// <summary>
		/// Produces the string compared with the EntityJson snapshot. When formulating as a
		/// concentrate, "|" and the JSON of the first concentrate sub-formula are appended, or of a
		/// new Recipe when none exists, so edits to that recipe also count as a change.
		/// </summary>
		private string? GetFeedingSheetJson()
		{
			var json = Entity.ToJson();
			if (Entity.FormulateAsConcentrate)
			{
				json += "|" + (Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate) ?? new Recipe()).ToJson();
			}
			return json;
		}

		/// <summary>
		/// Adds icons only when both bounds are set and the maximum is below the minimum. With
		/// minimum 5 and maximum 3, the minimum cell gets one error message and the maximum cell
		/// the other; any other pair gets an empty decoration.
		/// </summary>
		private NorrorelGridCellDecoration FeedingSheetRowCellDecorator(RowCellValue rowCell, string fieldName)
		{
			var cell = new NorrorelGridCellDecoration();
			var row = (FeedingSheetRow)rowCell.CurrentRow!;
			if (row.VisualMinimum != null && row.VisualMaximum != null && row.VisualMaximum < row.VisualMinimum)
			{
				if (fieldName == nameof(FeedingSheetRow.VisualMinimum))
				{
					cell.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
				}
				if (fieldName == nameof(FeedingSheetRow.VisualMaximum))
				{
					cell.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
				}
			}

			return cell;
		}

		/// <summary>
		/// Does nothing for a null or empty row list. Otherwise it opens a dialog listing the
		/// constraint types, and the dialog applies the chosen type to the visible or selected rows
		/// through ConstraintTypeChanged, so each row gets the same shared-function call as a
		/// single edit.
		/// </summary>
		private async Task ConstraintTypeReplace(IList? rows, NorrorelObservableCollection<FeedingSheetRow> selectedRows)
		{
			if (rows is null or { Count: 0 }) { return; }
			var visibleRows = rows.Cast<FeedingSheetRow>();
			var constraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFeedingSheetMaterialConstraintTypes(_controller.TranslatedEnumHelper.Token).OrderBy(c => c.DisplaySequence).ToList();
			var vm = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaMaterialConstraintType>(GridFieldKeys.FormulaCompositionGridFieldKey.Type.TranslateToken,
				async x => await ReplaceCompositionTypeHelper.DoReplace<FeedingSheetRow, BestmixFormulaMaterialConstraintType>(x, visibleRows, selectedRows, ConstraintTypeChanged),
				constraintTypes, constraintTypes, false, selectedRows.Count, true);

			await DialogProvider.ShowDialog(vm);
		}

		#endregion
	}
}
