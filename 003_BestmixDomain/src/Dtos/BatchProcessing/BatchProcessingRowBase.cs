/*
 * Base for batch processing rows that detects edits by comparing JSON. SetSnapshot stores the
 * row's current JSON and an optional changed flag. HasChanges stays true while that flag is set,
 * or while the current JSON differs from the stored snapshot.
 */
using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public abstract class BatchProcessingRowBase : OverwritableObjectWithListObjects, IBatchProcessingRow, IMetaModelObject, IComparable<BatchProcessingRowBase>
{
    protected string _originalSnapshot;
    protected bool   _isChanged;

    public abstract string Id { get; }

    [JsonIgnore]
    public virtual bool HasChanges => _isChanged ||
                                      _originalSnapshot != JsonExtensions.ToJson(this);

    public void SetSnapshot(bool isChanged = false)
    {
        _originalSnapshot = this.ToJson();
        _isChanged        = isChanged;
    }

    /// <summary>
    /// Rows sort by ordinal comparison of Id, so "10" sorts before "9". Any row sorts after null.
    /// </summary>
    public int CompareTo(BatchProcessingRowBase other)
    {
        if (other == null)
        {
            return 1;
        }

        return string.Compare(Id, other.Id, StringComparison.Ordinal);
    }
}
