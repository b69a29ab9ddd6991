/*
 * Holds one ingredient's overlay in a name system: an alternative code plus optional descriptions,
 * keyed by the ingredient id. Validation combines three checks into HasErrors and into a Tooltip
 * token naming the first failing check. The checks are a uniqueness flag set from outside, invalid
 * characters in the code, and a code equal to the ingredient's base code. Security and permission
 * members read through to the ingredient list object looked up from IngredientId, so changing the
 * id raises notices for all of them. The Dto properties sit beside the stored texts but are
 * excluded from JSON and from HasChanges.
 */
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class NameSystemIngredientOverlayValue : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
    {
        /// <summary>
        /// Both constructors start with IsUnique set to true, so an entry shows no uniqueness error
        /// until IsUnique is cleared.
        /// </summary>
        public NameSystemIngredientOverlayValue()
        {
            IsUnique = true;
        }

        public NameSystemIngredientOverlayValue(int ingredientId)
        {
            IngredientId = ingredientId;
            IsUnique = true;
        }

        private bool _isUnique;

        /// <summary>
        /// Unlike the stored fields, IsUnique carries no JSON or database attributes. It is only
        /// set from outside this class, and both HasErrors and Tooltip read it.
        /// </summary>
        public bool IsUnique
        {
            get { return _isUnique; }
            set
            {
                if (_isUnique == value) return;
                _isUnique = value;
                NotifyOfPropertyChange(nameof(HasErrors));
                NotifyOfPropertyChange(nameof(Tooltip));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public bool HasInvalidCharacter => NameSystemCode?.ContainsAny(Constants.InvalidCodeCharacters) == true;

        [JsonIgnore]
        public bool HasErrors => !IsUnique ||
                                 HasInvalidCharacter ||
                                 IsNameSystemCodeEqualToBaseCode();

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(IngredientId);

        private int _ingredientId;
        [JsonProperty("Id")]
        [DatabaseField]
        [ProtectedField]
        [RequiredField]
        [DomainKeyField(1)]
        public int IngredientId
        {
            get { return _ingredientId; }
            set
            {
                if (_ingredientId == value) return;
                _ingredientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(HasErrors));
                NotifyOfPropertyChange(nameof(Tooltip));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(Permission));
                NotifyOfPropertyChange(nameof(HasReadPermission));
                NotifyOfPropertyChange(nameof(HasUpdatePermission));
                NotifyOfPropertyChange(nameof(HasDeletePermission));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId, true);

        private string _nameSystemCode;
        [JsonProperty("C")]
        [DatabaseField]
        public string NameSystemCode
        {
            get { return _nameSystemCode; }
            set
            {
                if (StringComparer.Ordinal.Equals(_nameSystemCode, value)) return;
                // Trailing whitespace is trimmed before the value is stored, so a code of "AB  "
                // is kept as "AB".
                _nameSystemCode = value?.TrimEnd();
                NotifyOfPropertyChange(nameof(HasInvalidCharacter));
                NotifyOfPropertyChange(nameof(HasErrors));
                NotifyOfPropertyChange(nameof(Tooltip));
                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange();
            }
        }

        private MultiLanguageText _description;
        [JsonProperty("D")]
        [DatabaseField]
        public MultiLanguageText Description
        {
            get { return _description; }
            set
            {
                if (_description == value) return;
                _description = value;
                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange();
            }
        }

        private MultiLanguageText _extendedDescription;
        [JsonProperty("ED")]
        [DatabaseField]
        public MultiLanguageText ExtendedDescription
        {
            get { return _extendedDescription; }
            set
            {
                if (_extendedDescription == value) return;
                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange();
            }
        }

        private MultiLanguageTextDto _descriptionDto;
        [JsonIgnore]
        public MultiLanguageTextDto DescriptionDto
        {
            get { return _descriptionDto; }
            set
            {
                if (Equals(_descriptionDto, value)) return;
                _descriptionDto = value;
                NotifyOfPropertyChange();
            }
        }

        private MultiLanguageTextDto _extendedDescriptionDto;
        [JsonIgnore]
        public MultiLanguageTextDto ExtendedDescriptionDto
        {
            get { return _extendedDescriptionDto; }
            set
            {
                if (Equals(_extendedDescriptionDto, value)) return;
                _extendedDescriptionDto = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public bool HasChanges => NameSystemCode.IsNotNullOrEmpty()
                                  || Description?.IsEmpty() == false
                                  || ExtendedDescription?.IsEmpty() == false;

        [JsonIgnore]
        public NorrorelTranslateToken Tooltip => DetermineResultTooltipToken();

        /// <summary>
        /// The checks run in a fixed order and the first match wins. A code equal to the base code
        /// is reported even if it also has invalid characters or is not unique. Null means no
        /// error.
        /// </summary>
        private NorrorelTranslateToken DetermineResultTooltipToken()
        {
            if (IsNameSystemCodeEqualToBaseCode())
                return NorrorelTranslateToken.NameSystemCodeEqualToBase;

            if (HasInvalidCharacter)
                return NorrorelTranslateToken.NameSystemCodeInvalidCharacters;

            if (!IsUnique)
                return NorrorelTranslateToken.NotUnique;

            return null;
        }

        private bool IsNameSystemCodeEqualToBaseCode()
        {
            // The comparison with the ingredient's base code ignores case, so the code "abc"
            // counts as equal to the base "ABC".
            return string.Compare(Ingredient.BaseCode, NameSystemCode, true) == 0;
        }

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get
            {
                return Ingredient.BlockedBySecurity;
            }
            // A write is accepted only when it matches the ingredient's current value, and then
            // does nothing; any other value throws NotSupportedException, because the value
            // belongs to the ingredient.
            set
            {
                if (BlockedBySecurity == value)
                    return;

                throw new System.NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get
            {
                return Ingredient.Permission;
            }
            // Follows the same rule as BlockedBySecurity: setting the current permission does
            // nothing, and any other value throws.
            set
            {
                if (Permission == value)
                    return;

                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// The permission flags are read from the ingredient on each access, not stored here.
        /// </summary>
        [JsonIgnore]
        public bool HasReadPermission => Ingredient.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => Ingredient.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => Ingredient.HasDeletePermission;
    }
}
