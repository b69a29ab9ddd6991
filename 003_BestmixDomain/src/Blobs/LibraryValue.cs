/*
 * Holds the value chosen for one library: either a field-list code pointing into that library's
 * list values, or text content and an optional picture. The library id is the domain key, so a
 * collection holds at most one value per library. Display text, list values and the field-list
 * flags are all computed from the library on each read, which is why changing LibraryId notifies
 * every one of them.
 */
namespace Bestmix.Domain.Blobs
{
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;

    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Dtos;
    using Bestmix.Domain.ListObjects;

    using Newtonsoft.Json;

    public class LibraryValue : BlobValue
    {
        #region

        private int libraryId;

        private string fieldListCode;

        private int languageId;

        private MultiLanguageText textContent;

        private int? pictureId;

        private Picture picture;

        private bool isNotPresentInTemplate;

        #endregion

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The key uses LibraryId alone, which LibraryValueCollection.GetLibraryValue
                // relies on when it rebuilds the key from a bare id.
                return CreateDomainKey(this.LibraryId);
            }
        }
        
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        public int LibraryId
        {
            get => this.libraryId;
            set
            {
                if (this.libraryId == value)
                {
                    return;
                }

                this.libraryId = value;
                // Every property listed here reads LibraryId directly or through Library, so each
                // one is notified whenever the id changes.
                this.NotifyOfPropertyChange(() => this.DomainKey);
                this.NotifyOfPropertyChange(() => this.Library);
                this.NotifyOfPropertyChange(() => this.ListValues);
                this.NotifyOfPropertyChange(() => this.FieldListDisplayValue);
                this.NotifyOfPropertyChange(() => this.IsTypeFieldList);
                this.NotifyOfPropertyChange(() => this.IsNotTypeFieldsList);
                this.NotifyOfPropertyChange(() => this.LibraryId);
            }
        }

        [JsonIgnore]
        public ListLibrary Library
        {
            get
            {
                // Library is resolved fresh from LibraryId on each read; ListValues,
                // IsTypeFieldList and IsNotTypeFieldsList all go through it.
                return this.GetListObject<ListLibrary>(this.LibraryId);
            }
        }

        [JsonProperty("FLC")]
        [DatabaseField]
        [FieldToken("Field_Value")]
        public string FieldListCode
        {
            get => this.fieldListCode;
            set
            {
                if (string.Equals(this.fieldListCode, value))
                {
                    return;
                }

                // Only the display text depends on the code, so that is notified besides
                // FieldListCode itself.
                this.fieldListCode = value;
                this.NotifyOfPropertyChange(() => this.FieldListDisplayValue);
                this.NotifyOfPropertyChange(() => this.FieldListCode);
            }
        }

        [JsonIgnore]
        public string FieldListDisplayValue
        {
            get
            {
                // A missing code gives an empty string right away, so no list lookup is done.
                if (this.FieldListCode == null)
                {
                    return string.Empty;
                }

                // FieldListCode is used as the domain key into the library's list values; an
                // unknown code gives an empty string, and a match gives that entry's
                // Description.TextOrNoDescription.
                return this.ListValues.GetByDomainKey(this.FieldListCode)?.Description.TextOrNoDescription ?? string.Empty;
            }
            set
            {
                if (string.Equals(this.FieldListDisplayValue, value))
                {
                    return;
                }

                this.NotifyOfPropertyChange(() => this.FieldListDisplayValue);
            }
        }

        [JsonIgnore]
        public int LanguageId
        {
            get => this.languageId;
            set
            {
                if (this.languageId == value)
                {
                    return;
                }

                this.languageId = value;
                this.NotifyOfPropertyChange(() => this.Language);
                this.NotifyOfPropertyChange(() => this.LanguageId);
            }
        }

        [FieldToken("Field_Language")]
        [JsonIgnore]
        public ListDataLanguage Language
        {
            get
            {
                return this.GetListObject<ListDataLanguage>(this.LanguageId);
            }
        }
        
        [JsonProperty("C")]
        [DatabaseField]
        public MultiLanguageText TextContent
        {
            get => this.textContent;
            set
            {
                // The == check skips the assignment and the notification when the incoming text
                // equals the current one.
                if (this.textContent == value)
                {
                    return;
                }

                this.textContent = value;
                this.NotifyOfPropertyChange(() => this.TextContent);
            }
        }

        [JsonProperty("PicId")]
        [DatabaseField]
        [FieldToken("Field_Image")]
        public int? PictureId
        {
            get => this.pictureId;
            set
            {
                // Nullable ids are compared with the static Equals, so null to null and 5 to 5
                // both count as no change.
                if (Equals(this.pictureId, value))
                {
                    return;
                }

                this.pictureId = value;
                this.NotifyOfPropertyChange(() => this.PictureId);
            }
        }

        public Picture Picture
        {
            get => this.picture;
            set
            {
                if (Equals(this.picture, value))
                {
                    return;
                }

                this.picture = value;
                this.NotifyOfPropertyChange(() => this.Picture);
            }
        }

        [JsonIgnore]
        public LibraryListValueCollection ListValues
        {
            get
            {
                // A new LibraryListValueCollection wrapping Library.ListValues is built on every
                // read, so repeated reads, including each FieldListDisplayValue call, rebuild it.
                return new LibraryListValueCollection(this.Library.ListValues);
            }
        }
        
        [JsonIgnore]
        public bool IsTypeFieldList
        {
            get
            {
                // Whether the value is a field-list choice is decided by the library's
                // DomainSubTypeName through BestmixLibraryType.IsFieldListType, not by anything
                // stored on this value.
                return BestmixLibraryType.IsFieldListType(this.Library.DomainSubTypeName);
            }
        }
        
        [JsonIgnore]
        public bool IsNotTypeFieldsList
        {
            get
            {
                // Plain inverse of IsTypeFieldList, kept as its own property and notified with it
                // whenever LibraryId changes.
                return !this.IsTypeFieldList;
            }
        }

        [JsonIgnore]
        public bool IsNotPresentInTemplate
        {
            get => this.isNotPresentInTemplate;
            set
            {
                if (this.isNotPresentInTemplate == value)
                {
                    return;
                }

                this.isNotPresentInTemplate = value;
                this.NotifyOfPropertyChange(() => this.IsNotPresentInTemplate);
            }
        }
    }
}
