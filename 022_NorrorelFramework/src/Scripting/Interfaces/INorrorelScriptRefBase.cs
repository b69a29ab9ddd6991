namespace Norrorel.Framework.Scripting.Interfaces;

/// <summary>
/// A reference list that scripts use to look codes up (kept by the runtime per element type).
/// </summary>
public interface INorrorelScriptRef
{
}

/// <summary>
/// An object a script runtime keeps for the duration of a run (registered by type).
/// </summary>
public interface INorrorelScriptCacheObject
{
}
