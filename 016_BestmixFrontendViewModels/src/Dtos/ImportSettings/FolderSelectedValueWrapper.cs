/*
 * Holds one folder's selection state for import settings, together with where that folder sits in
 * a tree (parent id and position among its siblings). FolderId drives the derived members: the
 * domain key, the hierarchical id and the resolved Folder. Each setter returns early when the
 * value is unchanged, so notifications fire only on real changes.
 */
using System.Linq.Expressions;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.ImportSettings;

public class FolderSelectedValueWrapper : BlobValue, IHierarchical, IHasFolder, IHasFolderId
{
    public FolderSelectedValueWrapper()
    {
    }

    /// <summary>
    /// Assignments go through the property setters, so notifications fire here too, but only for
    /// values that differ from the defaults; a folderId of 0 raises nothing.
    /// </summary>
    public FolderSelectedValueWrapper(int? parentId, int siblingPosition, int folderId, bool isSelected)
    {
        ParentId        = parentId;
        SiblingPosition = siblingPosition;
        FolderId        = folderId;
        IsSelected      = isSelected;
    }

    /// <summary>
    /// The key is built from FolderId alone. It is left out of JSON because it is rebuilt from
    /// FolderId.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(
        FolderId);

    public int HierarchicalId => FolderId;

    public int? ParentId
    {
        get;
        set
        {
            // Equals treats two nulls as equal, so setting null twice notifies only once.
            if(Equals(field, value))
            {
                return;
            }

            field = value;
            NotifyOfPropertyChange();
        }
    }

    public int SiblingPosition
    {
        get;
        set
        {
            if(Equals(field, value))
            {
                return;
            }

            field = value;
            NotifyOfPropertyChange();
        }
    }

    [DomainKeyField(1)]
    public int FolderId
    {
        get;
        set
        {
            if(field == value)
            {
                return;
            }

            field = value;
            // These three members are computed from FolderId, so bindings to them must be told to
            // refresh whenever it changes.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(HierarchicalId));
            NotifyOfPropertyChange(nameof(Folder));

            NotifyOfPropertyChange();
        }
    }

    public bool IsSelected
    {
        get;
        set
        {
            if(field == value)
            {
                return;
            }

            field = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// The folder is looked up again on every read and is null when no list object matches
    /// FolderId.
    /// </summary>
    [JsonIgnore]
    public ListFolder? Folder => GetListObject<ListFolder>(FolderId);
}
