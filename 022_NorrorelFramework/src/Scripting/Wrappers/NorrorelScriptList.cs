/*
 * Exposes a source IList to scripts as a list of item wrappers. Assigning SourceObject rebuilds
 * the wrappers, one TS per source element, each holding that element and the list's own source as
 * its parent. SetRuntime passes the runtime on to the wrappers present at that moment. The IList
 * members work on the wrapper list only, not on the source list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;

namespace Norrorel.Framework.Scripting.Wrappers;

/// <summary>
/// TS must have a parameterless constructor because the SourceObject setter creates one wrapper per
/// source element.
/// </summary>
public abstract class NorrorelScriptList<TS, T> : NorrorelScriptObject, IList<TS> where TS : NorrorelScriptListObject<T>, new()
{
    public NorrorelScriptList()
    {
        _scriptObjectList = [];
    }

    #region Override

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override object SourceObject
    {
        get => base.SourceObject;
        set
        {
            base.SourceObject = value;

            // Old wrappers are dropped on every assignment, so wrappers obtained earlier no longer
            // belong to this list.
            _scriptObjectList.Clear();
            // The stored field is tested directly, so a null or non-IList source leaves the list
            // empty. For example, a source of three elements yields three wrappers in the same
            // order.
            if (protSourceObject is IList list)
            {
                foreach (var obj in list)
                {
                    // map over list
                    var iListItem = new TS
                    {
                        SourceObject = obj,
                        ParentSourceObject = SourceObject
                    };
                    _scriptObjectList.Add(iListItem);
                }
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void SetRuntime(NorrorelScriptRuntime runtime)
    {
        base.SetRuntime(runtime);
        // Only wrappers present now receive the runtime, so SourceObject has to be set before
        // SetRuntime. Wrappers built by a later assignment keep a null Runtime.
        foreach (var scriptObject in _scriptObjectList)
        {
            scriptObject.SetRuntime(runtime);
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        // List wrappers are owned by the object that exposes them rather than registered as script
        // objects, so this call signals misuse.
        throw new Exception(GetType().Name + ".RegisterScriptObject should not implement this method, class is misused if called.");
    }

    #endregion

    #region IList Members

    [EditorBrowsable(EditorBrowsableState.Never)]
    public IEnumerator<TS> GetEnumerator()
    {
        return _scriptObjectList.GetEnumerator();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    IEnumerator IEnumerable.GetEnumerator()
    {
        return _scriptObjectList.GetEnumerator();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Add(TS item)
    {
        _scriptObjectList.Add(item);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Clear()
    {
        _scriptObjectList.Clear();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool Contains(TS item)
    {
        return _scriptObjectList.Contains(item);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void CopyTo(TS[] array, int arrayIndex)
    {
        _scriptObjectList.CopyTo(array, arrayIndex);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool Remove(TS item)
    {
        return _scriptObjectList.Remove(item);
    }

    /// <summary>
    /// Counts the wrappers, which match the source's element count only as of the last SourceObject
    /// assignment.
    /// </summary>
    public int Count => _scriptObjectList.Count;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int IndexOf(TS item)
    {
        return _scriptObjectList.IndexOf(item);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Insert(int index, TS item)
    {
        _scriptObjectList.Insert(index, item);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void RemoveAt(int index)
    {
        _scriptObjectList.RemoveAt(index);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public TS this[int index]
    {
        get => _scriptObjectList[index];
        set => _scriptObjectList[index] = value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool IsReadOnly => true;

    /// <summary>
    /// The wrappers the list hands out.
    /// </summary>
    private List<TS> _scriptObjectList;

    #endregion
}
