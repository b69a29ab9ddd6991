/*
 * Holds an allergen's list fields on top of the code, description and folder base: a unit id, a
 * multilingual fixed text and a manage-value flag. Each setter returns early on an equal value and
 * otherwise stores it and raises change notifications. The domain key is built from Code and the
 * security key from FolderId, and neither is written to JSON.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListAllergen : ListObjectWithCodeDescFolder<Allergen>, IHasUnit
    {
        #region Fields

        private int _unitId;
        private MultiLanguageText _fixedText;
        private bool _manageValue;

        #endregion

        #region Properties

        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        public int UnitId
        {
            get => _unitId;
            set
            {
                if(_unitId == value) return;
            
                _unitId = value;
                // Unit is derived from UnitId, so it is notified as well; without this, bindings
                // to Unit would keep the old unit.
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(UnitId));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ListUnit? Unit => GetListObject<ListUnit>(UnitId);

        public MultiLanguageText FixedText
        {
            get => _fixedText;
            set 
            {
                if(_fixedText == value) return;
                
                _fixedText = value;
                NotifyOfPropertyChange();
            }
        }

        public bool ManageValue
        {
            get => _manageValue;
            set
            {
                if (_manageValue == value) return;

                _manageValue = value;
                NotifyOfPropertyChange();
            }
        }

        #endregion
    }
}
