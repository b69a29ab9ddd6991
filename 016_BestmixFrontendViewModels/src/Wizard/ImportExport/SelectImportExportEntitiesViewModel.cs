/*
 * Wizard page that lets the user pick entities of one list type for import or export, built on the
 * generic configuration-based selection page. When an entities function is supplied, the list is
 * filled from it when the view loads, and filled again when the shared state reports pending
 * changes. Results are cached, and callers that overlap share one in-flight load through a
 * TaskCompletionSource. The page is valid only if the configuration holds at least one selected
 * entity id, and moving forward may load preview import data through the shared preview helper. As
 * a finisher, its button texts and fast finishing depend on whether it imports.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;

#endregion

namespace Bestmix.Frontend.ViewModels.Wizard.ImportExport;

[UseViewFromAttribute(typeof(SelectWithListControlViewModel<>))]
public class SelectImportExportEntitiesViewModel<TList> : SelectWithListControlViewModel<TList>,IWizardFinisher 
    where TList : class, IListObject, new()
{
    /// <summary>
    /// Optional loader, called with the wizard's current page; when it is null,
    /// PopulateThroughEntitiesFunction is never run.
    /// </summary>
    private readonly Func<IWizardPageViewModel, Task<List<TList>>> _entitiesFunction;
    private readonly bool _isImport;
    /// <summary>
    /// Last loaded entities, which are reused while no preview refresh is requested.
    /// </summary>
    private List<TList> _cachedEntities;

    /// <summary>
    /// Non-null only while a call to the entities function is running; later callers await its Task
    /// instead of starting a second call.
    /// </summary>
    private TaskCompletionSource<List<TList>> GetEntitiesTaskSource
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(GetEntitiesTaskSource));
        }
    }

    /// <summary>
    /// Stays true until a load finishes, either directly or by awaiting another caller's load;
    /// OnFinish uses it to force one load before evaluating.
    /// </summary>
    private bool _entitiesFunctionNotYetCalled = true;

    /// <summary>
    /// For export, the base page is told to ignore the selections stored in the configuration,
    /// since ignoreConfigurationSelections is the inverse of isImport.
    /// </summary>
    public SelectImportExportEntitiesViewModel(ISharedImportExport sharedState,
        ConfigurationObjectIndex level,
        EntityPermission configurationEntitiesDataPermission,
        bool isImport,
        bool multiSelectFolderNavigation,
        List<TList> entities = null,
        NorrorelFilter<TList> filter = null,
        INorrorelGridContext<TList> contextOverride = null,
        List<NorrorelTranslateToken> fieldTokensToRemove = null,
        Func<IWizardPageViewModel, Task<List<TList>>> entitiesFunction = null)
        : base(sharedState, level, configurationEntitiesDataPermission, multiSelectFolderNavigation, entities,
            filter, contextOverride, true, ignoreConfigurationSelections: !isImport)
    {
        _entitiesFunction = entitiesFunction;
        _isImport = isImport;
    }

    public override async Task OnViewLoaded()
    {
        // The list is repopulated before the base view-load handling runs, and folders are
        // selected last, after both.
        if (_entitiesFunction != null) await PopulateThroughEntitiesFunction();
        await base.OnViewLoaded();
        ListControlViewModel.FolderNavigation.SelectFolders();
    }

    public override async Task OnActivated()
    {
        // Reloads only once the view exists and the shared state flags pending changes; the shared
        // flag is then cleared, and the change is recorded on this page instead.
        if (IsViewLoaded && _sharedState.HasPendingChanges && _entitiesFunction != null)
        {
            await PopulateThroughEntitiesFunction();
            _sharedState.HasPendingChanges = false;
            HasPendingChanges = true;
        }
        await base.OnActivated();
    }

    private async Task PopulateThroughEntitiesFunction()
    {
        var entities = await ExecuteEntitiesFunction();
        ListControlViewModel.Repopulate(entities);
        await EvaluatePage();
    }

    private async Task<List<TList>> ExecuteEntitiesFunction()
    {
        // Cache hit: the cached list is returned after a first load, unless the shared state is an
        // import state asking for a preview refresh. For an export state with a cached list, every
        // call returns that same list.
        if ((_sharedState is not ISharedImportExport sharedImport || !sharedImport.RefreshPreviewImport) && !_entitiesFunctionNotYetCalled && _cachedEntities != null)
        {
            return _cachedEntities;
        }

        if (GetEntitiesTaskSource == null)
        {
            GetEntitiesTaskSource = new TaskCompletionSource<List<TList>>();
            List<TList> entities;
            try
            {
                entities = await _entitiesFunction(Wizard.CurrentPage);
            }
            catch (Exception ex)
            {
                // The source is cleared before it is faulted, so the next call starts a fresh
                // load, while callers already waiting receive the same exception.
                var failedSource = GetEntitiesTaskSource;
                GetEntitiesTaskSource = null;
                failedSource.TrySetException(ex);
                throw;
            }

            _cachedEntities = entities;
            // The result is published to waiting callers, and then the source is cleared so a
            // later refresh can start a new call.
            GetEntitiesTaskSource.SetResult(entities);
            GetEntitiesTaskSource = null;
            _entitiesFunctionNotYetCalled = false;
            return entities;
        }

        // Another call is already loading: wait for its result, and fill the cache only if it is
        // still empty.
        var result = await GetEntitiesTaskSource.Task;
        _cachedEntities ??= result;
        _entitiesFunctionNotYetCalled = false;
        return result;
    }

    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();

        // If some grid data needs a refresh when the user returns, it's done here
        if (_isImport && _entitiesFunction != null && _sharedState is ISharedImportExport { IsPreviewImport: true, RefreshPreviewImport: true } && !IsCurrentPage)
        {
            // The result goes into the cache only; it is not pushed into the list control here.
            await ExecuteEntitiesFunction();
        }
        
        var result = await base.EvaluatePage();

        // Base validation passed but nothing is selected for this object index, so the error is
        // added and the page fails.
        if (result && _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds.IsNullOrEmpty())
        {
            Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
            result = false;
        }

        return result;
    }

    public override async Task<bool> OnLeave(WizardPageDirection direction)
    {
        var baseLeave = await base.OnLeave(direction);
        if (!baseLeave) return false;
        if (direction == WizardPageDirection.Forward)
        {
            // Preview data is loaded only when moving forward with at least one selected id and
            // the preview conditions hold. Its log is shown as a message, but leaving still
            // succeeds.
            if (_sharedState is ISharedImportExport sharedImportExport  && _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds.IsNotNullOrEmpty() && ShouldLoadPreviewImportData(sharedImportExport))
            {
                var result = await sharedImportExport.PreviewHelper.LoadImportData();
                if (result.Log.Any()) sharedImportExport.PreviewHelper.GetFrontendTaskResult(this, result).ShowMessage(DialogProvider, this);
            }
        }

        return true;
    }
    
    private bool ShouldLoadPreviewImportData(ISharedImportExport sharedImportExport)
    {
        // Same rule as the preview page, without the configuration-change check: a preview import
        // with a working copy loads if a refresh is requested or there are no temp store ids.
        bool hasWorkingCopyData = _sharedState.Configuration?.WorkingCopyId != 0;
        bool hasNoTempStoreData = sharedImportExport.TempStoreIds.IsNullOrEmpty();
        return sharedImportExport.IsPreviewImport && hasWorkingCopyData &&
               (sharedImportExport.RefreshPreviewImport || hasNoTempStoreData);
    }


    /// <summary>
    ///     Used for the last page in a wizard to detect the final button click.
    /// </summary>
    /// <returns>false => abort finish procedure in wizard showing error</returns>
    public async Task<bool> OnFinish()
    {
        // Makes sure the entities function has run once on an import page; the page evaluation
        // then decides whether the finish goes ahead.
        if (_isImport && _entitiesFunction != null && _entitiesFunctionNotYetCalled)
        {
            await ExecuteEntitiesFunction();
        }
        return await EvaluatePage();
    }

    /// <summary>
    /// For export, the go-to-finish text is the page's own display token.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => _isImport ? BestmixToken.UiLabel_Import : DisplayToken;
    public NorrorelTranslateToken FinishButtonText => _isImport ? BestmixToken.UiLabel_Import : BestmixToken.UiLabel_Export;
    
    public bool FinishFast => _isImport;
}
