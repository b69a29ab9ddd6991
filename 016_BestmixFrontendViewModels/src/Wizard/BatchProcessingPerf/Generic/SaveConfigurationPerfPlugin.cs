/*
 * Wizard toolbar plugin that opens a save-configuration dialog for the page it is given. When it
 * runs, it first syncs the wizard pages so the shared configuration holds the latest edits. It
 * then falls back to the page's default configuration if none is shared, and shows the dialog over
 * the current page with the given selections. It can always execute, has no shortcut key, and is
 * visible only when the user has the Wizard_SaveConfiguration function permission.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;

public class SaveConfigurationPerfPlugin : IWizardPlugin
{
    private readonly SelectConfigurationPerfViewModel _selectConfigurationViewModel;

    public List<IHasSelection> HasSelections { get; set; }

    public SaveConfigurationPerfPlugin(SelectConfigurationPerfViewModel selectConfigurationViewModel, List<IHasSelection> hasSelections, int sequence = 1)
    {
        _selectConfigurationViewModel = selectConfigurationViewModel;

        ButtonText = BestmixToken.UILabel_SaveConfiguration;

        CanExecute = _ => true;
        HasSelections = hasSelections;

        ExecuteAsync = _ => ExecutePlugin();
        Key = Key.None;
        Modifiers = ModifierKeys.None;
        Sequence = sequence;
        // Visibility is decided once, when the plugin is constructed.
        IsVisible = selectConfigurationViewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.Wizard_SaveConfiguration, false);
    }

    private async Task ExecutePlugin()
    {
        await _selectConfigurationViewModel.Wizard.SyncPages(true);
        var configuration = _selectConfigurationViewModel.SharedState.Configuration ?? _selectConfigurationViewModel.DefaultConfiguration;

        await _selectConfigurationViewModel.DialogProvider.ShowDialog(new SaveConfigurationPerfViewModel(configuration, HasSelections), _selectConfigurationViewModel.Wizard.CurrentPage);
    }

    public NorrorelTranslateToken ButtonText { get; }

    public Func<object, Task> ExecuteAsync { get; }

    public Func<object, bool> CanExecute { get; }

    public Key Key { get; }

    public ModifierKeys Modifiers { get; }

    public int Sequence { get; }

    public bool IsVisible { get; }
}
