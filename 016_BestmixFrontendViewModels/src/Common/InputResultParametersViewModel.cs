/*
 * Splits an entity's template parameter selections into an input set and a result set, and shows
 * each set through its own ParametersFromTemplateViewModel grid and its own folder navigation. The
 * constructors store the entity, the template and the settings keys, load or create both parameter
 * grid user settings, and create the two child view models parented to this one.
 * BuildInputResultParameters must then run: it builds both grid contexts, keeps each grid's fixed
 * filter, fetches the parameter list and creates the folder navigations. A folder selection later
 * combines the kept filter with a folder filter, and RefreshGridData reloads both grids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common
{
    /// <summary>
    /// View model over an entity of type T that pairs an input parameter grid with a result
    /// parameter grid; it exposes the entity through both the generic and non-generic IHasEntity.
    /// </summary>
    public sealed class InputResultParametersViewModel<T> : ViewModelBase, IHasEntity<T>
		where T : DomainObject
	{
		private T _entity;
		public T Entity
		{
			get => _entity;
			set
			{
				// Skips the change notification when the new value equals the current one, so
				// bound views are not refreshed for no change.
				if (Equals(_entity, value))
				{
					return;
				}

				_entity = value;
				OnPropertyChanged(nameof(Entity));
			}
		}
		
		/// <summary>
		/// Starts as true; nothing in this class changes it after construction, so only outside
		/// code sets it.
		/// </summary>
		private bool _isNewlyCreatedEntity = true;
		public bool IsNewlyCreatedEntity
		{
			get => _isNewlyCreatedEntity;
			set
			{
				if (_isNewlyCreatedEntity == value)
				{
					return;
				}

				_isNewlyCreatedEntity = value;
				OnPropertyChanged(nameof(IsNewlyCreatedEntity));
			}
		}
		
		/// <summary>
		/// Both explicit interface members return the public Entity, so callers through
		/// IHasEntity&lt;T&gt; or IHasEntity see the same object.
		/// </summary>
		T IHasEntity<T>.Entity => Entity;
		IDomainObject IHasEntity.Entity => Entity;

		/// <summary>
		/// Returns null, so this method supplies no view for this view model.
		/// </summary>
		public override object GetView(object context = null)
		{
			return null;
		}
		
		private ParametersFromTemplateViewModel _inputParametersFromTemplateViewModel;
		public ParametersFromTemplateViewModel InputParametersFromTemplateViewModel
		{
			get => _inputParametersFromTemplateViewModel;
			set
			{
				if (Equals(_inputParametersFromTemplateViewModel, value))
				{
					return;
				}

				_inputParametersFromTemplateViewModel = value;
				OnPropertyChanged(nameof(InputParametersFromTemplateViewModel));
			}
		}
		
		private ParametersFromTemplateViewModel _resultParametersFromTemplateViewModel;
		public ParametersFromTemplateViewModel ResultParametersFromTemplateViewModel
		{
			get => _resultParametersFromTemplateViewModel;
			set
			{
				if (Equals(_resultParametersFromTemplateViewModel, value))
				{
					return;
				}

				_resultParametersFromTemplateViewModel = value;
				OnPropertyChanged(nameof(ResultParametersFromTemplateViewModel));
			}
		}
		
		/// <summary>
		/// Null until BuildInputResultParameters runs; it then lists only the parameters that the
		/// template marks as input by user.
		/// </summary>
		private FolderNavigationViewModel<ListParameter> _inputParameterFolders;
		public FolderNavigationViewModel<ListParameter> InputParameterFolders
		{
			get => _inputParameterFolders;
			set
			{
				if (Equals(_inputParameterFolders, value))
				{
					return;
				}

				_inputParameterFolders = value;
				OnPropertyChanged(nameof(InputParameterFolders));
			}
		}
		
		private FolderNavigationViewModel<ListParameter> _resultParameterFolders;
		public FolderNavigationViewModel<ListParameter> ResultParameterFolders
		{
			get => _resultParameterFolders;
			set
			{
				if (Equals(_resultParameterFolders, value))
				{
					return;
				}

				_resultParameterFolders = value;
				OnPropertyChanged(nameof(ResultParameterFolders));
			}
		}
		
		/// <summary>
		/// Fetched or created in the constructor from inputParametersGridSettingsKey; the result
		/// counterpart below uses resultParametersGridSettingsKey.
		/// </summary>
		private IControlUserSetting _inputParameterGridUserSettings;
		public IControlUserSetting InputParameterGridUserSettings
		{
			get => _inputParameterGridUserSettings;
			set
			{
				if (Equals(_inputParameterGridUserSettings, value))
				{
					return;
				}

				_inputParameterGridUserSettings = value;
				OnPropertyChanged(nameof(InputParameterGridUserSettings));
			}
		}
		
		private IControlUserSetting _resultParameterGridUserSettings;
		public IControlUserSetting ResultParameterGridUserSettings
		{
			get => _resultParameterGridUserSettings;
			set
			{
				if (Equals(_resultParameterGridUserSettings, value))
				{
					return;
				}

				_resultParameterGridUserSettings = value;
				OnPropertyChanged(nameof(ResultParameterGridUserSettings));
			}
		}
		
		/// <summary>
		/// Read at build time to pick parameter ids. The cell decorator lambdas read this field
		/// each time they run, so RefreshTemplate affects them at once.
		/// </summary>
		private IHasParameterSelectionValues _template;
		/// <summary>
		/// Kept until BuildInputResultParameters, which passes them to CreateParametersContext for
		/// the value grids.
		/// </summary>
		private readonly NorrorelUserSettingKey _inputParameterValuesGridSettingsKey;
		private readonly NorrorelUserSettingKey _resultParameterValuesGridSettingsKey;
		
		/// <summary>
		/// Copy of the input grid's fixed filter taken right after its context is built. Each
		/// folder change ANDs this base with the folder filter, so switching folders replaces the
		/// folder part instead of narrowing the previous combined filter again.
		/// </summary>
		private NorrorelFilter<ParameterValue> _inputParamValuesFilter;
		
		private NorrorelFilter<ParameterValue> InputParamValuesFilter
		{
			get => _inputParamValuesFilter;
			set
			{
				if (Equals(_inputParamValuesFilter, value))
				{
					return;
				}

				_inputParamValuesFilter = value;
				OnPropertyChanged(nameof(InputParamValuesFilter));
			}
		}
		
		private NorrorelFilter<ParameterValue> _resultParamValuesFilter;
		
		private NorrorelFilter<ParameterValue> ResultParamValuesFilter
		{
			get => _resultParamValuesFilter;
			set
			{
				if (Equals(_resultParamValuesFilter, value))
				{
					return;
				}

				_resultParamValuesFilter = value;
				OnPropertyChanged(nameof(ResultParamValuesFilter));
			}
		}

		/// <summary>
		/// Uses one change action for both grids; executeShared defaults to false.
		/// </summary>
		public InputResultParametersViewModel(
			T entity,
			IHasParameterSelectionValues template,
			NorrorelUserSettingKey inputParametersGridSettingsKey,
			NorrorelUserSettingKey resultParametersGridSettingsKey,
			NorrorelUserSettingKey inputParameterValuesGridSettingsKey,
			NorrorelUserSettingKey resultParameterValuesGridSettingsKey,
			Action actionOnParameterChange,
			bool executeShared = false,
			Func<ParameterValue, ParameterType, object, object, Task> setParameterValue = null)
		{
			Entity = entity;
			_template = template;
			_inputParameterValuesGridSettingsKey = inputParameterValuesGridSettingsKey;
			_resultParameterValuesGridSettingsKey = resultParameterValuesGridSettingsKey;
			InputParameterGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(inputParametersGridSettingsKey);
			ResultParameterGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(resultParametersGridSettingsKey);
			// True only when the entity is a RecipeBase whose HasPushPullData is true; any other
			// entity type gives false through the null-conditional and the == true comparison.
			var hasHistoricalData = (Entity as RecipeBase)?.HasPushPullData == true;
			InputParametersFromTemplateViewModel = new ParametersFromTemplateViewModel(executeShared, actionOnParameterChange, setParameterValue, hasHistoricalData);
			// Links the child to this view model as its parent conductor; the result child below
			// is linked the same way.
			InputParametersFromTemplateViewModel.SetParentConductor(this);
			ResultParametersFromTemplateViewModel = new ParametersFromTemplateViewModel(executeShared, actionOnParameterChange, setParameterValue, hasHistoricalData);
			ResultParametersFromTemplateViewModel.SetParentConductor(this);
		}
		
		/// <summary>
		/// Same setup as the other constructor, but the input and result grids get separate change
		/// actions, and executeShared has no default.
		/// </summary>
		public InputResultParametersViewModel(
			T entity,
			IHasParameterSelectionValues template,
			NorrorelUserSettingKey inputParametersGridSettingsKey,
			NorrorelUserSettingKey resultParametersGridSettingsKey,
			NorrorelUserSettingKey inputParameterValuesGridSettingsKey,
			NorrorelUserSettingKey resultParameterValuesGridSettingsKey,
			Action actionOnInputParameterChange,
			Action actionOnResultParameterChange,
			bool executeShared,
			Func<ParameterValue, ParameterType, object, object, Task> setParameterValue = null)
		{
			Entity = entity;
			_template = template;
			_inputParameterValuesGridSettingsKey = inputParameterValuesGridSettingsKey;
			_resultParameterValuesGridSettingsKey = resultParameterValuesGridSettingsKey;
			InputParameterGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(inputParametersGridSettingsKey);
			ResultParameterGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(resultParametersGridSettingsKey);
			var hasHistoricalData = (Entity as RecipeBase)?.HasPushPullData == true;
			InputParametersFromTemplateViewModel = new ParametersFromTemplateViewModel(executeShared, actionOnInputParameterChange, setParameterValue, hasHistoricalData);
			InputParametersFromTemplateViewModel.SetParentConductor(this);
			ResultParametersFromTemplateViewModel = new ParametersFromTemplateViewModel(executeShared, actionOnResultParameterChange, setParameterValue, hasHistoricalData);
			ResultParametersFromTemplateViewModel.SetParentConductor(this);
		}

		/// <summary>
		/// Only swaps the reference; grid contexts and folders keep the old parameter ids until
		/// BuildInputResultParameters runs again.
		/// </summary>
		public void RefreshTemplate(IHasParameterSelectionValues template)
		{
			_template = template;
		}

		/// <summary>
		/// Oppbygging af inputresult parametre - mutliple hierarkier og common metoder brukt til denne ogsaa
		/// </summary>
		public async Task BuildInputResultParameters(bool showReferenceFields = false, bool buildReferenceColumns = false,
		ParametersFromTemplateViewModel.ParameterEditPermissions resultParameterEditPermissions = null, ParametersFromTemplateViewModel.ParameterEditPermissions inputParameterEditPermissions = null)
		{
			//parameters
			var inputParameterIds = _template == null ? new List<int>() : _template.ParameterSelections.Where(x => x.InputByUser).Select(x => x.ParameterId).ToList();
			// A parameter that is both InputByUser and ShowInResult lands in both lists. A null
			// template gives two empty lists, so both grids and folder navigations start with no
			// parameters.
			var resultParameterIds = _template == null ? new List<int>() : _template.ParameterSelections.Where(x => x.ShowInResult).Select(x => x.ParameterId).ToList();

			// One WorkingDataSet is shared by the required-value decorators of both grids.
			var wds = new WorkingDataSet(ClientContext);

			//For Input
			InputParametersFromTemplateViewModel.CreateParametersContext(_inputParameterValuesGridSettingsKey, inputParameterIds, showReferenceFields, buildReferenceColumns, 
				arg => CommonGridCellDecorators.InputResultParameterValueRequired(arg, _template, wds), inputParameterEditPermissions ?? ParametersFromTemplateViewModel.ParameterEditPermissions.YesForAll);			
			// Must follow CreateParametersContext, because the fixed filter read here is the one
			// that call sets up; the folder callbacks later combine with this value.
			InputParamValuesFilter = InputParametersFromTemplateViewModel.ParameterValuesGridContext.FixedFilter;
			
			//For result
			ResultParametersFromTemplateViewModel.CreateParametersContext(_resultParameterValuesGridSettingsKey, resultParameterIds, showReferenceFields, buildReferenceColumns, 
				arg => CommonGridCellDecorators.InputResultParameterValueRequired(arg, _template, wds), resultParameterEditPermissions ?? ParametersFromTemplateViewModel.ParameterEditPermissions.YesForAll);
			ResultParamValuesFilter = ResultParametersFromTemplateViewModel.ParameterValuesGridContext.FixedFilter;
			
			//UI folders
			var parameters = await ApiClient.GetListObjects<ListParameter>();

			// Keeps only parameters whose Id is in the selection; a duplicated id in the selection
			// does not duplicate the list item.
			var inputParameterListItems = parameters.AsQueryable().Where(x => inputParameterIds.Contains(x.Id)).ToList();
			var resultParameterListItems = parameters.AsQueryable().Where(x => resultParameterIds.Contains(x.Id)).ToList();

			// The folder ids of the selected parameters are passed along;
			// InputParameterFolderChanged receives them back as allFolderIds when no single folder
			// is chosen.
			InputParameterFolders = new FolderNavigationViewModel<ListParameter>(
				inputParameterListItems,
				InputParameterFolderChanged,
				null,
				inputParameterListItems.Select(x => x.FolderId), true);
			
			ResultParameterFolders = new FolderNavigationViewModel<ListParameter>(
				resultParameterListItems,
				ResultParameterFolderChanged,
				null,
				resultParameterListItems.Select(x => x.FolderId), true);
		}
		
		/// <summary>
		/// Builds a folder filter and ANDs it with the kept input filter. For example, a folder
		/// with Id 7 gives FolderId == 7. A null folder, or one whose HierarchicalId is -1, instead
		/// matches any FolderId in allFolderIds.
		/// </summary>
		private void InputParameterFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
		{
			var folderFilter =
				folder != null && folder.HierarchicalId != -1 ?
					new NorrorelFilter<ParameterValue>(x => x.Parameter.FolderId, folder.Id) :
					new NorrorelFilter<ParameterValue>(x => x.Parameter.FolderId, allFolderIds);

			// The grid context may not exist yet if the callback fires before
			// BuildInputResultParameters has created it; in that case the filter is not applied.
			if (InputParametersFromTemplateViewModel.ParameterValuesGridContext != null)
			{ 
				InputParametersFromTemplateViewModel.ParameterValuesGridContext.FixedFilter = new NorrorelFilter<ParameterValue>(NorrorelBooleanOperator.And, InputParamValuesFilter, folderFilter);
			}
		}
		
		/// <summary>
		/// Same as InputParameterFolderChanged, but for the result grid and its kept result filter.
		/// </summary>
		private void ResultParameterFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
		{
			var folderFilter =
				folder != null && folder.HierarchicalId != -1 ?
					new NorrorelFilter<ParameterValue>(x => x.Parameter.FolderId, folder.Id) :
					new NorrorelFilter<ParameterValue>(x => x.Parameter.FolderId, allFolderIds);

			if (ResultParametersFromTemplateViewModel.ParameterValuesGridContext != null)
			{ 
				ResultParametersFromTemplateViewModel.ParameterValuesGridContext.FixedFilter = new NorrorelFilter<ParameterValue>(NorrorelBooleanOperator.And, ResultParamValuesFilter, folderFilter);
			}
		}

		/// <summary>
		/// Reloads both value grids; a child or grid context that is still null, such as before
		/// BuildInputResultParameters, is skipped.
		/// </summary>
		public void RefreshGridData()
		{
			InputParametersFromTemplateViewModel?.ParameterValuesGridContext?.RefreshData();
			ResultParametersFromTemplateViewModel?.ParameterValuesGridContext?.RefreshData();
		}
	}

}
