/*
 * Defines a library entry that is stored, listed and looked up through attributes on its
 * properties, which mark each field as stored, required, protected or shown in overviews and
 * lookups. Each property backed by a field follows one pattern: it returns early when the new
 * value equals the stored one, then stores it and raises a change notification for itself and for
 * every computed property derived from it. This keeps bindings on keys, display values and type
 * flags in step. DomainKey comes from Code, SecurityKey from FolderId, and the subtype name string
 * drives the type objects and the picture and field-list flags.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;
using Bestmix.Domain.Dtos;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.DomainObjectInterfaces;
using System.ComponentModel;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class Library : DomainObject, IHasCode, IHasFolder, IHasDomainSubType<BestmixLibraryType>, IHasEmbeddedParameters
    {
        private string _code;

        private MultiLanguageText _description;

        private int _folderId;

        private string _domainSubTypeName;

        private string _identifier;

        private string _codeText;

        private int? _pictureId;

        private Picture _picture;

        private int _languageId;

        private MultiLanguageText _textContent;

        private Blobs.LibraryListValueCollection _listValues;

        private string _compendiumTypeName;

        private Blobs.EmbeddedParameterSettingsValueCollection _embeddedParameterSettings;

        private bool _removeLineSpacing;

        /// <summary>
        /// The backing fields start as null, so both assignments store new empty collections and
        /// raise change notifications. A new library therefore never exposes null for ListValues or
        /// EmbeddedParameterSettings unless null is assigned later.
        /// </summary>
        public Library()
        {
            this.ListValues = new Blobs.LibraryListValueCollection()
            {
            };
            this.EmbeddedParameterSettings = new Blobs.EmbeddedParameterSettingsValueCollection();
        }

        /// <summary>
        /// The identity key is built from Code alone, so folder, type and description play no part
        /// in it. That is why the Code setter announces DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(
            (this.Code)
            );

        /// <summary>
        /// The security key depends only on the folder, so moving a library to another folder
        /// changes which security rules apply to it.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(
            (this.FolderId)
            );

        [DomainKeyField(1)]
        [MaxLength(20)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Code")]
        [OverviewField(1)]
        [LookupEditField(1)]
        [ListviewField(1)]
        public string Code
        {
            get => this._code;
            set
            {
                // unchanged
                if (string.Equals(this._code, value, StringComparison.Ordinal)) return;

                // The ordinal comparison above means a change in letter case alone, for example
                // "abc" to "ABC", still counts as new. DomainKey, DisplayValue and
                // ListViewDisplayValue are notified because each is computed from Code.
                this._code = value;
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("DisplayValue");
                this.NotifyOfPropertyChange("ListViewDisplayValue");
                this.NotifyOfPropertyChange("Code");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapIgnore]
        public MultiLanguageText Description
        {
            get => this._description;
            set
            {
                // unchanged
                if (this._description == value) return;

                // The early return relies on the == operator of MultiLanguageText. The stored
                // description feeds DescriptionText, DescriptionOrNoDescription and both display
                // values, so each of them is notified along with Description.
                this._description = value;
                this.NotifyOfPropertyChange("DescriptionText");
                this.NotifyOfPropertyChange("DescriptionOrNoDescription");
                this.NotifyOfPropertyChange("DisplayValue");
                this.NotifyOfPropertyChange("ListViewDisplayValue");
                this.NotifyOfPropertyChange("Description");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Description")]
        [OverviewField(2)]
        [LookupEditField(2)]
        public string DescriptionText => this.Description?.Text;

        [JsonIgnore]
        public string DescriptionOrNoDescription => (this.Description?.Text).DescriptionOrNoDescription();

        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public int FolderId
        {
            get => this._folderId;

            set
            {
                // unchanged
                if (this._folderId == value) return;

                // SecurityKey and Folder are both computed from this id, so they are notified
                // together with FolderId. The attributes above make the folder required and
                // read-only once the entity exists.
                this._folderId = value;
                this.NotifyOfPropertyChange("SecurityKey");
                this.NotifyOfPropertyChange("Folder");
                this.NotifyOfPropertyChange("FolderId");
            }
        }
        
        /// <summary>
        /// Resolved again from FolderId on every read; no list object is cached in the entity.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Folder")]
        [OverviewField(4, "DisplayValue")]
        public ListFolder Folder => this.GetListObject<ListFolder>(this.FolderId);
        
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Type")]
        [EnumNameField("DomainSubType")]
        public string DomainSubTypeName
        {
            get => this._domainSubTypeName;
            set
            {
                // unchanged
                if (string.Equals(this._domainSubTypeName, value, StringComparison.Ordinal)) return;

                // This name is the only stored source for DomainSubType, TypeName, TextTypeName,
                // LibraryType, IsPicture and IsFieldList, so all six are notified here. Any new
                // property derived from the name needs its own notification added to this list.
                this._domainSubTypeName = value;
                this.NotifyOfPropertyChange("DomainSubType");
                this.NotifyOfPropertyChange("TypeName");
                this.NotifyOfPropertyChange("TextTypeName");
                this.NotifyOfPropertyChange("LibraryType");
                this.NotifyOfPropertyChange("IsPicture");
                this.NotifyOfPropertyChange("IsFieldList");
                this.NotifyOfPropertyChange("DomainSubTypeName");
            }
        }
        
        [JsonIgnore]
        [FieldToken("Field_Type")]
        [LookupEditField(10)]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(this.DomainSubTypeName);

        [JsonIgnore]
        [NonDatabaseField]
        [EnumNameField("LibraryType")]
        [FieldToken("Field_Type")]
        public string TextTypeName
        {
            // Returns the name of the BestmixLibraryType found for the stored subtype name, or
            // null when the lookup finds none.
            get => BestmixLibraryType.GetByName(this.DomainSubTypeName)?.Name;
            set
            {
                // unchanged
                if (string.Equals(this.TextTypeName, value, StringComparison.Ordinal)) return;

                // Assigning the value the getter already returns is a silent no-op. Any other
                // value throws, because this property has no storage of its own and only
                // DomainSubTypeName can change the type.
                throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set TextTypeName of Text directly, use " +
                                                                             "DomainSubTypeName");
            }
        } 

        [JsonIgnore]
        [OverviewField(10)]
        [FieldToken("Field_Type")]
        public string TypeName => this.DomainSubType.TranslateToken.TokenTranslatedValue ?? "";
        
        [JsonIgnore]
        [FieldToken("Field_Type")]
        public BestmixLibraryType LibraryType => BestmixLibraryType.GetByName(this.DomainSubTypeName);
        
        [DatabaseField]
        [FieldToken("Field_ExessIdentifier")]
        public string Identifier
        {
            get => this._identifier;
            set
            {
                // unchanged
                if (string.Equals(this._identifier, value, StringComparison.Ordinal)) return;

                this._identifier = value;
                // Only Identifier itself is notified, because no computed property reads it.
                this.NotifyOfPropertyChange("Identifier");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_ExessCodeText")]
        [LookupEditField(10)]
        [OverviewField(10)]
        public string CodeText
        {
            get => this._codeText;
            set
            {
                // unchanged
                if (string.Equals(this._codeText, value, StringComparison.Ordinal)) return;

                this._codeText = value;
                this.NotifyOfPropertyChange("CodeText");
            }
        }

        [DatabaseField]
        [FieldToken("Field_Pictogram")]
        public int? PictureId
        {
            get => this._pictureId;
            set
            {
                // unchanged
                if (this._pictureId == value) return;

                // PictureId is the stored field, while Picture below is marked non-database.
                // Neither setter updates the other, so the two can disagree until both are
                // assigned.
                this._pictureId = value;
                this.NotifyOfPropertyChange("PictureId");
            }
        }

        [NonDatabaseField]
        public Picture Picture
        {
            get => this._picture;
            set
            {
                // unchanged
                if (Equals(this._picture, value)) return;

                // The static Equals treats two nulls as equal and otherwise defers to Picture's
                // own Equals.
                this._picture = value;
                this.NotifyOfPropertyChange("Picture");
            }
        }
        
        /// <summary>
        /// The id is excluded from JSON and has no DatabaseField attribute. Language is resolved
        /// from it on each read, which is why that is notified too.
        /// </summary>
        [JsonIgnore]
        public int LanguageId
        {
            get => this._languageId;
            set
            {
                // unchanged
                if (this._languageId == value) return;

                this._languageId = value;
                this.NotifyOfPropertyChange("Language");
                this.NotifyOfPropertyChange("LanguageId");
            }
        }
        
        [JsonIgnore]
        [FieldToken("Field_Language")]
        public ListDataLanguage Language => this.GetListObject<ListDataLanguage>(this.LanguageId);

        [DatabaseField]
        [RefMapIgnore]
        [AlwaysAvailableField]
        public MultiLanguageText TextContent
        {
            get => this._textContent;
            set
            {
                // Uses the same == check as Description but notifies only TextContent, since
                // nothing computed here reads it.
                if (this._textContent == value) return;

                this._textContent = value;
                this.NotifyOfPropertyChange("TextContent");
            }
        }

        /// <summary>
        /// Joins Code and the description with " - ", falling back to the translated no-description
        /// token when the text is null, empty or whitespace. For example, Code "L01" with text
        /// "Warning" gives "L01 - Warning", while a blank text gives "L01 - " followed by that
        /// token.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => this.Code + " - " + (string.IsNullOrWhiteSpace(this.Description?.Text) ? NorrorelTranslateToken.NoDescription.TokenTranslatedValue : this.Description.Text);

        [JsonIgnore]
        public string ListViewDisplayValue => this.DisplayValue;

        /// <summary>
        /// Looks the creator up as a user list object by a domain key built from CreatedBy. When no
        /// user is found, the raw CreatedBy value is shown instead; the modifier name below works
        /// the same way.
        /// </summary>
        public override string CreatedByUserName => this.GetListObjectByDomainKey<ListUser>(OverwritableObject.CreateDomainKey(this.CreatedBy))?.Name ?? this.CreatedBy;

        public override string ModifiedByUserName => this.GetListObjectByDomainKey<ListUser>(OverwritableObject.CreateDomainKey(this.ModifiedBy))?.Name ?? this.ModifiedBy;

        /// <summary>
        /// True only for the Pictogram and ImageType subtypes, compared by exact string equality of
        /// the stored name.
        /// </summary>
        [JsonIgnore]
        public bool IsPicture => this.DomainSubTypeName == BestmixLibraryType.Pictogram.Name ||
                                 this.DomainSubTypeName == BestmixLibraryType.ImageType.Name;

        [DatabaseField]
        [RefMapId(82)]
        [AlwaysAvailableField]
        public Blobs.LibraryListValueCollection ListValues
        {
            get => _listValues;
            set
            {
                // unchanged
                if (Equals(this._listValues, value)) return;

                // The static Equals treats two nulls as equal and otherwise defers to the
                // collection's own Equals. Assigning null here replaces the empty collection set
                // by the constructor.
                this._listValues = value;
                this.NotifyOfPropertyChange("ListValues");
            }
        }

        [JsonIgnore]
        public bool IsFieldList => this.DomainSubTypeName == BestmixLibraryType.TextTypeFieldList.Name ||
                                   this.DomainSubTypeName == BestmixLibraryType.ImageTypeFieldList.Name ||
                                   this.DomainSubTypeName == BestmixLibraryType.TextFormattedTypeFieldList.Name;
        
        [DatabaseField]
        [FieldToken("Field_CompendiumType")]
        [EnumNameField("CompendiumType")]
        [AlwaysAvailableField]
        public string CompendiumTypeName
        {
            get => this._compendiumTypeName;
            set
            {
                // unchanged
                if (string.Equals(this._compendiumTypeName, value, StringComparison.Ordinal)) return;

                this._compendiumTypeName = value;
                // CompendiumType is computed from this name, so it is notified as well.
                this.NotifyOfPropertyChange("CompendiumType");
                this.NotifyOfPropertyChange("CompendiumTypeName");
            }
        }
        
        [JsonIgnore]
        [FieldToken("Field_CompendiumType")]
        public BestmixCompendiumType CompendiumType => BestmixCompendiumType.GetByName(this.CompendiumTypeName);

        [DatabaseField]
        [RefMapId(182)]
        public Blobs.EmbeddedParameterSettingsValueCollection EmbeddedParameterSettings
        {
            get => this._embeddedParameterSettings;
            set
            {
                // unchanged
                if (Equals(this._embeddedParameterSettings, value)) return;

                // Like ListValues, a same-reference or Equals-equal assignment changes nothing and
                // raises no notification.
                this._embeddedParameterSettings = value;
                this.NotifyOfPropertyChange("EmbeddedParameterSettings");
            }
        }

        [DatabaseField]
        public bool RemoveLineSpacing
        {
            get => this._removeLineSpacing;
            set
            {
                // unchanged
                if (this._removeLineSpacing == value) return;

                this._removeLineSpacing = value;
                this.NotifyOfPropertyChange("RemoveLineSpacing");
            }
        }
    }
}
