/*
 * Holds the settings of a compendium component on a label layout as a persisted blob. Each setting
 * is a string, int or bool backing field, marked for the database and serialized under a JSON
 * name. Typed views such as AlignmentEnum, Font, FontColor and LabelStyle are rebuilt from those
 * fields on every read and write back through the plain properties, so the backing fields are the
 * only state. Every setter returns early when the value is unchanged. Otherwise it raises change
 * notifications for itself and for each derived property that reads it, so bound display values
 * and the style refresh together. Custom blob references are reported as empty, and removing one
 * throws.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels
{
    public class LayoutSettingsCompendium : BlobObject, ILayoutComponentSettings, IHasCustomBlobReferences, IHasFontSettings
    {
        /// <summary>
        /// Stores the type by name; CompendiumTypeDisplay resolves it to a display value on demand.
        /// </summary>
        private string mCompendiumTypeName;
        private string mFormat;
        private string mDelimiter;
        private bool mSeparateLanguageColumns;
        private int mWidth;
        private string mAlignment;
        private string mUseFontFrom;
        private string mFontName;
        private string mFontColor;
        private int mFontSize;
        private bool mIsBold;
        private bool mIsUnderline;
        private bool mIsItalic;
        /// <summary>
        /// Serialized with the other fields, but its property carries no DatabaseField attribute.
        /// </summary>
        private string mIds;

        /// <summary>
        /// Returns a new empty collection whatever field name is passed, so this blob reports no
        /// references to other entities.
        /// </summary>
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            return new EntityBlobReferenceCollection();
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Always throws a Database-coded NorrorelException instead of returning a count, so
            // callers removing references must handle the exception.
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on LayoutSettingsCompendium");
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "CTN")]
        public string CompendiumTypeName
        {
            get { return mCompendiumTypeName; }
            set
            {
                // string.Equals treats two nulls as equal, so assigning null over null raises no
                // notifications.
                if (string.Equals(mCompendiumTypeName, value)) return;
                mCompendiumTypeName = value;
                // CompendiumTypeDisplay is computed from this field and has no setter, so it only
                // refreshes through this notification.
                NotifyOfPropertyChange(() => CompendiumTypeDisplay);
                NotifyOfPropertyChange(() => CompendiumTypeName);
            }
        }

        [JsonIgnore]
        public string CompendiumTypeDisplay => BestmixCompendiumType.GetByName(CompendiumTypeName)?.DisplayValue;

        [DatabaseField]
        [JsonProperty(PropertyName = "Format")]
        [FieldToken("Field_Format")]
        public string Format
        {
            get { return mFormat; }
            set
            {
                if (string.Equals(mFormat, value)) return;
                mFormat = value;
                // FormatDisplayValue depends on Format and is announced here for the same reason
                // as CompendiumTypeDisplay.
                NotifyOfPropertyChange(() => FormatDisplayValue);
                NotifyOfPropertyChange(() => Format);
            }
        }

        [JsonIgnore]
        public string FormatDisplayValue => LayoutComponentFormat.GetByName(Format)?.DisplayValue;

        [DatabaseField]
        [JsonProperty(PropertyName = "Delimiter")]
        [FieldToken("Field_Delimiter")]
        public string Delimiter
        {
            get { return mDelimiter; }
            set
            {
                if (string.Equals(mDelimiter, value)) return;
                mDelimiter = value;
                NotifyOfPropertyChange(() => Delimiter);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "SeparateLanguageColumns")]
        public bool SeparateLanguageColumns
        {
            get { return mSeparateLanguageColumns; }
            set
            {
                if (mSeparateLanguageColumns == value)
                    return;
                mSeparateLanguageColumns = value;
                NotifyOfPropertyChange(() => SeparateLanguageColumns);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "Width")]
        public int Width
        {
            get { return mWidth; }
            set
            {
                // No range check, so zero or negative widths are stored as given.
                if (mWidth == value)
                    return;
                mWidth = value;
                NotifyOfPropertyChange(() => Width);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "Alignment")]
        public string Alignment
        {
            get { return mAlignment; }
            set
            {
                if (string.Equals(mAlignment, value)) return;
                mAlignment = value;
                // AlignmentEnum has no field of its own and is parsed from this string, so it must
                // be notified whenever the string changes.
                NotifyOfPropertyChange(() => AlignmentEnum);
                NotifyOfPropertyChange(() => Alignment);
            }
        }

        /// <summary>
        /// Reading and writing both go through Alignment, so the string and the enum cannot drift
        /// apart.
        /// </summary>
        [JsonIgnore]
        public NorrorelAlignment AlignmentEnum
        {
            get { return NorrorelAlignment.GetByName(Alignment); }
            set
            {
                // object.Equals treats two nulls as equal. Otherwise a null value would reach
                // value.Name and throw, so callers must pass a non-null alignment.
                if (Equals(AlignmentEnum, value)) return;
                // Assigning through the Alignment property rather than the field raises its
                // notifications, including AlignmentEnum.
                Alignment = value.Name;
                NotifyOfPropertyChange(() => AlignmentEnum);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "UseFontFrom")]
        [FieldToken("Field_UseFontFrom")]
        public string UseFontFrom
        {
            get { return mUseFontFrom; }
            set
            {
                if (string.Equals(mUseFontFrom, value)) return;
                mUseFontFrom = value;
                NotifyOfPropertyChange(() => UseFontFrom);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "FontName")]
        [FieldToken("Field_Font")]
        public string FontName
        {
            get { return mFontName; }
            set
            {
                if (string.Equals(mFontName, value)) return;
                mFontName = value;
                // Font and LabelStyle are both derived from FontName, so both refresh when the
                // name changes.
                NotifyOfPropertyChange(() => Font);
                NotifyOfPropertyChange(() => LabelStyle);
                NotifyOfPropertyChange(() => FontName);
            }
        }

        [JsonIgnore]
        public NorrorelFont Font
        {
            // A new NorrorelFont is built on every read, so the Equals check in the setter
            // compares values, not references.
            get { return new NorrorelFont(FontName); }
            set
            {
                // Equals runs on a freshly built NorrorelFont, so equal font names count as no
                // change.
                if (Equals(Font, value)) return;
                // A null font clears FontName. The FontName setter already notifies Font and
                // LabelStyle, and the two lines after this repeat those notifications.
                FontName = value?.FontName;
                NotifyOfPropertyChange(() => LabelStyle);
                NotifyOfPropertyChange(() => Font);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "FontColorName")]
        [FieldToken("Field_FontColor")]
        public string FontColorName
        {
            // The property name ends in Name, but the field can hold either a colour name or a hex
            // value.
            get { return mFontColor; }
            set
            {
                if (string.Equals(mFontColor, value)) return;
                mFontColor = value;
                NotifyOfPropertyChange(() => FontColor);
                NotifyOfPropertyChange(() => LabelStyle);
                NotifyOfPropertyChange(() => FontColorName);
            }
        }

        [JsonIgnore]
        public NorrorelColor FontColor
        {
            // Parsed from hex or name on every read. The setter writes back ToHexValue, so a
            // colour set through this property is stored in hex form.
            get { return NorrorelColor.FromHexValueOrName(FontColorName); }
            set
            {
                if (Equals(FontColor, value)) return;
                FontColorName = value?.ToHexValue();
                NotifyOfPropertyChange(() => LabelStyle);
                NotifyOfPropertyChange(() => FontColor);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "FontSize")]
        [FieldToken("Field_FontSize")]
        public int FontSize
        {
            get { return mFontSize; }
            set
            {
                if (mFontSize == value)
                    return;
                mFontSize = value;
                // Size feeds only LabelStyle, which is recomputed on read, so this notification is
                // what prompts bindings to read it again.
                NotifyOfPropertyChange(() => LabelStyle);
                NotifyOfPropertyChange(() => FontSize);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "IsBold")]
        [FieldToken("Field_Bold")]
        public bool IsBold
        {
            get { return mIsBold; }
            set
            {
                if (mIsBold == value)
                    return;
                mIsBold = value;
                NotifyOfPropertyChange(() => LabelStyle);
                NotifyOfPropertyChange(() => IsBold);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "IsUnderline")]
        [FieldToken("Field_Underline")]
        public bool IsUnderline
        {
            get { return mIsUnderline; }
            set
            {
                if (mIsUnderline == value)
                    return;
                mIsUnderline = value;
                NotifyOfPropertyChange(() => LabelStyle);
                NotifyOfPropertyChange(() => IsUnderline);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "IsItalic")]
        [FieldToken("Field_Italic")]
        public bool IsItalic
        {
            get { return mIsItalic; }
            set
            {
                if (mIsItalic == value)
                    return;
                mIsItalic = value;
                NotifyOfPropertyChange(() => LabelStyle);
                NotifyOfPropertyChange(() => IsItalic);
            }
        }

        [JsonIgnore]
        public LabelStyle LabelStyle
        {
            // Builds a new style on every read from the font, size, colour and the three flags,
            // with a transparent background. Nothing is cached, so the LabelStyle notifications in
            // each of those setters are the only refresh signal.
            get { return new LabelStyle(Font, FontSize, FontColor, NorrorelColor.Transparent, IsBold, IsUnderline, IsItalic, null); }
        }

        /// <summary>
        /// Serialized under Ids but, unlike the other settings, not marked as a DatabaseField.
        /// </summary>
        [JsonProperty(PropertyName = "Ids")]
        public string Ids
        {
            get { return mIds; }
            set
            {
                if (string.Equals(mIds, value)) return;
                mIds = value;
                NotifyOfPropertyChange(() => Ids);
            }
        }
    }
}
