/*
 * Represents a folder's default template assignment as a blob value that also carries hierarchy
 * data (parent id and sibling position), so instances can be arranged as a folder tree. The
 * abstract base stores the four ids and raises change notifications only when a value actually
 * changes. It derives its domain key and hierarchical id from the folder id. Each concrete
 * subclass fixes the template list-object type and resolves Template from TemplateId through
 * GetListObject, and DisplayValue shows that template's display value. The resolved Folder and
 * Template, DomainKey and DisplayValue are marked JsonIgnore, so they stay out of the JSON form.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.SyncSettings
{
    public class CustomerFolderDefaultTemplateValueWrapper : FolderDefaultTemplateValueWrapper<ListCustomerTemplate>
    {
        /// <summary>
        /// Leaves ParentId and TemplateId null and FolderId and SiblingPosition at zero until the
        /// properties are set.
        /// </summary>
        public CustomerFolderDefaultTemplateValueWrapper()
        {

        }

        public CustomerFolderDefaultTemplateValueWrapper(int? parentId, int siblingPosition, int folderId, int? templateId) : base(parentId, siblingPosition, folderId, templateId)
        {
        }
        
        /// <summary>
        /// Resolves the customer template by passing the nullable TemplateId straight to
        /// GetListObject, with no HasValue check first.
        /// </summary>
        [JsonIgnore]
        public override ListCustomerTemplate Template => GetListObject<ListCustomerTemplate>(TemplateId, true);
    }

    /// <summary>
    /// Base for the per-domain wrappers; TTemplate must be a list object so Template can supply
    /// DisplayValue.
    /// </summary>
    public abstract class FolderDefaultTemplateValueWrapper<TTemplate> : BlobValue, IHierarchical, IHasFolder, Norrorel.Framework.DomainObjectInterfaces.IHasFolderId
        where TTemplate : IListObject
    {
        protected FolderDefaultTemplateValueWrapper()
        {
            
        }

        /// <summary>
        /// Assigns through the property setters, so a value equal to the field's default (null or
        /// zero) raises no notification.
        /// </summary>
        protected FolderDefaultTemplateValueWrapper(int? parentId, int siblingPosition, int folderId, int? templateId)
        {
            ParentId = parentId;
            SiblingPosition = siblingPosition;
            FolderId = folderId;
            TemplateId = templateId;
        }

        /// <summary>
        /// The key is built from FolderId alone, matching the single DomainKeyField(1), so two
        /// wrappers for the same folder share a key whatever their template.
        /// </summary>
        [JsonIgnore] 
        public override string DomainKey => CreateDomainKey(FolderId);

        /// <summary>
        /// The folder id doubles as the node id in the hierarchy.
        /// </summary>
        public int HierarchicalId => FolderId;

        public int? ParentId
        {
            get { return _parentId; }
            set
            {
                // Returning early on an equal value keeps bound views from receiving notifications
                // for no-op assignments.
                if (_parentId == value) { return; }
                _parentId = value;
                NotifyOfPropertyChange(() => ParentId);
            }
        }

        public int SiblingPosition
        {
            get { return _siblingPosition; }
            set
            {
                if (_siblingPosition == value) { return; }
                _siblingPosition = value;
                NotifyOfPropertyChange(() => SiblingPosition);
            }
        }

        [DomainKeyField(1)]
        public int FolderId
        {
            get { return _folderId; }
            set
            {
                if (_folderId == value) { return; }
                _folderId = value;
                // DomainKey, HierarchicalId and Folder are all computed from FolderId, so each is
                // announced here; without these, bindings to them would keep showing the old
                // folder.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => HierarchicalId);
                NotifyOfPropertyChange(() => Folder);
                NotifyOfPropertyChange(() => FolderId);
            }
        }

        public int? TemplateId
        {
            get { return _templateId; }
            set
            {
                if (_templateId == value) { return; }
                _templateId = value;
                NotifyOfPropertyChange(() => TemplateId);
            }
        }

        [JsonIgnore]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId, true);

        /// <summary>
        /// Yields null when no template resolves, through the null-conditional access.
        /// </summary>
        [JsonIgnore] 
        public override string DisplayValue => Template?.DisplayValue;

        [JsonIgnore]
        public abstract TTemplate Template { get; }

        #region Fields

        private int? _parentId;
        private int _siblingPosition;
        private int _folderId;
        private int? _templateId;
        #endregion
    }
    public class IngredientFolderDefaultTemplateValueWrapper : FolderDefaultTemplateValueWrapper<ListIngredientTemplate>
    {
        public IngredientFolderDefaultTemplateValueWrapper()
        {

        }

        public IngredientFolderDefaultTemplateValueWrapper(int? parentId, int siblingPosition, int folderId, int? templateId) : base(parentId, siblingPosition, folderId, templateId)
        {
        }

        [JsonIgnore]
        public override ListIngredientTemplate Template
        {
            get
            {
                // Returns null without a lookup when no template is assigned.
                if (!TemplateId.HasValue) { return null; }
                return GetListObject<ListIngredientTemplate>(TemplateId, true);
            }
        }
    }

    public class ProductMasterFolderDefaultTemplateValueWrapper : FolderDefaultTemplateValueWrapper<ListProductMasterTemplate>
    {
        public ProductMasterFolderDefaultTemplateValueWrapper()
        {

        }

        public ProductMasterFolderDefaultTemplateValueWrapper(int? parentId, int siblingPosition, int folderId, int? templateId) : base(parentId, siblingPosition, folderId, templateId)
        {
        }

        [JsonIgnore]
        public override ListProductMasterTemplate Template
        {
            get
            {
                // Same null short-circuit as the ingredient variant: no TemplateId, no lookup.
                if (!TemplateId.HasValue) { return null; }
                return GetListObject<ListProductMasterTemplate>(TemplateId, true);
            }
        }
    }
}
