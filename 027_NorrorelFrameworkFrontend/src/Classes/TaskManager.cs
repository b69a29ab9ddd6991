/*
 * Tracks background work and runs queued jobs one after another. Jobs passed to
 * RegisterRunningTask are already running and are only watched. Jobs passed to EnqueueTask go into
 * a blocking queue that Run creates and a thread-pool loop drains, starting each job and awaiting
 * it before taking the next. Every job stays in AllBackgroundTasks until WaitForCompletionAsync
 * finishes it, which shows a message box for a NorrorelException and then removes the job on the
 * UI dispatcher.
 */
using System.Windows;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using System.Collections.Concurrent;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.NorrorelEnums;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes;

[AddINotifyPropertyChangedInterface]
public class TaskManager : ITaskManager
{
    private readonly IDialogProvider _dialogProvider;

    public NorrorelObservableCollection<BackgroundTask> AllBackgroundTasks { get; } = new();
 
    /// <summary>
    /// Null until Run creates it and again after Run ends, so EnqueueTask needs Run to have been
    /// called first.
    /// </summary>
    private  BlockingCollection<BackgroundTask> _queuedTasks;

    public TaskManager(IDialogProvider dialogProvider)
    {
        _dialogProvider = dialogProvider;
    }

    public async void Run()
    {
        try
        {
            _queuedTasks = new BlockingCollection<BackgroundTask>();
            
            await Task.Run(ConsumeQueuedTasks);
        }
        catch (Exception unhandledTaskException)
        {
            throw new Exception("Exception when consuming queued tasks, queued background tasks will not be started anymore!", unhandledTaskException);
        }
        finally
        {
            _queuedTasks.Dispose();
            _queuedTasks = null;
        }
    }

    private async Task ConsumeQueuedTasks()
    {
        // GetConsumingEnumerable blocks this pool thread while the queue is empty, and the await
        // below keeps jobs strictly one at a time.
        foreach (var task in _queuedTasks.GetConsumingEnumerable())
        {
            // A job may already be running, so it is started only when it is not.
            if (!task.IsRunning)
                task.Run();

            await WaitForCompletionAsync(task);
        }
    }

    public async void RegisterRunningTask(NorrorelTranslateToken description, Task task)
    {
        try
        {
            var backgroundTask = new BackgroundTask(description, task);
            AllBackgroundTasks.Add(backgroundTask);

            // Exceptions other than NorrorelException thrown by the task reach
            // ExceptionHandler.Handle here.
            await WaitForCompletionAsync(backgroundTask);
        }
        catch (Exception e)
        {
            ExceptionHandler.Handle(e);
        }
    }

    public void EnqueueTask(NorrorelTranslateToken description, Func<Task> task)
    {
        var backgroundTask = new BackgroundTask(description, task);
        AllBackgroundTasks.Add(backgroundTask);

        _queuedTasks.Add(backgroundTask);
    }

    /// <summary>
    /// Only NorrorelException is caught and shown. Other exceptions pass to the caller after the
    /// finally block has removed the job.
    /// </summary>
    private async Task WaitForCompletionAsync(BackgroundTask backgroundTask)
    {
        try
        {
            await backgroundTask.MainTask;
        }
        catch (NorrorelException e)
        {
            // The self-referencing label loop gets its own message, filled with e.ExtraInfo; any
            // other NorrorelException shows its own message and description tokens.
            if (e.MessageToken?.Token == NorrorelTranslateToken.CriticalExc_StackOverflow_SelfReferencingLoopDetectedForLabels.Name)
            {
                await Application.Current.Dispatcher.InvokeAsync(() => _dialogProvider.ShowMessageBox(null, NorrorelTranslateToken.MsgBox_SelfReferencingLoopForLabelsDetected.WithParams(e.ExtraInfo), NorrorelTranslateToken.MsgBox_SelfReferencingLoopDetectedTitle, MsgBoxButton.Ok, MsgBoxImage.Error, false, true, MsgBoxResult.OK)).Task;
            }
            else
                await Application.Current.Dispatcher.InvokeAsync(() => _dialogProvider.ShowMessageBox(null, e.MessageToken, e.DescriptionToken, MsgBoxButton.Ok, MsgBoxImage.Error, false, false, MsgBoxResult.Yes)).Task;
        }
        finally
        {
            // Runs on success and failure alike. It uses the UI dispatcher, as the dialogs do,
            // because this code may continue on a pool thread.
            Application.Current.Dispatcher.Invoke(() => AllBackgroundTasks.Remove(backgroundTask));
        }
    }
}
