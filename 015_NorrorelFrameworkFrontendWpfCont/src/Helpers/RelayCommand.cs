/*
 * Wraps a sync or async delegate as a WPF command with an optional key gesture, blocking re-entry
 * while the delegate runs. Execute runs ExecuteAsync and passes any exception to
 * ExceptionHandler.Handle; ExecuteAsync optionally holds a focus cleaner, waits for a pending grid
 * cell change, runs the delegate and times both the run and the render pass after it. The static
 * UiThreadInvoker is shared by all instances and must be set before a command runs with
 * UseFocusCleanerDuringCommand true.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

public class RelayCommand : ICommand, IDisposable, INorrorelCommand
{
    public static IUiThreadInvoker UiThreadInvoker { get; set; }

    public string Name { get; set; }
    public Key Key { get; set; }
    public ModifierKeys Modifiers { get; set; }

    public bool UseFocusCleanerDuringCommand { get; set; } = true;

    private Func<object, Task> _asyncexecute;
    private Action<object> _execute;
    private Func<object, bool> _canExecute;
    private bool _isExecuting;

    public RelayCommand()
    {
    }

    /// <summary>
    /// Forwards Execute and CanExecute to the wrapped command; the running guard in CanExecute
    /// still applies on top.
    /// </summary>
    public RelayCommand(ICommand command) :
        this(_ => command.Execute(_), command.CanExecute)
    {
    }

    public RelayCommand(
        Action<object> syncexecute,
        Func<object, bool> canExecute = null,
        Key key = new Key(),
        ModifierKeys modifier = ModifierKeys.None,
        bool useFocusCleanerDuringCommand = true)
    {
        _execute = syncexecute;
        _canExecute = canExecute;
        Key = key;
        Modifiers = modifier;
        UseFocusCleanerDuringCommand = useFocusCleanerDuringCommand;
    }

    public RelayCommand(
        Func<object, Task> asyncexecute,
        Func<object, bool> canExecute = null,
        Key key = new Key(),
        ModifierKeys modifier = ModifierKeys.None,
        bool useFocusCleanerDuringCommand = true)
    {
        _asyncexecute = asyncexecute;
        _canExecute = canExecute;
        Key = key;
        Modifiers = modifier;
        UseFocusCleanerDuringCommand = useFocusCleanerDuringCommand;
    }

    [System.Diagnostics.DebuggerStepThrough]
    public bool CanExecute(object parameter = null)
    {
        // While a run is in progress CanExecute is false whatever _canExecute says, so bound
        // controls stay disabled until the run ends.
        return (_canExecute == null || _canExecute(parameter)) && !_isExecuting;
    }

    /// <summary>
    /// Handlers attach to CommandManager.RequerySuggested, so RaiseCanExecuteChanged makes WPF
    /// re-query every command, not just this one.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();

    /// <summary>
    /// async void so it matches ICommand.Execute; the catch keeps exceptions from escaping onto the
    /// dispatcher.
    /// </summary>
    public async void Execute(object parameter)
    {
        try
        {
            await ExecuteAsync(parameter);
        }
        catch (Exception exception)
        {
            ExceptionHandler.Handle(exception);
        }
    }

    private async Task ExecuteAsync(object parameter)
    {
        var executeContext = $"Execute {Name ?? "RelayCommand"}";
        var renderContext = $"Render {Name ?? "RelayCommand"}";
        var executeTracker = NorrorelTracker.StartRequest(executeContext);

        try
        {
            var lastValueChangedTask = NorrorelGridViewHelper.LastCellValueChangedTask;
            using var disposable = UseFocusCleanerDuringCommand ? UiThreadInvoker.FocusCleaner : null;

            // A changed task reference means a new grid cell value change began while the focus
            // cleaner was being created; it is awaited so the command body runs after it.
            if (lastValueChangedTask != NorrorelGridViewHelper.LastCellValueChangedTask)
            {
                await NorrorelGridViewHelper.LastCellValueChangedTask;
            }

            try
            {
                _isExecuting = true;

                // The async delegate wins; with neither set, as after Dispose or the parameterless
                // constructor, the run does nothing but is still tracked.
                if (_asyncexecute != null)
                {
                    await _asyncexecute(parameter);
                }
                else if (_execute != null)
                {
                    _execute(parameter);
                }
            }
            finally
            {
                _isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }
        finally
        {
            // Both trackers are disposed at Background priority, which is below Render, so the
            // execute time includes the render pass that follows the command.
            var renderTracker = NorrorelTracker.StartRequest(renderContext);

            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    renderTracker.Dispose();
                    executeTracker.Dispose();
                })
            );
        }
    }

    public void Dispose()
    {
        _asyncexecute = null;
        _execute = null;
        _canExecute = null;
    }
}
