/*
 * Holds one function permission entry for a typed entity, together with two lists of VariableType
 * values, as a change-notifying object. Each setter returns early when the new value equals the
 * old one, so a notification is raised only on a real change.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing;

using System.Collections.Generic;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;

public class BatchProcessingFunctionPermissionRow : OverwritableObjectWithListObjects
{
    #region declaration
    
    private NorrorelTypedId mEntityTypedId;
    private FunctionPermission mFunctionPermission;
    /// <summary>
    /// Both lists start empty rather than null, so readers can enumerate Values and ReadOnlyList on
    /// a fresh row without a null check.
    /// </summary>
    private List<VariableType> mValues = new List<VariableType>();
    private List<VariableType> mReadOnlyList = new List<VariableType>();

    #endregion declaration
    
    #region properties

    public NorrorelTypedId EntityTypedId
    {
        get => mEntityTypedId;
        set
        {
            if (mEntityTypedId == value)
            {
                return;
            }

            mEntityTypedId = value;

            NotifyOfPropertyChange();
        }
    }
    
    public FunctionPermission FunctionPermission
    {
        get => mFunctionPermission;
        set
        {
            if (Equals(mFunctionPermission, value))
            {
                return;
            }

            mFunctionPermission = value;

            NotifyOfPropertyChange();
        }
    }
    
    public List<VariableType> Values
    {
        get => mValues;
        set
        {
            // List<T> does not override Equals, so this compares references. Assigning another
            // list with the same items still notifies, while adding to or removing from the
            // current list raises nothing.
            if (Equals(mValues, value))
            {
                return;
            }

            mValues = value;

            NotifyOfPropertyChange();
        }
    }
    
    public List<VariableType> ReadOnlyList
    {
        get => mReadOnlyList;
        set
        {
            if (Equals(mReadOnlyList, value))
            {
                return;
            }

            mReadOnlyList = value;

            NotifyOfPropertyChange();
        }
    }
        
    #endregion properties
}
