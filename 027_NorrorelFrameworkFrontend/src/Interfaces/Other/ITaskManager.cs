using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;

namespace Norrorel.Framework.Frontend.Interfaces.Other;

/// <summary>
/// Central manager dealing with long running tasks like sending emails and exporting large excel documents
/// because it takes a lot of time ... tasks need to run on a background thread and multiple auto refresh blocks
/// need to be created
/// </summary>
public interface ITaskManager
{
    /// <summary>
    /// Running and queued background tasks, observable for the user interface.
    /// </summary>
    NorrorelObservableCollection<BackgroundTask> AllBackgroundTasks { get; }
    /// <summary>
    /// Tracks a task that has already started.
    /// </summary>
    void RegisterRunningTask(NorrorelTranslateToken description, Task task);
    /// <summary>
    /// Takes a factory, so the task starts when its turn in the queue comes.
    /// </summary>
    void EnqueueTask(NorrorelTranslateToken description, Func<Task> task);
}
