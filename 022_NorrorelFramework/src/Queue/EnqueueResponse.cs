namespace Norrorel.Framework.Queue;

/// <summary>
/// Reply of the server when a function was put on the queue.
/// </summary>
public class EnqueueResponse
{
}
