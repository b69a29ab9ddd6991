/*
 * A wizard page that lets the user pick at most one existing parametrics record from a grid, or
 * fall back to a default one, and publishes the choice into shared state read by other pages. The
 * constructor stores its inputs and flags whether any candidates exist; OnInitialized then fills
 * the selection list and builds the grid, or turns the stored preference off when there are none.
 * Ticking a row unticks the others, opens the chosen record through the API and closes the one
 * opened before it, then asks the wizard to sync its pages. UpdateState and OnDeactivated copy
 * either the opened record or the default into the shared state, and EvaluatePage refuses to
 * continue when the preference is on but nothing is opened. The on/off preference is kept in a
 * user setting, not in a field.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System;
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Evaluation;

public class SelectParametricsViewModel:WizardPageViewModelBase
{
    private readonly NorrorelTranslateToken _displayToken;
    private readonly ISharedEvaluationParametrics _sharedState;
    private readonly List<ListParametrics> _parametrics;
    private readonly Parametrics _defaultParametrics;
    private readonly string _useExistingConfigurationUserSettingKey;
    /// <summary>
    /// Record returned by ApiClient.Open for the ticked row; null when no row is ticked or the
    /// preference has been turned off.
    /// </summary>
    private Parametrics _selectedParametrics;
    
    public bool HasParametrics
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }


    public NorrorelObservableCollection<SelectionValue<ListParametrics>>? ParametricsSelectionValues { get; }

    public NorrorelGridContext<SelectionValue<ListParametrics>> ParametricsSelectionGridContext
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }
    
    public override NorrorelTranslateToken DisplayToken => _displayToken;
    
    public SelectParametricsViewModel(ISharedEvaluationParametrics sharedState, Parametrics defaultParametrics, List<ListParametrics> parametrics, string useExistingConfigurationUserSettingKey)
    {
        // The setting key is not checked here, and an empty candidate list is accepted, which only
        // makes HasParametrics false.
        if (sharedState == null || defaultParametrics == null || parametrics == null)
        {
            throw new ArgumentNullException();
        }
        _sharedState = sharedState;
        _displayToken=NorrorelDomainType.GetByType<ListConfiguration>().TranslateToken;
        _parametrics = parametrics;
        _defaultParametrics = defaultParametrics;
        _useExistingConfigurationUserSettingKey = useExistingConfigurationUserSettingKey;
        Header =BestmixToken.Select_DomainType( NorrorelDomainType.GetByType<ListConfiguration>());
        HasParametrics = !_parametrics.IsNullOrEmpty();
        ParametricsSelectionValues = new NorrorelObservableCollection<SelectionValue<ListParametrics>>();
    }
    
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        if (HasParametrics)
        {
            PopulateParametricsSelectionValues(_parametrics);
            ParametricsSelectionGridContext = CreateParametricsSelectionGridContext();
        }
        else
        {
            // Writes false to the user setting, so a preference saved earlier as true is reset
            // when there are no candidates, and UpdateState then publishes the default record.
            UseParametrics = false; //force use default.
        }
    }

    private void PopulateParametricsSelectionValues(List<ListParametrics> parametrics)
    {
        ParametricsSelectionValues.Clear();
        foreach (var x in parametrics)
        {
            ParametricsSelectionValues.Add(new SelectionValue<ListParametrics>(x));
        }
    }
    private NorrorelGridContext<SelectionValue<ListParametrics>> CreateParametricsSelectionGridContext()
    {
        var context = new NorrorelGridContext<SelectionValue<ListParametrics>>
        {
            ShowAutoFilterRow = false
        };
        // Checkbox edits are routed to OnEntityIsSelectedEdited, which keeps the selection to one
        // row and opens the matching record.
        context.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.IsSelected, true, OnEntityIsSelectedEdited);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Value.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Value.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Value.ExtendedDescriptionText).WithIsVisible(false);
        // Rows come from ParametricsSelectionValues, the same collection that
        // PopulateParametricsSelectionValues fills and the UseParametrics setter unticks.
        context.DynamicItems = () => ParametricsSelectionValues;
        context.UserSettings = Bestmix.Frontend.ViewModels.Builders.CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SelectParametrics_GridLayout);
        return context;
    }
    private async Task OnEntityIsSelectedEdited(RowCellValue arg)
    {
        if (arg.CurrentRow is SelectionValue<ListParametrics> selectionValue)
        {
            if (selectionValue.IsSelected)
            {
                // Unticks every other ticked row with a different Id; for example, ticking B while
                // A is ticked leaves only B ticked.
                ParametricsSelectionValues.Where(x =>
                     x.IsSelected 
                    && x.Value.Id!=selectionValue.Value.Id
                ).ForEach(x => x.IsSelected=false);
            }
            
            // Waits for opens started by earlier edits, so previousParametrics is read only after
            // those opens have assigned their result.
            await Task.WhenAll(OpenParametricsTasks);
            var previousParametrics = _selectedParametrics;
            if (!selectionValue.IsSelected)
            {
                _selectedParametrics = null;
            }
            else
            {
                
                var openTask = ApiClient.Open<Parametrics>(selectionValue.Value.Id);
                // The open is tracked while in flight and removed in the finally block whether it
                // succeeds or throws.
                OpenParametricsTasks.Add(openTask);
                try
                {
                    _selectedParametrics = await openTask;
                }
                finally
                {
                    OpenParametricsTasks.Remove(openTask);
                }
    
            }
            //must close previous parametrics
            if (previousParametrics != null)
            {
                // Closes the record that was open before this edit, both when its row is unticked
                // and when another row replaces it.
                await ApiClient.Close(previousParametrics);
            }
            await Wizard.TriggerPendingChanges();
            await Wizard.SyncPages(); // permit to save modified values.
        }
    }
    
    protected List<Task> OpenParametricsTasks
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    } = new List<Task>();
    
    public bool UseParametrics
    {
        get
        {
            var result = false;
            // Read from the user setting store on every get; the value is stored as JSON and a
            // missing setting counts as false.
            var userSetting = UserSettingsService.Data.GetValueForKey(_useExistingConfigurationUserSettingKey);
            if (userSetting != null)
            {
                result = userSetting.FromJson<bool>();
            }

            return result;
        }
        set
        {
            // Compares with the stored value, so setting the same value again skips the write and
            // the wizard calls below.
            if (UseParametrics == value)
            {
                return;
            }
            UserSettingsService.Data.SetValueForKey(_useExistingConfigurationUserSettingKey, value.ToJson(), false);
            if (!value)
            {
                ParametricsSelectionValues.ForEach(x=>x.IsSelected=false);
                _selectedParametrics = null;
            
            }
            Wizard.TriggerPendingChanges();
            // SyncPages receives true when the preference is being turned off and false when it is
            // turned on.
            Wizard.SyncPages(!value); // permit to save modified values.
            OnPropertyChanged();
        }
    }

    public override async Task UpdateState()
    {
        // With the preference on this is the opened record, which may be null; with it off, the
        // default passed to the constructor.
        var parametricsToUse = UseParametrics ? _selectedParametrics : _defaultParametrics;
        // Reference comparison: shared state is updated and marked pending only when the choice
        // changed, so repeated calls with no change leave HasPendingChanges as it is.
        if (parametricsToUse != _sharedState.Parametrics)
        {
            _sharedState.Parametrics = parametricsToUse;
            _sharedState.HasPendingChanges = true; // will permit to save
            // Loads the report configuration only when the record names one and the shared
            // configuration is missing or has a different Id.
            if (parametricsToUse != null && parametricsToUse.ReportConfigurationId.HasValue && _sharedState.Configuration?.Id != parametricsToUse.ReportConfigurationId)
            {
                var configuration=await ApiClient.Get<Configuration>(parametricsToUse.ReportConfigurationId.Value);
                _sharedState.Configuration = configuration;
            }
        }
    }
    
    public override async Task OnDeactivated(bool close)
    {
        if (close)
        {
            // Publishes the same choice as UpdateState, but does not set HasPendingChanges or load
            // the report configuration.
            var parametricsToUse = UseParametrics ? _selectedParametrics : _defaultParametrics;
            if (parametricsToUse != _sharedState.Parametrics)
            {
                _sharedState.Parametrics = parametricsToUse; // will permit to save
            }
        }
        await base.OnDeactivated(close);
    }
    
    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();
        // For example, with the preference on and no row ticked this is false and an error is
        // added; with the preference off the page always continues.
        var canContinue = !UseParametrics || _selectedParametrics != null;
        if (!canContinue)
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelectAConfiguration);
        }
        await Task.CompletedTask;
        return canContinue;
    }
}
