/*
 * Defines an allergen master record that is keyed by its code, placed in a folder and linked to a
 * measurement unit. The unit is held only as an integer id, and the Unit property resolves it to a
 * list object on every read. For that reason a change to UnitId also signals a change to Unit.
 * ManageValue and FixedText are plain stored settings, each of which notifies only its own name.
 */
using System.ComponentModel;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;


namespace Bestmix.Domain.DomainObjects
{
    public class Allergen : DomainObjectWithCodeDescFolder, IHasUnit
    {
        [JsonIgnore]
        public override string DomainKey
        {
            // The domain key is built from Code alone, so renaming the code changes the key.
            get { return CreateDomainKey(Code); }
        }
               
        [JsonIgnore]
        public override string SecurityKey
        {
            // Access rights follow the folder: the security key is built from FolderId.
            get { return CreateSecurityKey(FolderId); }
        }

        /// <summary>
        /// The override only adds attributes: hidden from property grids, required, and fixed once
        /// the entity exists. Get and set pass straight through to the base.
        /// </summary>
        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField, AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            get
            {
                return base.FolderId;
            }
            set { base.FolderId = value; }
        }

        private int _unitid;

        [ProtectedField, RequiredField]
        [FieldToken("Field_Unit")]
        [DatabaseField, AlwaysAvailableField]
        public int UnitId
        {
            get { return _unitid; }
            set
            {
                // The early return keeps re-assigning the same id from raising notifications.
                if (_unitid == value) return;

                _unitid = value;
                // Unit is computed from UnitId, so its listeners must be told as well.
                this.NotifyOfPropertyChange("Unit");
                this.NotifyOfPropertyChange("UnitId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Unit")]
        [LookupEditField(10, new[] { "DescriptionOrNoDescription" })]
        public ListUnit Unit
        {
            // Looked up afresh on each read and never cached, so it reflects a new UnitId at once.
            get { return GetListObject<ListUnit>(UnitId); }
        }

        private bool _managevalue;

        [DatabaseField, AlwaysAvailableField]
        public bool ManageValue
        {
            get { return _managevalue; }
            set
            {
                if (_managevalue == value) return;

                _managevalue = value;
                this.NotifyOfPropertyChange("ManageValue");
            }
        }
        private MultiLanguageText _fixedtext;

        [DatabaseField, AlwaysAvailableField, RefMapIgnore]
        public MultiLanguageText FixedText
        {
            get { return _fixedtext; }
            set
            {
                if (_fixedtext == value) return;

                _fixedtext = value;
                this.NotifyOfPropertyChange("FixedText");
            }
        }
    }

}
