/*
 * Shows the parameter values of a formula project's formulas in one of two grids: one row per
 * formula with a column per overview parameter ("in columns"), or one row per parameter with a
 * column per formula ("in rows"). A server call fills FormulaProjectParametersRowCollection and
 * OverviewParameterIds from the same response, and the rows layout is a pivot built from the same
 * ParameterValue objects, so a value shown in one layout is the same object the other layout
 * shows. Cell edits and column-wide replacements set VisualValue locally, push the value to the
 * server through the parent edit view model, record the formula in ChangedParameterFormulas and
 * copy the other displayed values back from the updated formula. CalculateOverviewParameters later
 * sends those recorded formulas to the server and overwrites the row values in place. The parent
 * calls the OnAfter hooks; grid contexts are built lazily and reset to null whenever they must be
 * rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Overview;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
	/// <summary>
	/// Generic over the concrete project, template and formula types so it can cast ParentViewModel
	/// to the matching FormulaProjectEditViewModel; if the parent is not of exactly these type
	/// arguments, FormulaProjectEditViewModel is null and every member that uses it fails.
	/// </summary>
	public class FormulaProjectParametersOverviewViewModel
		<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula> :
			EditViewModelPartBase<TFormulaProject>,
			IFormulaProjectParametersOverviewViewModel,
			IHasBlockedViewModel
		where TFormulaProject : FormulaProject, new()
		where TFormulaProjectTemplate : FormulaProjectTemplate, new()
		where TFormula : Formula, new()
		where TFormulaTemplate : DomainObject, IHasParameterSelectionValues, IHasExtraInformationValues,
			IHasNutrientSelectionTableSelection, new()
		where TListFormula : class, IListFormula, new()
	{
		private NorrorelFormContext<TFormulaProject> _overviewParametersFormContext;
		private bool _canHaveFormulasInColumn;
		private readonly Func<Task> _onAfterCalculateOverviewParameters;
		private readonly ParametersReplaceHelper _parametersHelper;
		private bool _overviewParametersInColumnsVisible;
		private bool _overviewParametersInRowsVisible;
		private FormulaProjectParametersRowCollection _formulaProjectParametersRowCollection;
		private FormulaProjectParametersInRowsRowCollection _formulaProjectParametersInRowsRowCollection;
		private INorrorelGridContext _overviewParametersInColumnsContext;
		private INorrorelGridContext _overviewParametersInRowsContext;
		private NorrorelFilter<FormulaProjectParametersRow> _formulaSiteFilter;
		private BlockedViewModel _blockedViewModel;
		/// <summary>
		/// List with parameters which are positioned from left to right for each formula in column.
		/// </summary>
		private List<int> _overviewParameterIds = new List<int>();

		/// <summary>
		/// List with IDs of formulas of which formula parameters are recalculated in the background.
		/// </summary>
		private HashSet<NorrorelTypedId> _changedParameterFormulas = new HashSet<NorrorelTypedId>();
		private string _overviewParametersName = BestmixFormulaProjectOverviewParameters.ParametersInColumns.Name;
		private int _formulaSiteIdForFilter = -1;
		private readonly ApplicationSettings _appSettings;

		public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_Overview;

		public FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>
			FormulaProjectEditViewModel =>
			ParentViewModel as FormulaProjectEditViewModel
			<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>;

		protected TFormulaProjectTemplate ProjectTemplate => FormulaProjectEditViewModel.ProjectTemplate;

		public NorrorelFormContext<TFormulaProject> OverviewParametersFormContext
		{
			get => _overviewParametersFormContext;
			set
			{
				if (Equals(_overviewParametersFormContext, value)) return;
				_overviewParametersFormContext = value;
				OnPropertyChanged(nameof(OverviewParametersFormContext));
			}
		}

		protected List<int> OverviewParameterIds
		{
			get => _overviewParameterIds;
			set
			{
				// Replacing the list raises PropertyChanged. Code that mutates the existing list
				// in place raises nothing, so bindings only see a new instance.
				if (Equals(_overviewParameterIds, value)) return;
				_overviewParameterIds = value;
				OnPropertyChanged(nameof(OverviewParameterIds));
			}
		}

		protected HashSet<NorrorelTypedId> ChangedParameterFormulas
		{
			get => _changedParameterFormulas;
			set
			{
				// The set is mostly mutated in place with Add and Clear, which raises no
				// notification. Only a full replacement, as in OnAfterEntityRefresh, passes
				// through here.
				if (Equals(_changedParameterFormulas, value)) return;
				_changedParameterFormulas = value;
				OnPropertyChanged(nameof(ChangedParameterFormulas));
			}
		}

		protected string OverviewParametersName
		{
			get => _overviewParametersName;
			set
			{
				if (string.Equals(_overviewParametersName, value, StringComparison.Ordinal)) return;
				_overviewParametersName = value;
				OnPropertyChanged(nameof(OverviewParametersName));
			}
		}

		public bool CanHaveFormulasInColumn
		{
			get => _canHaveFormulasInColumn;
			set
			{
				if (_canHaveFormulasInColumn == value) return;
				_canHaveFormulasInColumn = value;
				OnPropertyChanged(nameof(CanHaveFormulasInColumn));
			}
		}

		public bool OverviewParametersInColumnsVisible
		{
			get => _overviewParametersInColumnsVisible;
			// Only SetOverviewParameters changes this flag, together with
			// OverviewParametersInRowsVisible.
			private set
			{
				if (_overviewParametersInColumnsVisible == value) return;
				_overviewParametersInColumnsVisible = value;
				OnPropertyChanged(nameof(OverviewParametersInColumnsVisible));
			}
		}

		public bool OverviewParametersInRowsVisible
		{
			get => _overviewParametersInRowsVisible;
			private set
			{
				if (_overviewParametersInRowsVisible == value) return;
				_overviewParametersInRowsVisible = value;
				OnPropertyChanged(nameof(OverviewParametersInRowsVisible));
			}
		}

		public FormulaProjectParametersRowCollection FormulaProjectParametersRowCollection
		{
			get => _formulaProjectParametersRowCollection;
			set
			{
				if (Equals(_formulaProjectParametersRowCollection, value)) return;
				_formulaProjectParametersRowCollection = value;
				OnPropertyChanged(nameof(FormulaProjectParametersRowCollection));
			}
		}

		public FormulaProjectParametersInRowsRowCollection FormulaProjectParametersInRowsRowCollection
		{
			get => _formulaProjectParametersInRowsRowCollection;
			set
			{
				if (Equals(_formulaProjectParametersInRowsRowCollection, value)) return;
				_formulaProjectParametersInRowsRowCollection = value;
				OnPropertyChanged(nameof(FormulaProjectParametersInRowsRowCollection));
			}
		}

		public INorrorelGridContext OverviewParametersInColumnsContext
		{
			get => _overviewParametersInColumnsContext;
			// Null means the grid must be rebuilt. CreateAndSetOverviewParametersInColumnsContext
			// only builds a new grid while this is null, so callers reset it to force a rebuild.
			private set
			{
				if (Equals(_overviewParametersInColumnsContext, value)) return;
				_overviewParametersInColumnsContext = value;
				OnPropertyChanged(nameof(OverviewParametersInColumnsContext));
			}
		}

		public INorrorelGridContext OverviewParametersInRowsContext
		{
			get => _overviewParametersInRowsContext;
			private set
			{
				if (Equals(_overviewParametersInRowsContext, value)) return;
				_overviewParametersInRowsContext = value;
				OnPropertyChanged(nameof(OverviewParametersInRowsContext));
			}
		}

		public NorrorelFilter<FormulaProjectParametersRow> FormulaSiteFilter
		{
			get => _formulaSiteFilter;
			set
			{
				if (Equals(_formulaSiteFilter, value)) return;
				_formulaSiteFilter = value;
				OnPropertyChanged(nameof(FormulaSiteFilter));
			}
		}

		public BlockedViewModel BlockedViewModel
		{
			get => _blockedViewModel;
			set
			{
				if (Equals(_blockedViewModel, value)) return;
				_blockedViewModel = value;
				OnPropertyChanged(nameof(BlockedViewModel));
			}
		}

		public bool IsBlockingState => Entity.Formulas.Any(x => x.Formula.HasReadPermission == false);

		public FormulaProjectParametersOverviewViewModel(Func<Task> onAfterCalculateOverviewParameters)
		{
			// May be null; CalculateOverviewParameters checks for null before invoking it.
			_onAfterCalculateOverviewParameters = onAfterCalculateOverviewParameters;
			_appSettings = new ApplicationSettings(ClientContext);
			// The helper receives SetParameterValues, so a column-wide replace it performs goes
			// through the same server update and back-copy as the batch path below.
			_parametersHelper = new ParametersReplaceHelper(SetParameterValues);
		}

		public override async Task OnInitialized()
		{
			await base.OnInitialized();

			// The blocked message names the project kind and its formula kind. Any other entity
			// type keeps the current BlockedViewModel, which may still be null.
			BlockedViewModel = Entity switch
			{
				RecipeProject => new BlockedViewModel(BestmixToken.UILabel_BlockedParameters.WithParamsToLower(
					BestmixDomainType.RecipeProject.TranslateToken,
					BestmixDomainType.Recipe.TranslateTokenPlural)),
				RationProject => new BlockedViewModel(BestmixToken.UILabel_BlockedParameters.WithParamsToLower(
					BestmixDomainType.RationProject.TranslateToken,
					BestmixDomainType.Ration.TranslateTokenPlural)),
				_ => BlockedViewModel
			};

			// A large project cannot leave the column layout. The layout lookup's read-only state
			// reads this flag, and SetOverviewParameters forces columns when Entity.IsLarge is
			// true.
			CanHaveFormulasInColumn = Entity.IsLarge;

			NorrorelUserSettingKey key = FormulaProjectEditViewModel
				.GetOrCreateUserTemplateKey(UserSettingKey.FP_ParameterOverview_View);
			// The saved layout name is stored per user template key. When it is empty, the field's
			// initial value (ParametersInColumns) stays.
			string view = UserSettingsService.Data.GetValueForKey(key.Name);
			if (string.IsNullOrEmpty(view) == false)
			{
				OverviewParametersName = view;
			}

			Entity.OverviewParametersName = OverviewParametersName;
			// Persists the chosen name again and sets both visibility flags. A saved "in rows"
			// choice is turned into "in columns" here for a large project.
			SetOverviewParameters(BestmixFormulaProjectOverviewParameters.GetByName(OverviewParametersName));

			// The lookup binds to OverviewParametersName, so it is created after the name has been
			// resolved.
			await CreateOverviewParametersFormContext();
			// Leaves both row collections null, so the first CreateAndSetOverviewParametersContext
			// fetches fresh data from the server.
			InitFormulaProjectParametersCollections();
		}

		public override async Task OnActivated()
		{
			await base.OnActivated();

			// Read permission on the formulas can differ between activations, so the blocked state
			// is re-evaluated each time.
			NotifyOfPropertyChange(() => IsBlockingState);

			// While any formula is unreadable, no data is fetched and no grid is built.
			if (IsBlockingState)
			{
				return;
			}

			await CreateAndSetOverviewParametersContext();
		}

		protected override async Task OnAfterEntityRefresh()
		{
			await base.OnAfterEntityRefresh();

			// A refreshed entity may have crossed the size limit in either direction.
			CanHaveFormulasInColumn = Entity.IsLarge;

			// Discards all cached rows and grids, so the next build refetches from the server.
			InitFormulaProjectParametersCollections();
			// Pending recalculations refer to the old entity state and are dropped rather than
			// sent.
			ChangedParameterFormulas = new HashSet<NorrorelTypedId>();

			// When inactive, the grid is rebuilt later by OnActivated.
			if (IsActive)
			{
				await CreateAndSetOverviewParametersContext();
			}
		}

		public void OnAfterFormulasAdded()
		{
			// Before OnInitialized has run there is nothing cached to reset.
			if (IsInitialized)
			{
				// New formulas have no rows yet, so everything is discarded and refetched on the
				// next build. This hook does not start that build itself.
				InitFormulaProjectParametersCollections();
				CanHaveFormulasInColumn = Entity.IsLarge;
				if (Entity.IsLarge)
				{
					// Adding formulas can make the project large, which forces the column layout.
					SetOverviewParameters(BestmixFormulaProjectOverviewParameters.ParametersInColumns);
				}
			}
		}

		public void OnAfterFormulasRemoved(IEnumerable<NorrorelTypedId> formulaTypedIds)
		{
			if (IsInitialized)
			{
				// Removes the rows locally without a server round trip.
				DeleteFormulaFromOverviewParameters(formulaTypedIds);
				CanHaveFormulasInColumn = Entity.IsLarge;
			}
		}

		public void OnAfterFormulasDropped()
		{
			if (IsInitialized)
			{
				// Only the order changed, so the existing rows are reused instead of being
				// refetched.
				ReOrderOverviewParameters();
			}
		}

		public async Task OnAfterExecuteEquation()
		{
			if (IsInitialized)
			{
				// Fetches the whole overview for all formulas, not just recorded ones, and
				// overwrites values in the existing row objects.
				UpdateOverviewParameters(await GetFormulaProjectOverviewParameters());
				if (IsActive)
				{
					await CreateAndSetOverviewParametersContext();
				}
			}
		}

		public async Task OnAfterSiteFilterSelected(int siteId)
		{
			// A site id of -1 yields an empty filter, which shows formulas of every site.
			NorrorelFilter<FormulaProjectParametersRow> filter = new NorrorelFilter<FormulaProjectParametersRow>();
			if (siteId != -1)
			{
				filter.AddFilterField(NorrorelBooleanOperator.And, x => x.Formula.SiteId, NorrorelFilterOperator.IsEqualTo,
					siteId, NorrorelFilterFieldParenthesisMode.None);
			}

			// The column grid reads this filter through DynamicFixedFilter on each evaluation, so
			// it needs no rebuild.
			FormulaSiteFilter = filter;
			// The rows grid instead decides which formula columns exist at build time from this
			// id, so only its context is reset below.
			_formulaSiteIdForFilter = siteId;

			if (IsInitialized)
			{
				OverviewParametersInRowsContext = null;
				await CreateAndSetOverviewParametersContext();
			}
		}

		public async Task CalculateOverviewParameters()
		{
			// With no recorded edits there is nothing to recalculate and no server call is made.
			if (ChangedParameterFormulas.Any())
			{
				try
				{
					// Only the formulas recorded by the edit paths are sent for recalculation by
					// equation.
					string json = (await ExecuteFunction(ApiFunction.ProjectOverviewParametersByEquation, Entity,
						new FunctionArgument().WithJsonObject(ChangedParameterFormulas.ToList()))).Result.Json;
					FormulaProjectOverviewParameters formulaProjectOverviewParameters =
						json.FromJson<FormulaProjectOverviewParameters>();
					// The callback runs after the server result arrives but before the rows are
					// updated.
					if (_onAfterCalculateOverviewParameters != null)
					{
						await _onAfterCalculateOverviewParameters();
					}

					UpdateOverviewParameters(formulaProjectOverviewParameters);
					// Cleared only after a successful update. On failure the ids stay recorded, so
					// the next call retries them.
					ChangedParameterFormulas.Clear();
				}
				catch (Exception ex)
				{
					// Failures are shown in a dialog instead of propagating to the caller.
					ExceptionDialogViewModel exceptionDialogViewModel = new ExceptionDialogViewModel(ex);
					exceptionDialogViewModel.DisplayName = "Oops ...";
					exceptionDialogViewModel.ErrorMessage = ex.ToString();
					await DialogProvider.ShowDialog(exceptionDialogViewModel, null);
				}
			}
		}

		private void UpdateOverviewParameters(
			FormulaProjectOverviewParameters formulaProjectOverviewParameters)
		{
			FormulaProjectParametersRowCollection newFormulaProjectParametersRowCollection =
				formulaProjectOverviewParameters.FormulaProjectParametersRowCollection;

			// Inner join on FormulaTypedId: only rows present in both collections are updated, and
			// the existing row objects are kept so both grids keep showing them. Example: current
			// rows A, B, C and returned rows A, C overwrite A and C, and leave B unchanged.
			FormulaProjectParametersRowCollection
				.Join(newFormulaProjectParametersRowCollection, x => x.FormulaTypedId, x => x.FormulaTypedId,
					(oldFormulaProjectParametersRowCollection, newFormulaProjectParametersRowCollection) =>
						new
						{
							oldFormulaProjectParametersRowCollection = oldFormulaProjectParametersRowCollection,
							newFormulaProjectParametersRowCollection = newFormulaProjectParametersRowCollection
						}).ForEach(x =>
				{
					x.oldFormulaProjectParametersRowCollection.ParameterValues.OverwriteFrom(
						x.newFormulaProjectParametersRowCollection.ParameterValues);
				});

			// Marks every formula in the returned collection as changed in the parent, including
			// ones without a current row.
			newFormulaProjectParametersRowCollection.ForEach(x =>
				FormulaProjectEditViewModel.SetSelectedFormulaChanged(x.FormulaTypedId));
		}

		private async Task CreateOverviewParametersFormContext()
		{
			// The lookup offers every overview layout and reports a change through
			// OverviewParametersChanged. NorrorelApiFunction.Nothing means no server function runs
			// on change.
			NorrorelFormContext<TFormulaProject> overviewParametersFormContext = new NorrorelFormContext<TFormulaProject>();
			overviewParametersFormContext
				.AddFieldEnumLookup(this, NorrorelTranslateToken.Empty,
					x => x.OverviewParametersName,
					BestmixFormulaProjectOverviewParameters.GetAll(),
					NorrorelApiFunction.Nothing, OverviewParametersChanged)
				.WithDynamicIsReadOnly(() => CanHaveFormulasInColumn)
				.WithShowFailureIndicator(false);
			// The lookup is shown without a label.
			overviewParametersFormContext.ShowLabels = false;
			// Evaluated on each use, so a refreshed Entity is picked up without recreating the
			// form.
			overviewParametersFormContext.DynamicEntity = () => Entity;
			OverviewParametersFormContext = overviewParametersFormContext;
		}

		private async Task OverviewParametersChanged(BestmixFormulaProjectOverviewParameters arg)
		{
			// Both contexts are reset so that CreateAndSetOverviewParametersContext builds a fresh
			// grid for the newly chosen layout.
			SetOverviewParameters(arg);
			OverviewParametersInColumnsContext = null;
			OverviewParametersInRowsContext = null;

			await CreateAndSetOverviewParametersContext();
		}

		private void SetOverviewParameters(BestmixFormulaProjectOverviewParameters arg)
		{
			// Large projects always use the column layout, whatever was requested or saved.
			if (arg == BestmixFormulaProjectOverviewParameters.ParametersInRows && Entity.IsLarge)
			{
				arg = BestmixFormulaProjectOverviewParameters.ParametersInColumns;
			}

			// The name goes to the entity, the view model and the user setting, so the layout
			// survives reopening the project.
			Entity.OverviewParametersName = OverviewParametersName = arg.Name;
			NorrorelUserSettingKey key =
				FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_ParameterOverview_View);
			UserSettingsService.Data.SetValueForKey(key.Name, arg.Name);
			// For the two known layout names exactly one of the two flags is true.
			OverviewParametersInColumnsVisible = OverviewParametersName ==
														BestmixFormulaProjectOverviewParameters.ParametersInColumns
				.Name;
			OverviewParametersInRowsVisible = OverviewParametersName == BestmixFormulaProjectOverviewParameters
				.ParametersInRows.Name;
		}

		private async Task RefreshOverviewParameters()
		{
			FormulaProjectOverviewParameters formulaProjectOverviewParameters =
				await GetFormulaProjectOverviewParameters();
			// The rows layout pairs OverviewParameterIds[i] with each row's ParameterValues[i], so
			// both must come from this single response.
			OverviewParameterIds = formulaProjectOverviewParameters.ParameterIds;
			FormulaProjectParametersRowCollection = formulaProjectOverviewParameters
				.FormulaProjectParametersRowCollection;
		}

		private void InitFormulaProjectParametersCollections()
		{
			//FormulaProjectParametersRowCollection
			if (FormulaProjectParametersRowCollection != null)
			{
				// The collection is cleared before it is dropped, so anything still holding the
				// old instance sees it empty.
				FormulaProjectParametersRowCollection.Clear();
				FormulaProjectParametersRowCollection = null;
			}

			//FormulaProjectParametersInRowsRowCollection
			if (FormulaProjectParametersInRowsRowCollection != null)
			{
				FormulaProjectParametersInRowsRowCollection.Clear();
				FormulaProjectParametersInRowsRowCollection = null;
			}

			// Grids built on the discarded collections must not be reused.
			OverviewParametersInColumnsContext = null;
			OverviewParametersInRowsContext = null;
		}

		private async Task CreateAndSetOverviewParametersContext()
		{
			//Create and set FormulaProjectParametersRowCollection
			if (FormulaProjectParametersRowCollection == null)
			{
				// Rows are fetched only when none are cached; otherwise the existing rows are
				// reused.
				await RefreshOverviewParameters();
			}

			// At most one of these two branches runs. A name that matches neither builds no grid.
			if (OverviewParametersName == BestmixFormulaProjectOverviewParameters.ParametersInColumns.Name)
			{
				await CreateAndSetOverviewParametersInColumnsContext();
			}

			if (OverviewParametersName == BestmixFormulaProjectOverviewParameters.ParametersInRows.Name)
			{
				CreateAndSetOverviewParametersInRowsContext();
			}
		}

		private async Task SetParameterValue(object value, ParameterValue parameterValue, NorrorelTypedId formulaTypedId,
			FormulaProjectParametersRow formulaProjectParametersRow)
		{
			//Set new value
			parameterValue.VisualValue = value;

			//Update the formulaProject
			var functionArguments = new List<Tuple<int, FunctionArgument>>
			{
				new Tuple<int, FunctionArgument>(formulaTypedId.Id, new FunctionArgument().WithJsonObject(
					new ParameterSetValueArg(parameterValue.ParameterId, value.ToJson(), parameterValue.DataTypeName,
						ParameterType.Value, true, null)))
			};
			// The value reaches the server through the parent's working copy for this one formula.
			// The overview id list is not in the arguments, so all parameter values are recomputed
			// there and read back below.
			await FormulaProjectEditViewModel.CreateWorkingCopyAndExecuteFunction(functionArguments,
				new List<int> {formulaTypedId.Id}, ApiFunction.SetParameterValue);

			//Update the ChangedParameterFormulas in order to re-calculate the changed formalu parameters
			ChangedParameterFormulas.Add(formulaTypedId);

			//Update the other value (of OverviewParameterCollection or FormulaProjectParameterRowCollection)
			List<ParameterValue> remainingParameterValues;
			// Rereads the updated formula and keeps only the parameters shown in the overview,
			// because editing one parameter can change others on the server. Example: editing
			// parameter 5 with overview ids [5, 8] copies the formula's current values for 5 and 8
			// into the row.
			if (OverviewParameterIds != null && OverviewParameterIds.Any())
			{
				remainingParameterValues = (await FormulaProjectEditViewModel
						.GetFormula(formulaTypedId.Id))
					.ParameterValues
					.Join(OverviewParameterIds, x => x.ParameterId, x => x, (x, y) => x)
					.ToList();
			}
			else
			{
				// Without overview parameters there is nothing else to copy back.
				remainingParameterValues = new List<ParameterValue>();
			}

			//Update the other parametervalues beside value
			formulaProjectParametersRow.ParameterValues
				.Join(remainingParameterValues, x => x.ParameterId, x => x.ParameterId,
					(oldParameterValue, newParameterValue) =>
						new {oldParameterValue = oldParameterValue, newParameterValue = newParameterValue})
				.ForEach(x => { x.oldParameterValue.VisualValue = x.newParameterValue.VisualValue; });
		}

		private async Task<FormulaProjectOverviewParameters> GetFormulaProjectOverviewParameters()
		{
			// Requests the complete overview for the entity, with no list of changed formulas.
			var result = await ExecuteFunction(ApiFunction.ProjectOverviewParameters, Entity);
			FormulaProjectOverviewParameters formulaProjectOverviewParameters =
				result.Result.Json.FromJson<FormulaProjectOverviewParameters>();
			return formulaProjectOverviewParameters;
		}

		private void ReOrderOverviewParameters()
		{
			//Re-sort the repeater collection
			if (FormulaProjectParametersRowCollection != null)
			{
				// A snapshot is needed because the collection is cleared before it is refilled.
				List<FormulaProjectParametersRow> formulaProjectParametersRowCollection =
					FormulaProjectParametersRowCollection.ToList();
				FormulaProjectParametersRowCollection.Clear();
				// Join keeps the order of Entity.Formulas, so rows follow the new formula order. A
				// row whose formula is no longer in the project is dropped.
				FormulaProjectParametersRowCollection.AddRange(Entity.Formulas
					.Join(formulaProjectParametersRowCollection, formula => formula.FormulaTypedId,
						formulaProjectParametersRow => formulaProjectParametersRow.FormulaTypedId,
						(formula, formulaProjectParametersRow) => formulaProjectParametersRow));
			}

			//Recreate the FormulaProjectParametersInRowsRowCollection
			FormulaProjectParametersInRowsRowCollection?.Clear();
			// Rows-layout columns are tied to formula positions, so the pivot is discarded and
			// rebuilt on the next build. The column grid reads the reordered collection through
			// DynamicItems.
			FormulaProjectParametersInRowsRowCollection = null;
			OverviewParametersInRowsContext = null;
		}

		private void DeleteFormulaFromOverviewParameters(IEnumerable<NorrorelTypedId> formulaTypedIds)
		{
			//Re-sort the repeater collection
			FormulaProjectParametersRowCollection?.RemoveRange(
				FormulaProjectParametersRowCollection.Join(formulaTypedIds, x => x.FormulaTypedId, x => x,
					(x, y) => x).ToList());

			//Recreate the FormulaProjectParametersInRowsRowCollection
			FormulaProjectParametersInRowsRowCollection?.Clear();
			// The pivot refers to the removed rows' values and is rebuilt on the next build.
			FormulaProjectParametersInRowsRowCollection = null;
			OverviewParametersInRowsContext = null;
		}

		private async Task CreateAndSetOverviewParametersInColumnsContext()
		{
			// The grid is built once and reused until the context is reset to null.
			if (OverviewParametersInColumnsContext == null)
			{
				NorrorelGridContext<FormulaProjectParametersRow> gridContext =
					new NorrorelGridContext<FormulaProjectParametersRow>();
				// The fixed columns identify the formula and stay in place while the parameter
				// columns scroll.
				gridContext
					.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Formula.Code)
					.WithIsFixed(true);
				gridContext
					.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionText)
					.WithIsFixed(true);
				gridContext
					.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
						x => x.Formula.ExtendedDescriptionText)
					.WithIsFixed(true)
					.WithIsVisible(false);
				gridContext
					.AddFieldLabel(BestmixToken.Field_Site, x => x.Formula.Site.DescriptionOrNoDescription)
					.WithIsFixed(true);
				gridContext
					.AddFieldLabel(BestmixToken.Field_Customer, x => x.Formula.Customer.DescriptionOrNoDescription)
					.WithIsFixed(true);
				// The version column is added only when recipe versions are enabled in the
				// application settings.
				if (_appSettings.UseRecipeVersions)
				{
					gridContext
						.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Formula.DisplayVersion)
						.WithIsFixed(true);
				}

				// These settings are shared with the rows grid and control how list-valued
				// parameters are picked.
				var gridSetting =
					UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
						.ParameterListValueSelection_GridLayout);
				var lookupSetting =
					UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
						.ParameterListValueSelection_Lookup);

				//Get parameters
				IList<ListParameter> parameterList = await ApiClient.GetListObjects<ListParameter>();
				// ToDictionary throws on duplicate Ids; keying by Id gives direct lookup for each
				// overview parameter.
				var parameters = parameterList.ToDictionary(x => x.Id);

				//Add columns which refer to ParameterValue blobs            
				for (int i = 0; i < OverviewParameterIds.Count; i++)
				{
					// Throws KeyNotFoundException if an overview parameter id is missing from the
					// fetched list.
					var parameter = parameters[OverviewParameterIds[i]];
					// The string index is the ParameterValue's DomainKey for that parameter, so
					// each cell finds its value by parameter rather than by position.
					string parameterIndex =
						new ParameterValue(parameter.Id).DomainKey; //<-- this is the index into the parametervalues
					NorrorelTranslateToken displayToken = NorrorelTranslateToken
						.FromText($"{parameter.Code} {parameter.DescriptionOrNoDescription} {parameter.Unit?.DescriptionOrNoDescription}");

					// Column names are the loop index. The cell-value lambdas capture
					// parameterIndex, a fresh local each iteration, so each column reads its own
					// parameter.
					NorrorelGridField field = gridContext.AddFieldVariableType(
							i.ToString(),
							NorrorelTranslateToken.FromText(
								$"{parameter.Code}\n{parameter.DescriptionOrNoDescription}\n{parameter.Unit?.DescriptionOrNoDescription}"),
							x => x.ParameterValues[parameterIndex].VisualValue,
							x => x.ParameterValues[parameterIndex].Parameter.DataType,
							x => x.ParameterValues[parameterIndex].Parameter.ListValues,
							x => x.ParameterValues[i].Parameter.NumberOfDecimals,
							onGridCellUserEdited: rowcell => OnOverviewParameterInColumnsEdited(rowcell, parameterIndex),
							settingForListValuesGrid: gridSetting,
							settingForListValuesLookup: lookupSetting);
					// Sorting and moving are disabled for parameter columns.
					field.IsSortable = false;
					field.AllowMoving = false;
					// A column-wide replace is passed to the helper along with this parameter's
					// type, list values and index.
					field.OnColumnReplaceValues = list => ReplaceParameterValues(list, field, parameter.DataType,
						displayToken, parameter.ListValues, parameterIndex);
				}

				// Items and filter are read on each evaluation, so replacing the row collection or
				// the site filter needs no grid rebuild.
				gridContext.DynamicItems = () => FormulaProjectParametersRowCollection;
				gridContext.DynamicFixedFilter = () => FormulaSiteFilter;
				gridContext.UserSettings =
					UserSettingsService.Controls.GetOrCreateUserSetting(
						FormulaProjectEditViewModel
							.GetOrCreateUserTemplateKey(UserSettingKey.FP_ParameterOverview_Columns_Grid));

				// Only one layout grid is kept at a time.
				OverviewParametersInRowsContext = null;
				OverviewParametersInColumnsContext = gridContext;
			}
		}

		private async Task OnOverviewParameterInColumnsEdited(RowCellValue rowcell, string parameterIndex)
		{
			// The edited cell's row is a formula row, and parameterIndex locates the edited value
			// within it.
			object value = rowcell.CellValue;
			FormulaProjectParametersRow formulaProjectParametersRow =
				rowcell.CurrentRow as FormulaProjectParametersRow;
			ParameterValue parameterValue =
				formulaProjectParametersRow.ParameterValues[parameterIndex];

			NorrorelTypedId formulaTypedId = formulaProjectParametersRow.FormulaTypedId;
			await SetParameterValue(value, parameterValue, formulaTypedId, formulaProjectParametersRow);
			// Marks the formula changed in the parent after the server update and the copy-back
			// have finished.
			FormulaProjectEditViewModel.SetSelectedFormulaChanged(formulaTypedId);
		}

		private void CreateAndSetOverviewParametersInRowsContext()
		{
			if (OverviewParametersInRowsContext == null)
			{
				// Pivot: row i holds the i-th ParameterValue of every formula row, using the same
				// objects. Example: 2 formulas and 3 overview parameters give 3 rows of 2 values
				// each.
				FormulaProjectParametersInRowsRowCollection = new FormulaProjectParametersInRowsRowCollection();

				//Create the FormulaProjectParametersInRowsRowCollection
				for (int i = 0; i < OverviewParameterIds.Count; i++)
				{
					List<ParameterValue> parameterValueCollection = new List<ParameterValue>();
					parameterValueCollection.AddRange(FormulaProjectParametersRowCollection.Select(y =>
						y.ParameterValues[i]));
					FormulaProjectParametersInRowsRow formulaProjectParametersInRowsRow =
						new FormulaProjectParametersInRowsRow
						{
							ParameterId = OverviewParameterIds[i],
							ParameterValues = parameterValueCollection
						};
					FormulaProjectParametersInRowsRowCollection.Add(formulaProjectParametersInRowsRow);
				}

				NorrorelGridContext<FormulaProjectParametersInRowsRow> gridContext =
					new NorrorelGridContext<FormulaProjectParametersInRowsRow>();

				// The fixed columns describe the parameter of each row.
				gridContext
					.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code)
					.WithIsFixed(true);
				gridContext
					.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText)
					.WithIsFixed(true);
				gridContext
					.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText)
					.WithIsFixed(true)
					.WithIsVisible(false);
				gridContext
					.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Parameter.DataType)
					.WithIsFixed(true);
				gridContext
					.AddFieldLabel(BestmixToken.Field_Unit, x => x.Parameter.Unit.DescriptionText)
					.WithIsFixed(true);

				var gridSetting =
					UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
						.ParameterListValueSelection_GridLayout);
				var lookupSetting =
					UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
						.ParameterListValueSelection_Lookup);

				//Create a column per formula
				for (int i = 0; i < FormulaProjectParametersRowCollection.Count; i++)
				{
					// i is the formula's position in the full collection and also the index into
					// each pivot row's ParameterValues.
					FormulaProjectParametersRow formulaProjectParametersRow =
						FormulaProjectParametersRowCollection[i];

					//Create column for row/formula
					if ((formulaProjectParametersRow.Formula.SiteId == _formulaSiteIdForFilter ||
						 _formulaSiteIdForFilter == -1))
					{
						// A per-iteration copy, so each column's edit callback gets its own
						// formula position.
						int index = i;
						var field = gridContext
							.AddFieldVariableType(i.ToString(),
								NorrorelTranslateToken.FromText(
									$"{formulaProjectParametersRow.Formula.Code} - {formulaProjectParametersRow.Formula.Site.DescriptionOrNoDescription}{(formulaProjectParametersRow.Formula.CustomerId == -1 ? "" : $" - {formulaProjectParametersRow.Formula.Customer.DescriptionOrNoDescription}")}\n{formulaProjectParametersRow.Formula.DescriptionOrNoDescription}{(_appSettings.UseRecipeVersions ? $"\n{NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {formulaProjectParametersRow.Formula.DisplayVersion}" : "")}"),
								x => x.ParameterValues[i].VisualValue,
								x => x.ParameterValues[i].Parameter.DataType,
								x => x.ParameterValues[i].Parameter.ListValues,
								x => x.ParameterValues[i].Parameter.NumberOfDecimals,
								onGridCellUserEdited: rowcell => OnOverviewParameterInRowsEdited(rowcell, index),
								settingForListValuesGrid: gridSetting,
								settingForListValuesLookup: lookupSetting);
						field.IsSortable = false;
						field.AllowMoving = false;
					}
				}

				// Items are read on each evaluation. The site filter is applied above by leaving
				// out columns, so it needs a rebuild instead.
				gridContext.DynamicItems = () => FormulaProjectParametersInRowsRowCollection;
				gridContext.UserSettings =
					UserSettingsService.Controls.GetOrCreateUserSetting(
						FormulaProjectEditViewModel
							.GetOrCreateUserTemplateKey(UserSettingKey.FP_ParameterOverview_Rows_Grid));

				// Only one layout grid is kept at a time.
				OverviewParametersInColumnsContext = null;
				OverviewParametersInRowsContext = gridContext;
			}
		}

		private async Task OnOverviewParameterInRowsEdited(RowCellValue rowcell, int index)
		{
			object value = rowcell.CellValue;
			// index is the formula's position. It selects both the edited value in the pivot row
			// and the formula row below.
			ParameterValue parameterValue =
				(rowcell.CurrentRow as FormulaProjectParametersInRowsRow).ParameterValues[index];
			NorrorelTypedId formulaTypedId =
				FormulaProjectParametersRowCollection[index].FormulaTypedId;
			// Looks the formula row up again by id, and passes it to SetParameterValue for the
			// copy-back.
			FormulaProjectParametersRow formulaProjectParametersRow = FormulaProjectParametersRowCollection
				.FirstOrDefault(x => x.FormulaTypedId == formulaTypedId);
			await SetParameterValue(value, parameterValue, formulaTypedId, formulaProjectParametersRow);
			FormulaProjectEditViewModel.SetSelectedFormulaChanged(formulaTypedId);
		}

		private async Task ReplaceParameterValues(IList rows, NorrorelGridField gridField, NorrorelDataType DataType,
			NorrorelTranslateToken displayToken, ParameterListValueCollection listValues, string parameterIndex)
		{
			// Forwards to the helper, which was given SetParameterValues in the constructor.
			await _parametersHelper.ReplaceParameterValues(rows, gridField, DataType, displayToken, listValues,
				parameterIndex);
		}

		private async Task SetParameterValues(
			List<(NorrorelTypedId formulaTypedId, object value, ParameterValue parameterValue,
					FormulaProjectParametersRow formulaProjectParametersRow)>
				listTuple)
		{
			// All visual values are set first, so the grid shows the new values while the server
			// call runs.
			listTuple.ForEach(x => { x.parameterValue.VisualValue = x.value; });

			// One id per tuple; a formula edited in several tuples appears more than once.
			List<int> changedFormulaIds = listTuple.Select(x => x.formulaTypedId.Id).ToList();

			List<Tuple<int, FunctionArgument>> listTupleCustomArg = new List<Tuple<int, FunctionArgument>>();
			listTuple.ForEach(x => listTupleCustomArg.Add(new Tuple<int, FunctionArgument>(x.formulaTypedId.Id,
				new FunctionArgument().WithJsonObject(new ParameterSetValueArg(x.parameterValue.ParameterId,
					x.value.ToJson(), x.parameterValue.DataTypeName, ParameterType.Value, true, null)))));
			// A single batch call updates all affected formulas.
			await FormulaProjectEditViewModel.CreateWorkingCopyAndExecuteFunction(listTupleCustomArg,
				changedFormulaIds, ApiFunction.SetParameterValue);

			// Each tuple gets the same follow-up as a single edit: the formula is recorded for
			// recalculation, and the shown parameter values are copied back from the updated
			// formula.
			foreach (var tuple in listTuple)
			{
				NorrorelTypedId formulaTypedId = tuple.formulaTypedId;
				FormulaProjectParametersRow formulaProjectParametersRow = tuple.formulaProjectParametersRow;

				//Update the ChangedParameterFormulas in order to re-calculate the changed formalu parameters
				ChangedParameterFormulas.Add(formulaTypedId);

				//Update the other value (of OverviewParameterCollection or FormulaProjectParameterRowCollection)
				List<ParameterValue> remainingParameterValues;
				if (OverviewParameterIds != null && OverviewParameterIds.Any())
				{
					remainingParameterValues = (await FormulaProjectEditViewModel
							.GetFormula(formulaTypedId.Id))
						.ParameterValues
						.Join(OverviewParameterIds, x => x.ParameterId, x => x, (x, y) => x)
						.ToList();
				}
				else
				{
					remainingParameterValues = new List<ParameterValue>();
				}

				//Update the other parametervalues beside value
				formulaProjectParametersRow.ParameterValues
					.Join(remainingParameterValues, x => x.ParameterId, x => x.ParameterId,
						(oldParameterValue, newParameterValue) => new
						{
							oldParameterValue = oldParameterValue, newParameterValue = newParameterValue
						})
					.ForEach(x => { x.oldParameterValue.VisualValue = x.newParameterValue.VisualValue; });


				// Marks each formula changed in the parent after its row has been updated.
				FormulaProjectEditViewModel.SetSelectedFormulaChanged(formulaTypedId);
			}
		}
	}
}
