/*
 * PackagingGroup is a coded, described, foldered domain object that owns a collection of packaging
 * material values. Its domain key is built from Code and its security key from FolderId. Through
 * IParentDomainObject it passes save state on to every child in that collection, one by one.
 */
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs.Packaging;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Packaging
{
    public class PackagingGroup : DomainObjectWithCodeDescFolder, IParentDomainObject
    {
        /// <summary>
        /// Backing field for the child collection. The constructor fills it, so a new group starts
        /// with an empty collection rather than null.
        /// </summary>
        private PackagingGroupMaterialValueCollection m_packagingMaterialValues;

        public PackagingGroup()
        {
            // Assigning through the property means the two Mark methods below can loop over the
            // collection straight away on a new object.
            PackagingMaterialValues = new PackagingGroupMaterialValueCollection();
        }

        #region Overrides of DomainObject
        [JsonIgnore]
        public override string DomainKey
        {
            // Only Code goes into the domain key. Two groups with the same Code therefore produce
            // the same key.
            get { return CreateDomainKey(Code); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }

        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            // The override only delegates to the base property; it exists so the attributes above
            // can be attached to FolderId.
            get { return base.FolderId; }
            set { base.FolderId = value; }
        }
        #endregion

        #region Tildelte værdier pr felt 

        /// <summary>
        /// PackagingMaterials = Indblandingsliste + Mængde i valgte indblandingsenheder
        /// </summary>
        [DatabaseField]
        [RefMapIgnore]
        public PackagingGroupMaterialValueCollection PackagingMaterialValues
        {
            get { return m_packagingMaterialValues; }
            set
            {
                // The static Equals handles null on either side. Assigning the same collection
                // again raises no notification, and items changed inside the collection never
                // reach this setter.
                if (Equals(m_packagingMaterialValues, value)) 
                    return;
                m_packagingMaterialValues = value;
                NotifyOfPropertyChange(() => PackagingMaterialValues);
            }
        }
        #endregion

        #region Implementation of IParentDomainObject

        public void MarkChildDomainObjectsAsSaved()
        {
            foreach (var packagingMaterialValue in PackagingMaterialValues)
            {
                // Each child is handed whatever Id the group holds at the moment of the call.
                packagingMaterialValue.MarkAsSaved(Id);
            }
        }

        public void MarkChildDomainObjectsAsNew()
        {
            foreach (var packagingMaterialValue in PackagingMaterialValues)
            {
                // Unlike MarkAsSaved, MarkAsNew takes no Id.
                packagingMaterialValue.MarkAsNew();
            }
        }
        #endregion
    }
}
