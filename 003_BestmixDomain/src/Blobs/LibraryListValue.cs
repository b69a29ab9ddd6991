/*
 * Models one entry of a library's value list: a code that forms its domain key, a multi-language
 * description and text, an optional picture, and a library and language resolved from their ids.
 * Setters skip unchanged values and also notify the computed properties that depend on them, such
 * as DomainKey, DisplayValue, Library, Language and IsCodeReadOnly. Short JSON names "C", "D", "P"
 * and "T" are used for the persisted fields, and several helper properties carry JsonIgnore.
 * Changing those names changes the JSON layout.
 */
namespace Bestmix.Domain.Blobs
{
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.DomainObjectInterfaces;

    using Bestmix.Domain.Dtos;
    using Bestmix.Domain.ListObjects;

    using Newtonsoft.Json;

    public class LibraryListValue: BlobValue, IHasCode
    {
        #region

        private string code;

        private MultiLanguageText description;

        private int libraryId;

        private int? pictureId;

        private Picture picture;

        private int languageId;

        private MultiLanguageText textContent;

        private bool isNew;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Both multi-language fields are created here, so DisplayValue can read
        /// Description.TextOrNoDescription on a fresh instance without a null check.
        /// </summary>
        public LibraryListValue()
        {
            this.Description = new MultiLanguageText();
            this.TextContent = new MultiLanguageText();
        }

        #endregion

        #region Public Properties

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The key is built from Code alone, so two entries with the same code share a
                // domain key.
                return CreateDomainKey(this.Code);
            }
        }

        [DomainKeyField(1)]
        [JsonProperty("C")]
        [DatabaseField]
        [FieldToken("Field_Code")]
        public string Code
        {
            get => this.code;
            set
            {
                if (string.Equals(this.code, value))
                {
                    return;
                }

                this.code = value;
                // DomainKey and DisplayValue are both computed from Code, so they are notified
                // together with Code itself.
                this.NotifyOfPropertyChange(() => this.DomainKey);
                this.NotifyOfPropertyChange(() => this.DisplayValue);
                this.NotifyOfPropertyChange(() => this.Code);
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // Joins Code, a spaced hyphen and the description text; for example Code "A1"
                // gives "A1 - " followed by Description.TextOrNoDescription.
                return this.Code + " - " + this.Description.TextOrNoDescription;
            }
        }
        
        [RefMapIgnore]
        [JsonProperty("D")]
        [DatabaseField]
        public MultiLanguageText Description
        {
            get => this.description;
            // This setter has no equality guard, so every assignment notifies DisplayValue and
            // Description even when the same instance is set again.
            set
            {
                this.description = value;
                this.NotifyOfPropertyChange(() => this.DisplayValue);
                this.NotifyOfPropertyChange(() => this.Description);
            }
        }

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
                // Library is looked up from LibraryId on each read, so its notification is sent
                // whenever the id changes.
                this.NotifyOfPropertyChange(() => this.Library);
                this.NotifyOfPropertyChange(() => this.LibraryId);
            }
        }

        [JsonIgnore]
        public ListLibrary Library
        {
            get
            {
                // No value is cached; each read resolves the list object for the current
                // LibraryId.
                return this.GetListObject<ListLibrary>(this.LibraryId);
            }
        }
        
        [JsonProperty("P")]
        [DatabaseField]
        public int? PictureId
        {
            get => this.pictureId;
            set
            {
                // The static Equals treats two null ids as equal, so clearing an already empty
                // picture id sends no notification.
                if (Equals(this.pictureId, value))
                {
                    return;
                }

                this.pictureId = value;
                this.NotifyOfPropertyChange(() => this.PictureId);
            }
        }

        /// <summary>
        /// Picture has neither a DatabaseField nor a JsonProperty attribute, unlike PictureId,
        /// which carries both.
        /// </summary>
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
                // Language is derived from LanguageId, so it is notified first, followed by the
                // id.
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

        [RefMapIgnore]
        [JsonProperty("T")]
        [DatabaseField]
        public MultiLanguageText TextContent
        {
            get => this.textContent;
            // Like Description, this setter notifies on every assignment, with no check for an
            // unchanged value.
            set
            {
                this.textContent = value;
                this.NotifyOfPropertyChange(() => this.TextContent);
            }
        }

        [JsonIgnore]
        public bool IsNew
        {
            get => this.isNew;
            set
            {
                if (this.isNew == value)
                {
                    return;
                }

                this.isNew = value;
                // IsCodeReadOnly is the inverse of IsNew and has no setter of its own, so this
                // notification is the only way bindings learn of its change.
                this.NotifyOfPropertyChange(() => this.IsCodeReadOnly);
                this.NotifyOfPropertyChange(() => this.IsNew);
            }
        }

        [JsonIgnore]
        public bool IsCodeReadOnly
        {
            get
            {
                // The code can be edited only while the entry is new; once IsNew is false, Code is
                // reported as read-only.
                return !this.IsNew;
            }
        }

        #endregion
    }
}
