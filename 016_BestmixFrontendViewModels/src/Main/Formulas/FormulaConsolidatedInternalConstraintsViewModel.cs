/*
 * Shows a formula's consolidated internal material constraints in two grids, one for sum
 * constraints and one for ratio constraints. Activating the tab, optimizing while the tab is
 * active, or refreshing the entity while it is initialized and active all lead to
 * SetInternalConstraints. That method first checks for blocked or unreadable included recipes and,
 * only if there are none, fetches the constraint rows through a shared function and hands them to
 * a helper. The helper is created lazily or rebuilt on entity refresh, while the grid contexts and
 * add buttons are built once per cycle, guarded by a flag that Reset clears.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Subclasses supply the grid setting keys, the tab visibility, the default tab, an optional extra
/// row filter and the feature switches.
/// </summary>
public abstract class FormulaConsolidatedInternalConstraintsViewModel<TFormula>
	: FormulaEditViewModelPartBase<TFormula>
	where TFormula : Formula, IDomainObject
{
	protected readonly FormulaEditController	Controller;

	/// <summary>
	/// True once the grid contexts and buttons exist; while it stays true, later loads only replace
	/// the rows inside the existing grids.
	/// </summary>
	private bool								_internalConstraintsInitialized;
	private readonly FormulaOpenedFrom			_formulaOpenedFrom;
	/// <summary>
	/// Stored so that every helper created later receives the current type, including the one
	/// rebuilt after an entity refresh.
	/// </summary>
	private OptimizationType					_solverModelOptimizationType;

	/// <summary>
	/// Holds the constraint rows and builds the grid contexts; it captures Entity and
	/// CanEditConstraints at creation, so it is replaced after a refresh.
	/// </summary>
	private FormulaInternalConstraintsViewModelHelper<TFormula>	_internalConstraintViewModelHelper;

	/// <summary>
	/// Protected so subclasses can refer to the sum and ratio sub tabs by position.
	/// </summary>
	protected const int							SumTabIndex = 0;
	protected const int							RatioTabIndex = 1;

	//	Sum
	private NorrorelGridContext<InternalMaterialConstraintRow>	_internalMaterialConstraintsSumContext;
	public NorrorelGridContext<InternalMaterialConstraintRow>	InternalMaterialConstraintsSumContext
	{
		get => _internalMaterialConstraintsSumContext;
		private set
		{
			// Assigning an equal value raises no PropertyChanged; InternalMaterialConstraintAdd
			// relies on this behaviour.
			if (object.Equals(_internalMaterialConstraintsSumContext, value))
				return;

			_internalMaterialConstraintsSumContext = value;
			OnPropertyChanged();
		}
	}

	//	Ratio
	private NorrorelGridContext<InternalMaterialConstraintRow>	_internalMaterialConstraintsRatioContext;
	public NorrorelGridContext<InternalMaterialConstraintRow>	InternalMaterialConstraintsRatioContext
	{
		get => _internalMaterialConstraintsRatioContext;
		private set
		{
			if (object.Equals(_internalMaterialConstraintsRatioContext, value))
				return;

			_internalMaterialConstraintsRatioContext = value;
			OnPropertyChanged();
		}
	}

	private NorrorelMenuItemCollection				_sumButtons;
	public NorrorelMenuItemCollection				SumButtons
	{
		get => _sumButtons;
		set
		{
			if (object.Equals(_sumButtons, value))
				return;

			_sumButtons = value;
			OnPropertyChanged();
		}
	}

	private NorrorelMenuItemCollection				_ratioButtons;
	public NorrorelMenuItemCollection				RatioButtons
	{
		get => _ratioButtons;
		set
		{
			if (object.Equals(_ratioButtons, value))
				return;

			_ratioButtons = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// The default returns an empty filter, and it is called once per grid, so each grid gets its
	/// own filter instance.
	/// </summary>
	protected virtual NorrorelFilter<InternalMaterialConstraintRow>	AdditionalRowFilter()
	{
		return new NorrorelFilter<InternalMaterialConstraintRow>();
	}

	public abstract NorrorelUserSettingKey			SumGridSettingKey { get; }
	public abstract NorrorelUserSettingKey			RatioGridSettingKey { get; }
	public abstract bool						IsSumTabVisible { get; }
	public abstract bool						IsRatioTabVisible { get; }

	/// <summary>
	/// If multiple tabs: Set the initial Tabcontrol to the tab, users need to see after opening the formula.
	/// </summary>
	protected abstract void						ActivateDefaultTab();

	public override NorrorelTranslateToken			DisplayToken => BestmixToken.UiLabel_ConsolidatedInternalConstraints;

	/// <summary>
	/// Editing is always allowed unless the formula was opened as a Multiblend sub recipe; in that
	/// case the user needs an explicit Update permission on the entity.
	/// </summary>
	public virtual bool							CanEditConstraints => _formulaOpenedFrom != FormulaOpenedFrom.Multiblend_SubRecipe ||
																	Permissions.HasDataPermission(Entity, Norrorel.Framework.Enums.EntityPermission.Update, onlyExplicitPermissions: true);

	private bool								_blockedRecipes;
	public bool									HasBlockedRecipes
	{
		get => _blockedRecipes;
		set
		{
			if (_blockedRecipes == value)
				return;

			_blockedRecipes = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Feature switches forwarded to the helper; all are off unless a subclass overrides them.
	/// </summary>
	protected virtual bool						HasFunctionManageLowerAndUpperLimits => false;
	protected virtual bool						HasFunctionShowPrices => false;
	protected virtual bool						HasFunctionColumnRootMinMax => false;

	private int									_selectedSubTabIndex;
	public int									SelectedSubTabIndex
	{
		get => _selectedSubTabIndex;
		set
		{
			if (_selectedSubTabIndex == value)
				return;

			_selectedSubTabIndex = value;
			OnPropertyChanged();
		}
	}

	protected FormulaConsolidatedInternalConstraintsViewModel(FormulaEditController controller, FormulaOpenedFrom formulaOpenedFrom)
	{
		Controller = controller;
		_formulaOpenedFrom = formulaOpenedFrom;
		// Standard (least cost) is the default until SetSolverModelOptimizationType supplies the solver
		// model's type.
		_solverModelOptimizationType = OptimizationType.Standard;
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		ActivateDefaultTab();
	}

	/// <summary>
	/// Constraints are loaded on activation rather than on initialization, so inactive tabs do not
	/// call the shared function.
	/// </summary>
	public override async Task OnTabActivated()
	{
		await SetInternalConstraints();
	}

	protected override async Task OnAfterEntityRefresh()
	{
		await base.OnAfterEntityRefresh();

		// Before initialization this does nothing here, and the first load comes from
		// OnTabActivated.
		if (IsInitialized)
		{
			// Clearing the flag makes the next load rebuild the grids and buttons for the
			// refreshed entity.
			Reset();

			_internalConstraintViewModelHelper = new FormulaInternalConstraintsViewModelHelper<TFormula>(
				Entity,
				this,
				CanEditConstraints,
				Controller,
				HasFunctionManageLowerAndUpperLimits,
				HasFunctionShowPrices,
				HasFunctionColumnRootMinMax,
				_solverModelOptimizationType);

			// An inactive tab skips the fetch; its next activation loads the data.
			if (IsActive)
				await SetInternalConstraints();

			ActivateDefaultTab();
		}
	}

	private void Reset()
	{
		_internalConstraintsInitialized = false;
	}

	public override async Task OnAfterOptimize()
	{
		if (IsActive)
			await SetInternalConstraints();
	}

	private async Task SetInternalConstraints()
	{
		// The recipe counts as blocked when the user lacks the ignore-blocked permission and an
		// included formula is blocked, or when any sub formula whose Id is not -1 lacks explicit
		// Read permission. For example, a user holding the ignore permission is still blocked if
		// one saved sub formula is unreadable.
		HasBlockedRecipes = (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe)
								&& BlockedRecipeHelper.HasBlockedIncludedFormulas(Entity))
							|| Entity.IncludedSubFormulas.Where(x => x.Id != -1)
								.Any(subFormula => !Permissions.HasDataPermission(subFormula, Norrorel.Framework.Enums.EntityPermission.Read, onlyExplicitPermissions: true));

		// When blocked, nothing is fetched and any grids already shown keep their previous rows.
		if (!HasBlockedRecipes)
			SetInternalConstraints(await this.ExecuteSharedFunction(SharedFunction.FormulaGetInternalConstraints, Entity, new Norrorel.Framework.Core.FunctionArgument().WithBool(true).WithString(Controller.TranslatedEnumHelper.Token)));
	}

	private void SetInternalConstraints(Norrorel.Framework.Core.FunctionResponse response)
	{
		// The helper can still be null when the tab is activated before any entity refresh has
		// created it.
		if (_internalConstraintViewModelHelper == null)
		{
			_internalConstraintViewModelHelper = new FormulaInternalConstraintsViewModelHelper<TFormula>(
				Entity,
				this,
				CanEditConstraints,
				Controller,
				HasFunctionManageLowerAndUpperLimits,
				HasFunctionShowPrices,
				HasFunctionColumnRootMinMax,
				_solverModelOptimizationType);
		}

		// Rows are replaced on every call, but the contexts below are built only on the first call
		// after a reset.
		_internalConstraintViewModelHelper.SetInternalConstraintRows(response);

		if (!_internalConstraintsInitialized)
		{
			// Both grids are always created read-only; CanEditConstraints only decides whether the
			// add buttons exist.
			const bool readOnly = true;

			InternalMaterialConstraintsSumContext = _internalConstraintViewModelHelper.CreateInternalConstraintsContext(
				BestmixInternalMaterialConstraintType.Sum,
				BestmixToken.Field_Sum,
				BestmixToken.Button_RemoveSum,
				SumGridSettingKey,
				AdditionalRowFilter(),
				Controller.CompositionDecimals,
				_formulaOpenedFrom,
				readOnly);

			InternalMaterialConstraintsRatioContext = _internalConstraintViewModelHelper.CreateInternalConstraintsContext(
				BestmixInternalMaterialConstraintType.Ratio,
				BestmixToken.Field_Ratio,
				BestmixToken.Button_RemoveRatio,
				RatioGridSettingKey,
				AdditionalRowFilter(),
				Controller.CompositionDecimals,
				_formulaOpenedFrom,
				readOnly);

			// Without edit rights, SumButtons and RatioButtons keep their earlier value, which is
			// null until they are first set.
			if (CanEditConstraints)
			{
				// The lambda reads InternalMaterialConstraintsSumContext when clicked, so it uses
				// whatever context is current at that moment.
				SumButtons = new NorrorelMenuItemCollection
				{
					new NorrorelMenuButton(
						BestmixToken.Button_AddSum,
						NorrorelImage.Plus,
						CommandBuilder.CreateAsync(async () => await InternalMaterialConstraintAdd(
							BestmixInternalMaterialConstraintType.Sum,
							BestmixToken.Field_Sum,
							InternalMaterialConstraintsSumContext,
							BestmixToken.Button_RemoveSum)),
						() => HasAccessRead)
				};

				RatioButtons = new NorrorelMenuItemCollection
				{
					new NorrorelMenuButton(
						BestmixToken.Button_AddRatio,
						NorrorelImage.Plus,
						CommandBuilder.CreateAsync(async () => await InternalMaterialConstraintAdd(
							BestmixInternalMaterialConstraintType.Ratio,
							BestmixToken.Field_Ratio,
							InternalMaterialConstraintsRatioContext,
							BestmixToken.Button_RemoveRatio)),
						() => HasAccessRead)
				};
			}

			_internalConstraintsInitialized = true;
		}
	}

	private async Task InternalMaterialConstraintAdd(
		BestmixInternalMaterialConstraintType extraConstraintType,
		NorrorelTranslateToken headerToken,
		NorrorelGridContext<InternalMaterialConstraintRow> ctx,
		NorrorelTranslateToken removeToken)
	{
		await _internalConstraintViewModelHelper.AddMaterialConstraint(
			extraConstraintType,
			headerToken,
			ctx,
			removeToken);

		// Constraint types are compared by Name rather than by reference.
		if (extraConstraintType.Name == BestmixInternalMaterialConstraintType.Sum.Name)
		{
			// The helper may change ctx in place, and ctx may already be the current context;
			// assigning it directly would then be skipped by the equality check. The temporary
			// context forces two change notifications, so the view binds again to ctx.
			InternalMaterialConstraintsSumContext = new NorrorelGridContext<InternalMaterialConstraintRow>
			{
				ShowAutoFilterRow = false
			};

			InternalMaterialConstraintsSumContext = ctx;
		}

		if (extraConstraintType.Name == BestmixInternalMaterialConstraintType.Ratio.Name)
		{
			InternalMaterialConstraintsRatioContext = new NorrorelGridContext<InternalMaterialConstraintRow>
			{
				ShowAutoFilterRow = false
			};

			InternalMaterialConstraintsRatioContext = ctx;
		}
	}

	/// <summary>
	/// This may be called before the helper exists; the stored value is then applied when the
	/// helper is created.
	/// </summary>
	public void SetSolverModelOptimizationType(OptimizationType solverModelOptimizationType)
	{
		_solverModelOptimizationType = solverModelOptimizationType;

		if (_internalConstraintViewModelHelper != null)
			_internalConstraintViewModelHelper.SetSolverModelOptimizationType(solverModelOptimizationType);
	}
}
