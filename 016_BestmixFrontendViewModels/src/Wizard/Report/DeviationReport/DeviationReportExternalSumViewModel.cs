/*
 * Shows the external sum constraints of a source and a target formula side by side in a deviation
 * report grid. Build constructs the view model and awaits InitializeGrid. RebuildGrid creates the
 * grid context through CreateExternalSumContext, which first copies the visibility flags from
 * shared configuration via SetVisibleColumns, and RepopulateRowsForGrid fills ExternalSumRows
 * once. The grid reads its rows and fixed filter through lambdas, so ApplyFilter and later row
 * assignments take effect simply by replacing those properties. Each deviation column is visible
 * only when both its band flag and its deviation kind flag are on, and every setter raises change
 * events for the combined properties it affects.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels;
using AutoMapper;
using Bestmix.Business.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Deviation;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.Report.DeviationReport;

public class DeviationReportExternalSumViewModel : DeviationReportExternalConstraintViewModel {

	/// <summary>
	/// Rows shown by the grid; null or empty until RepopulateRowsForGrid builds them, and this
	/// class never rebuilds a non-empty collection.
	/// </summary>
	private DeviationRecipeExternalConstraintRowCollection _externalSumRows;
	/// <summary>
	/// Filter that the grid pulls through DynamicFixedFilter; null until ApplyFilter first runs.
	/// </summary>
	private NorrorelFilter<DeviationRecipeExternalConstraintRow> _fixedFilter;
	/// <summary>
	/// The band and column flags are false until SetVisibleColumns copies configuration into them.
	/// The two deviation kind flags are set only through SetDeviationType.
	/// </summary>
	private bool _isMinimumMaximumVisible;
	private bool _isLowerUpperLimitVisible;
	private bool _isSwingMinMaxVisible;
	private bool _isIngoingWeightVisible;
	private bool _isPercentBatchVisible;
	private bool _isTypeVisible;
	private bool _isAbsoluteDeviationVisible;
	private bool _isPercentualDeviationVisible;

	public DeviationReportExternalSumViewModel(ISharedConfiguration sharedstate, Formula sourceFormula, Formula targetFormula) : base(sharedstate,sourceFormula,targetFormula)
	{
		// Registers translated enums with the helper before the grid is initialized. The helper
		// later supplies FieldPercOrBatchToken and is passed to BuildExternalConstraintRows.
		FormulaTranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnums();
		FormulaTranslatedEnumHelper.RegisterTranslatedExternalConstraintsEnums(BestmixExternalMaterialConstraintType.Sum,SourceFormula);
	}

	/// <summary>
	/// Creates the view model and awaits InitializeGrid before returning it, so callers get an
	/// instance whose grid setup has already finished.
	/// </summary>
	public static async Task<DeviationReportExternalSumViewModel> Build(ISharedConfiguration sharedstate, Formula sourceRecipe, Formula targetRecipe)
	{
		var viewModel = new DeviationReportExternalSumViewModel(sharedstate,sourceRecipe, targetRecipe);
		await viewModel.InitializeGrid();
		return viewModel;
	}

	public override NorrorelTranslateToken DisplayToken => (NorrorelTranslateToken)BestmixToken.Field_ExternalSum;

	public DeviationRecipeExternalConstraintRowCollection ExternalSumRows
	{
		get => this._externalSumRows;
		private set
		{
			// Skips the change event when the same collection is assigned again.
			if (Equals(this._externalSumRows, value))
			{
				return;
			}
			this._externalSumRows = value;
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExternalSumRows)));
		}
	}

	public NorrorelFilter<DeviationRecipeExternalConstraintRow> FixedFilter
	{
		get => this._fixedFilter;
		private set
		{
			if (Equals(this._fixedFilter, value))
			{
				return;
			}
			this._fixedFilter = value;
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FixedFilter)));
		}
	}

	public bool IsMinimumMaximumVisible
	{
		get => this._isMinimumMaximumVisible;
		private set
		{
			if (this._isMinimumMaximumVisible == value)
			{
				return;
			}
			this._isMinimumMaximumVisible = value;
			// Besides its own name, raises change events for both min/max deviation columns,
			// because each of them is ANDed with this flag.
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAbsoluteDeviationMinMaxVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPercentualDeviationMinMaxVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsMinimumMaximumVisible)));
		}
	}

	public bool IsLowerUpperLimitVisible
	{
		get => this._isLowerUpperLimitVisible;
		private set
		{
			if (this._isLowerUpperLimitVisible == value)
			{
				return;
			}
			this._isLowerUpperLimitVisible = value;
			// Notifies both limit deviation columns, which depend on this flag together with the
			// deviation kind flags.
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAbsoluteDeviationLimitVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPercentualDeviationLimitVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLowerUpperLimitVisible)));
		}
	}

	public bool IsSwingMinMaxVisible
	{
		get => this._isSwingMinMaxVisible;
		private set
		{
			if (this._isSwingMinMaxVisible == value)
			{
				return;
			}
			this._isSwingMinMaxVisible = value;
			// Notifies both swing deviation columns, which depend on this flag together with the
			// deviation kind flags.
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAbsoluteDeviationSwingVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPercentualDeviationSwingVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSwingMinMaxVisible)));
		}
	}

	public bool IsIngoingWeightVisible
	{
		get => this._isIngoingWeightVisible;
		private set
		{
			if (this._isIngoingWeightVisible == value)
			{
				return;
			}
			this._isIngoingWeightVisible = value;
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsIngoingWeightVisible)));
		}
	}

	public bool IsPercentBatchVisible
	{
		get => this._isPercentBatchVisible;
		private set
		{
			if (this._isPercentBatchVisible == value)
			{
				return;
			}
			this._isPercentBatchVisible = value;
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPercentBatchVisible)));
		}
	}

	public bool IsTypeVisible
	{
		get => this._isTypeVisible;
		private set
		{
			if (this._isTypeVisible == value)
			{
				return;
			}
			this._isTypeVisible = value;
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTypeVisible)));
		}
	}

	public bool IsAbsoluteDeviationVisible
	{
		get => this._isAbsoluteDeviationVisible;
		private set
		{
			if (this._isAbsoluteDeviationVisible == value)
			{
				return;
			}
			this._isAbsoluteDeviationVisible = value;
			// A change raises events for all three absolute deviation columns, one per band.
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAbsoluteDeviationMinMaxVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAbsoluteDeviationSwingVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAbsoluteDeviationLimitVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAbsoluteDeviationVisible)));
		}
	}

	public bool IsPercentualDeviationVisible
	{
		get => this._isPercentualDeviationVisible;
		private set
		{
			if (this._isPercentualDeviationVisible == value)
			{
				return;
			}
			this._isPercentualDeviationVisible = value;
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPercentualDeviationMinMaxVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPercentualDeviationSwingVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPercentualDeviationLimitVisible)));
			this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPercentualDeviationVisible)));
		}
	}

	/// <summary>
	/// Example: with min/max on and only percentual chosen, PercentualDeviationMinMax is visible
	/// and AbsoluteDeviationMinMax is hidden.
	/// </summary>
	public bool IsAbsoluteDeviationMinMaxVisible => this.IsMinimumMaximumVisible && this.IsAbsoluteDeviationVisible;

	public bool IsPercentualDeviationMinMaxVisible => this.IsMinimumMaximumVisible && this.IsPercentualDeviationVisible;

	public bool IsAbsoluteDeviationSwingVisible => this.IsSwingMinMaxVisible && this.IsAbsoluteDeviationVisible;

	public bool IsPercentualDeviationSwingVisible => this.IsSwingMinMaxVisible && this.IsPercentualDeviationVisible;

	public bool IsAbsoluteDeviationLimitVisible => this.IsLowerUpperLimitVisible && this.IsAbsoluteDeviationVisible;

	public bool IsPercentualDeviationLimitVisible => this.IsLowerUpperLimitVisible && this.IsPercentualDeviationVisible;

	protected override void RebuildGrid()
	{
		// Replaces the grid context wholesale, which also re-reads the visibility settings from
		// configuration.
		this.GridContext = this.CreateExternalSumContext();
	}

	protected override async Task RepopulateRowsForGrid()
	{
		// Rows are built only once; a non-empty collection is kept even if the visibility flags
		// have changed since it was built.
		if (this.ExternalSumRows.IsNullOrEmpty())
		{
			// The band flags passed here are whatever SetVisibleColumns last stored, so they are
			// all false if no grid context has been created yet.
			ExternalSumRows = await BuildExternalConstraintRows(SourceFormula,TargetFormula,BestmixExternalMaterialConstraintType.Sum,
				FormulaTranslatedEnumHelper, IsMinimumMaximumVisible,IsLowerUpperLimitVisible, IsSwingMinMaxVisible);
		}
	}

	private void SetVisibleColumns()
	{
		// Each flag is copied from shared configuration; assigning an unchanged value raises no
		// event.
		this.IsMinimumMaximumVisible = this.SharedState.Configuration.Settings.ExternalSumMinMax;
		this.IsLowerUpperLimitVisible = this.SharedState.Configuration.Settings.ExternalSumLowerUpper;
		// Swing needs both the setting and SwingEnabled on the working data set. With the setting
		// on but swing disabled, the flag stays false, which matches the swing band that
		// CreateExternalSumContext leaves out.
		this.IsSwingMinMaxVisible = this.SharedState.Configuration.Settings.ExternalSumSwingMinMax && this._wds.SwingEnabled();
		this.IsPercentBatchVisible = this.SharedState.Configuration.Settings.ExternalSumValueType;
		this.IsIngoingWeightVisible = this.SharedState.Configuration.Settings.ExternalSumIngoingWeight;
		this.IsTypeVisible = this.SharedState.Configuration.Settings.ExternalSumConstraintType;
	}

	private NorrorelGridContext<DeviationRecipeExternalConstraintRow> CreateExternalSumContext()
	{
		// The ingoing weight header shows the composition unit description. If the unit system or
		// its composition unit is null, the parameter falls back to an empty string.
		var ingoWeightUnit = new WorkingDataSet(ClientContext).UnitSystem?.CompositionUnit?.DescriptionOrNoDescription 
		                      ?? string.Empty;
		// Flags are refreshed before any columns are chosen, because the optional columns below
		// are added only if their flag is true at this moment.
		this.SetVisibleColumns();
		var gridContext = new NorrorelGridContext<DeviationRecipeExternalConstraintRow>
		{
			GridBands = new()
		};

		gridContext
			.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
		gridContext
			.AddFieldLabel(NorrorelTranslateToken.Field_Description,x => x.Description);
		// This column is added but hidden by default.
		gridContext
			.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,x => x.ExtendedDescription).WithIsVisible(false);
		gridContext
			.AddFieldNumeric(BestmixToken.Field_AmountType, x => x.VisualAmountOnType,numberOfDecimals:CompositionDecimals);
		// The type, percent/batch and ingoing weight columns are included or left out when the
		// grid is built, not toggled dynamically, so a change in these settings needs a rebuild
		// before it shows.
		if (this.IsTypeVisible)
		{
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TranslatedConstraintType);
		}

		if (this.IsPercentBatchVisible)
		{
			gridContext.AddFieldNumeric(this.FormulaTranslatedEnumHelper.FieldPercOrBatchToken, x => x.VisualAmountPercentageMain,numberOfDecimals:CompositionDecimals);
		}
		
		if (this.IsIngoingWeightVisible)
		{
			gridContext.AddFieldNumeric(BestmixToken.Field_IngoingWeight_Unit.WithParams(ingoWeightUnit), x => x.VisualAmountAbsoluteMain,numberOfDecimals:CompositionDecimals);
		}

		// Header parameter for the percentual deviation columns. It is Percentage when the
		// composition display type name equals InPercent's name, otherwise Batch.
		NorrorelTranslateToken token = (NorrorelTranslateToken)(this.CompositionDisplayTypeName == ((NorrorelEnum)BestmixCompositionDisplayType.InPercent).Name 
			? BestmixToken.Field_Percentage : BestmixToken.Field_Batch);
		// Every field added so far goes into an unlabelled, fixed band. This step must run before
		// the banded fields are added; otherwise ForEach would move those fields out of their own
		// bands.
		var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken){AllowMoving = false};
		gridContext
			.GridFields
			.ForEach(x=> x.Band = emptyBand);
		gridContext.GridBands.Add(emptyBand);
		// The band and its fields use visibility lambdas that read the flags each time they are
		// evaluated. This lets SetVisibleColumns and SetDeviationType show or hide them without
		// recreating the context.
		var minMaxBand = new NorrorelGridBand(BestmixToken.Field_MinimumMaximum).WithAllowMoving(true).WithIsDynamic(true);
		minMaxBand.WithDynamicIsVisible(() => this.IsMinimumMaximumVisible);
		gridContext.GridBands.Add(minMaxBand);
		gridContext.AddFieldNumeric(NorrorelTranslateToken.Minimum, x => x.Minimum,numberOfDecimals:CompositionDecimals)
			.WithIsSortable(true).WithAllowMoving(true).WithBand(minMaxBand).WithDynamicIsVisible(()=>this.IsMinimumMaximumVisible);
		gridContext.AddFieldNumeric(NorrorelTranslateToken.Maximum, x => x.Maximum,numberOfDecimals:CompositionDecimals)
			.WithIsSortable(true).WithAllowMoving(true).WithBand(minMaxBand).WithDynamicIsVisible(()=>this.IsMinimumMaximumVisible);
		
		// The absolute deviation header takes no parameter, while the percentual one below it
		// takes the Percentage or Batch token.
		gridContext.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationMinMax,numberOfDecimals:CompositionDecimals)
			.WithIsSortable(true).WithAllowMoving(true).WithBand(minMaxBand).WithDynamicIsVisible(() => this.IsAbsoluteDeviationMinMaxVisible);
		gridContext.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(token), x => x.PercentualDeviationMinMax,numberOfDecimals:CompositionDecimals)
			.WithIsSortable(true).WithAllowMoving(true).WithBand(minMaxBand).WithDynamicIsVisible(() => this.IsPercentualDeviationMinMaxVisible);

		// Same structure as the min/max band, but bound to IsLowerUpperLimitVisible and the limit
		// deviation flags.
		var lowerUpperLimitBand = new NorrorelGridBand(BestmixToken.UiLabel_LowerLimitUpperLimit).WithAllowMoving(true).WithIsDynamic(true);
		lowerUpperLimitBand.WithDynamicIsVisible(() => this.IsLowerUpperLimitVisible);
		gridContext.GridBands.Add(lowerUpperLimitBand);
		gridContext.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.LowerLimit,numberOfDecimals:CompositionDecimals)
			.WithIsSortable(true).WithAllowMoving(true).WithBand(lowerUpperLimitBand).WithDynamicIsVisible(()=>this.IsLowerUpperLimitVisible);
		gridContext.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.UpperLimit,numberOfDecimals:CompositionDecimals)
			.WithIsSortable(true).WithAllowMoving(true).WithBand(lowerUpperLimitBand).WithDynamicIsVisible(()=>this.IsLowerUpperLimitVisible);
		gridContext.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationLowerUpper,numberOfDecimals:CompositionDecimals)
			.WithIsSortable(true).WithAllowMoving(true).WithBand(lowerUpperLimitBand).WithDynamicIsVisible(() => this.IsAbsoluteDeviationLimitVisible);
		gridContext.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(token), x => x.PercentualDeviationLowerUpper,numberOfDecimals:CompositionDecimals)
			.WithIsSortable(true).WithAllowMoving(true).WithBand(lowerUpperLimitBand).WithDynamicIsVisible(() => this.IsPercentualDeviationLimitVisible);
		// The swing band is added only when swing is enabled on the working data set. Otherwise no
		// swing columns exist at all, rather than merely being hidden.
		if (this._wds.SwingEnabled())
		{
			var swingBand = new NorrorelGridBand(BestmixToken.UiLabel_SwingMinSwingMax).WithAllowMoving(true).WithIsDynamic(true);
			swingBand.WithDynamicIsVisible(() => this.IsSwingMinMaxVisible);
			gridContext.GridBands.Add(swingBand);
			gridContext.AddFieldNumeric(BestmixToken.Field_SwingMin, x => x.SwingMinimum,numberOfDecimals:CompositionDecimals)
				.WithIsSortable(true).WithAllowMoving(true).WithBand(swingBand).WithDynamicIsVisible(()=>this.IsSwingMinMaxVisible);
			gridContext.AddFieldNumeric(BestmixToken.Field_SwingMax, x => x.SwingMaximum,numberOfDecimals:CompositionDecimals)
				.WithIsSortable(true).WithAllowMoving(true).WithBand(swingBand).WithDynamicIsVisible(()=>this.IsSwingMinMaxVisible);
			gridContext.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationSwing,numberOfDecimals:CompositionDecimals)
				.WithIsSortable(true).WithAllowMoving(true).WithBand(swingBand).WithDynamicIsVisible(() => this.IsAbsoluteDeviationSwingVisible);
			gridContext.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(token), x => x.PercentualDeviationSwing,numberOfDecimals:CompositionDecimals)
				.WithIsSortable(true).WithAllowMoving(true).WithBand(swingBand).WithDynamicIsVisible(() => this.IsPercentualDeviationSwingVisible);
		}

		// Rows and the fixed filter are read through lambdas, so a later assignment to
		// ExternalSumRows or FixedFilter reaches the grid without a rebuild.
		gridContext.DynamicItems = () => this.ExternalSumRows;
		gridContext.ShowAutoFilterRow = false;
		gridContext.EnableCustomRowColoring = true;
		
		// The layout is stored under a key specific to the external sum deviation grid.
		gridContext.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeviationReport_ExternalSum_GridLayout);
		gridContext.DynamicFixedFilter = () => this.FixedFilter;
		
		return gridContext;
	}

	public override void ApplyFilter(string deviationReportFilterOption)
	{
		// Starts from an empty filter. An option that matches neither name, or a state with no
		// visible band, leaves it empty.
		var newFilter = new NorrorelFilter<DeviationRecipeExternalConstraintRow>();
		if (deviationReportFilterOption == ((NorrorelEnum)BestmixDeviationReportFilter.WithConstraints).Name)
		{
			//these should consider visibility of column
			if (this.IsMinimumMaximumVisible)
			{
				// Conditions are joined with Or and no parentheses, so a row passes if any added
				// field matches; only fields of visible bands are added.
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Minimum, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Maximum, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
			}
			if (this.IsLowerUpperLimitVisible)
			{
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.UpperLimit, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.LowerLimit, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
			}

			if (this.IsSwingMinMaxVisible)
			{
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.SwingMaximum, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.SwingMinimum, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
			}
		}
		else if (deviationReportFilterOption == ((NorrorelEnum)BestmixDeviationReportFilter.WithDeviation).Name)
		{
			// Example: with only lower/upper visible, the filter gets two Or conditions, on
			// AbsoluteDeviationLowerUpper and PercentualDeviationLowerUpper.
			if (this.IsMinimumMaximumVisible)
			{
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AbsoluteDeviationMinMax, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PercentualDeviationMinMax, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
			}
			if (this.IsLowerUpperLimitVisible)
			{
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AbsoluteDeviationLowerUpper, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PercentualDeviationLowerUpper, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
			}
			if (this.IsSwingMinMaxVisible)
			{
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AbsoluteDeviationSwing, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PercentualDeviationSwing, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);
			}
		}
		// Assigning raises a change event unless Equals reports the new filter equal to the
		// current one.
		this.FixedFilter = newFilter;
	}

	public async Task SetDeviationType(bool absoluteDeviationVisible, bool percentualDeviationVisible)
	{
		// Each setter already raises events for its three columns. The six combined properties are
		// then notified again through NotifyOfPropertyChange.
		IsPercentualDeviationVisible = percentualDeviationVisible;
		IsAbsoluteDeviationVisible = absoluteDeviationVisible;
		
		NotifyOfPropertyChange(nameof(IsAbsoluteDeviationMinMaxVisible));
		NotifyOfPropertyChange(nameof(IsPercentualDeviationMinMaxVisible));
		NotifyOfPropertyChange(nameof(IsAbsoluteDeviationLimitVisible));
		NotifyOfPropertyChange(nameof(IsPercentualDeviationLimitVisible));
		NotifyOfPropertyChange(nameof(IsAbsoluteDeviationSwingVisible));
		NotifyOfPropertyChange(nameof(IsPercentualDeviationSwingVisible));
		// Nothing here runs asynchronously; the work finishes synchronously and a completed task
		// is returned.
		await Task.CompletedTask;
	}
}
