using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

[Obsolete("This class is obsolete and should not be used anymore for new SaveConfigurationPlugin view models!")]
/// <summary>
/// Represents the SaveConfiguration Quickstart Plugin that calls the save configuration view model.
/// </summary>
public class SaveConfigurationPlugin : IWizardPlugin
{
    #region Private_Fields

    /// <summary>
    /// Defines the Selectconfiguration viewmodel
    /// </summary>
    private readonly SelectConfigurationViewModel _selectConfigurationViewModel;

    #endregion Private_Fields

    /// <summary>
    /// Gets the GetHasSelections from the selection view model that implements IHasSelction
    /// </summary>
    public List<IHasSelection> HasSelections {get; private set;}

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveConfigurationPlugin"/> class.
    /// Initilizes all properties.
    /// </summary>
    public SaveConfigurationPlugin(SelectConfigurationViewModel selectConfigurationViewModel,
        List<IHasSelection> hasSelections,
        int sequence = 1)
    {
        // A null view model throws here because the permission check below and the plugin action
        // both depend on it. hasSelections is not checked and may be null.
        _selectConfigurationViewModel =
            selectConfigurationViewModel ?? throw new ArgumentNullException(nameof(selectConfigurationViewModel));
        ButtonText = BestmixToken.UILabel_SaveConfiguration;
        CanExecute = e => true;
        HasSelections = hasSelections;
        ExecuteAsync = e => ExecutePlugin();
        Key = Key.None;
        Modifiers = ModifierKeys.None;
        Sequence = sequence;
        // Visibility is taken once at construction, so permission changes afterwards are not
        // reflected on this plugin.
        IsVisible = selectConfigurationViewModel.Permissions.HasFunctionPermission(
            BestmixFunctionPermission.Wizard_SaveConfiguration, false);
    }

    #endregion Constructor

    #region Methods

    /// <summary>
    /// Shows the SaveConfigurationViewModel as a dialog.
    /// </summary>
    private async Task ExecutePlugin()
    {
        // Sync wizard pages else the page that's never navigated tot will set its save data to default valaues.
        await _selectConfigurationViewModel.Wizard.SyncPages(true);

        var config = _selectConfigurationViewModel.SharedState.Configuration;

        // When the shared state has no configuration yet, the default configuration is saved
        // instead, so the dialog always receives a configuration object.
        var currentConfiguration = config ?? _selectConfigurationViewModel.DefaultConfiguration;

        // The dialog is owned by the wizard's current page, and the selections captured at
        // construction are passed on unchanged.
        await _selectConfigurationViewModel.DialogProvider.ShowDialog(
            new SaveConfigurationViewModel(currentConfiguration,
                _selectConfigurationViewModel.TabManager, this.HasSelections), _selectConfigurationViewModel.Wizard.CurrentPage
        );
    }


    #endregion Methods

    #region IPlugin

    /// <inheritdoc />
    public NorrorelTranslateToken ButtonText { get; }

    /// <inheritdoc/>
    public Func<object, Task> ExecuteAsync { get; }

    /// <inheritdoc/>
    public Func<object, bool> CanExecute { get; }

    /// <inheritdoc />
    public Key Key { get; }

    /// <inheritdoc />
    public ModifierKeys Modifiers { get; }

    /// <inheritdoc />
    public int Sequence { get; }

    /// <inheritdoc />
    public bool IsVisible { get; }

    #endregion IPlugin
}
