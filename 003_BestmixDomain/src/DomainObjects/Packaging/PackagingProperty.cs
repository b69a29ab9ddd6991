/*
 * Defines a packaging property, a coded entity in a folder that carries one required unit id and
 * resolves it to a unit list object on demand. Its domain key comes from the code and its security
 * key from the folder.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using System.ComponentModel;

namespace Bestmix.Domain.DomainObjects.Packaging
{
    public class PackagingProperty : DomainObjectWithCodeDescFolder, IHasUnit
    {
        private int _unitId;

        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return OverwritableObject.CreateDomainKey(Code);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // Only FolderId feeds this key, so properties in the same folder share one
                // security key.
                return OverwritableObject.CreateSecurityKey(FolderId);
            }
        }

        /// <summary>
        /// Overridden only to attach attributes; getter and setter pass straight through to the
        /// base.
        /// </summary>
        [ProtectedField, RequiredField, DatabaseField, AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        [ReadOnlyForExistingEntity]
        [Browsable(false)]
        public override int FolderId
        {
            get
            {
                return base.FolderId;
            }
            set { base.FolderId = value; }
        }

        [RequiredField, ProtectedField, DatabaseField, AlwaysAvailableField]
        [FieldToken("Field_Unit")]
        public int UnitId
        {
            get
            {
                return this._unitId;
            }
            set
            {
                // An unchanged unit id returns early; otherwise Unit, whose getter reads this id,
                // is announced along with UnitId.
                if (this._unitId == value)
                    return;
                this._unitId = value;
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(UnitId));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [LookupEditField(10, new string[] { "DescriptionOrNoDescription" })]
        [FieldToken("Field_Unit")]
        public ListObjects.ListUnit Unit
        {
            get
            {
                // Resolved anew from UnitId on each read, so it always reflects the latest id.
                return base.GetListObject<ListObjects.ListUnit>(UnitId, true);
            }
        }
    }
}
