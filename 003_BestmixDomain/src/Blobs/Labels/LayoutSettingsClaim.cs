/*
 * Holds a blob of layout settings for claims: text pieces and delimiters, flags for which answers
 * (yes, no, unknown) to print, column layout and font styling. Each settable property keeps a
 * backing field and returns early when the new value equals the old one. Otherwise it calls
 * NotifyOfPropertyChange, so notifications are raised only on actual changes. Properties marked
 * DatabaseField and JsonProperty are the stored form. Font, FontColor, LabelStyle and
 * IsAnyColumnShown are JsonIgnore views computed from the stored font and column fields, and the
 * setters they depend on notify them as well.
 */
using Newtonsoft.Json;
using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Domain.Blobs.Labels
{
	public class LayoutSettingsClaim : BlobObject, ILayoutComponentSettings, IHasCustomBlobReferences, IHasFontSettings
	{
        [JsonIgnore]
        public bool IsAnyColumnShown
        {
            get
            {
                // True when at least one of the three column orders has Show set, and evaluation
                // stops at the first shown one. For example, Description hidden and Value shown
                // gives true without reading DeclarationValueColumnOrder. All three orders are
                // dereferenced, so they must stay non-null; the field initializers ensure that
                // until a setter assigns null.
                return DescriptionColumnOrder.Show || ValueColumnOrder.Show || DeclarationValueColumnOrder.Show;
            }
        }



        private string _Format;
        [DatabaseField]
        [JsonProperty("Format")]
        [FieldToken("Field_Format")]
        public string Format
        {
            get { return _Format; }
            set
            {
                // Ordinal comparison, so "a" replaced by "A" counts as a change and notifies,
                // while assigning identical text again is a no-op. Delimiter, EndCharacter,
                // FieldOrder, UseFontFrom, FontName and FontColorName use the same check.
                if (string.Equals(_Format, value, StringComparison.Ordinal)) return;
                _Format = value;
                NotifyOfPropertyChange(nameof(Format));
            }
        }


        private MultiLanguageText _StartText;
        [DatabaseField]
        [JsonProperty("StartText")]
        [FieldToken("Field_StartText")]
        public MultiLanguageText StartText
        {
            get { return _StartText; }
            set 
            {
                // Uses MultiLanguageText's == operator; unless that type overloads it, this is a
                // reference comparison, so a new instance holding identical texts still counts as
                // a change and notifies. ValueForYes, ValueForNo and ValueForUnknown behave the
                // same way.
                if (_StartText == value) return;
                _StartText = value;
                NotifyOfPropertyChange(nameof(StartText));
            }
        }

        private string _Delimiter;
        [DatabaseField]
        [JsonProperty("Delimiter")]
        [FieldToken("Field_Delimiter")]
        public string Delimiter
        {
            get { return _Delimiter; }
            set 
            {
                if (string.Equals(_Delimiter, value, StringComparison.Ordinal)) return;
                _Delimiter = value;
                NotifyOfPropertyChange(nameof(Delimiter));
            }
        }

        /// <summary>
        /// Unlike Delimiter, which is a plain string, the end delimiter and StartText carry
        /// per-language text, so they go through the MultiLanguageText == check rather than an
        /// ordinal string compare.
        /// </summary>
        private MultiLanguageText _EndDelimiter;
        [DatabaseField]
        [JsonProperty("EndDelimiter")]
        [FieldToken("Field_EndDelimiter")]
        public MultiLanguageText EndDelimiter
        {
            get { return _EndDelimiter; }
            set 
            {
                if (_EndDelimiter == value) return;
                _EndDelimiter = value;
                NotifyOfPropertyChange(nameof(EndDelimiter));
            }
        }

        private string _EndCharacter;
        [DatabaseField]
        [JsonProperty("EndCharacter")]
        [FieldToken("Field_EndCharacter")]
        public string EndCharacter
        {
            get { return _EndCharacter; }
            set 
            {
                if (string.Equals(_EndCharacter, value, StringComparison.Ordinal)) return;
                _EndCharacter = value;
                NotifyOfPropertyChange(nameof(EndCharacter));
            }
        }

        private string _FieldOrder;
        [DatabaseField]
        [JsonProperty("FieldOrder")]
        [FieldToken("Field_FieldOrder")]
        public string FieldOrder
        {
            get { return _FieldOrder; }
            set 
            {
                if (string.Equals(_FieldOrder, value, StringComparison.Ordinal)) return;
                _FieldOrder = value;
                NotifyOfPropertyChange(nameof(FieldOrder));
            }
        }

        /// <summary>
        /// PrintClaimWhenYes, PrintClaimWhenNo and PrintClaimWhenUnknown are independent flags
        /// stored under short JSON names, and any combination is accepted, including all three
        /// false.
        /// </summary>
        private bool _PrintClaimWhenYes;
        [DatabaseField]
        [JsonProperty("PCWYes")]
        [FieldToken("Yes")]
        public bool PrintClaimWhenYes
        {
            get { return _PrintClaimWhenYes; }
            set 
            {
                if (_PrintClaimWhenYes == value) return;
                _PrintClaimWhenYes = value;
                NotifyOfPropertyChange(nameof(PrintClaimWhenYes));
            }
        }
        private bool _PrintClaimWhenNo;
        [DatabaseField]
        [JsonProperty("PCWNo")]
        [FieldToken("No")]
        public bool PrintClaimWhenNo
        {
            get { return _PrintClaimWhenNo; }
            set 
            {
                if (_PrintClaimWhenNo == value) return;
                _PrintClaimWhenNo = value;
                NotifyOfPropertyChange(nameof(PrintClaimWhenNo));
            }
        }
        private bool _PrintClaimWhenUnknown;
        [DatabaseField]
        [JsonProperty("PCWUnknown")]
        [FieldToken("Field_Unknown")]
        public bool PrintClaimWhenUnknown
        {
            get { return _PrintClaimWhenUnknown; }
            set 
            {
                if (_PrintClaimWhenUnknown == value) return;
                _PrintClaimWhenUnknown = value;
                NotifyOfPropertyChange(nameof(PrintClaimWhenUnknown));
            }
        }

        private int _NumberOfColumns;
        [DatabaseField]
        [JsonProperty("NumberOfColumns")]
        [FieldToken("Field_NumberOfColumns")]
        public int NumberOfColumns
        {
            get { return _NumberOfColumns; }
            set 
            { 
                // No range check is made: zero or negative column counts are stored and notified
                // as given.
                if(_NumberOfColumns == value) return;
                _NumberOfColumns = value;
                NotifyOfPropertyChange(nameof(NumberOfColumns));
            }
        }

        private bool _SeparateLanguageColumns;
        [DatabaseField]
        [JsonProperty("SeparateLanguageColumns")]
        [FieldToken("Field_SeparateLanguageColumns")]
        public bool SeparateLanguageColumns
        {
            get { return _SeparateLanguageColumns; }
            set 
            {
                if(_SeparateLanguageColumns == value) return;
                _SeparateLanguageColumns = value;
                
                NotifyOfPropertyChange(nameof(SeparateLanguageColumns));
            }
        }

        /// <summary>
        /// The three column orders start as fresh instances, so IsAnyColumnShown can read Show
        /// straight after construction. Unlike the scalar settings, they carry no FieldToken.
        /// </summary>
        private LayoutComponentColumnOrder _DescriptionColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("DescriptionColumnOrder")]
        public LayoutComponentColumnOrder DescriptionColumnOrder
        {
            get { return _DescriptionColumnOrder; }
            set
            {
                // Static object.Equals treats two nulls as equal and otherwise defers to
                // LayoutComponentColumnOrder's Equals. IsAnyColumnShown is notified because it is
                // derived from this value. This only happens when the whole object is replaced, so
                // toggling Show on the existing instance does not pass through here.
                if(Equals(_DescriptionColumnOrder, value)) return;
                _DescriptionColumnOrder = value;
                NotifyOfPropertyChange(nameof(IsAnyColumnShown));
                NotifyOfPropertyChange(nameof(DescriptionColumnOrder));
            }
        }

        private LayoutComponentColumnOrder _ValueColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("ValueColumnOrder")]
        public LayoutComponentColumnOrder ValueColumnOrder
        {
            get { return _ValueColumnOrder; }
            set
            {
                if(Equals(_ValueColumnOrder, value)) return;
                _ValueColumnOrder = value;
                // Same two-step notification as DescriptionColumnOrder: the derived flag first,
                // then the property itself.
                NotifyOfPropertyChange(nameof(IsAnyColumnShown));
                NotifyOfPropertyChange(nameof(ValueColumnOrder));
            }
        }

        private LayoutComponentColumnOrder _DeclarationValueColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("DeclarationValueColumnOrder")]
        public LayoutComponentColumnOrder DeclarationValueColumnOrder
        {
            get { return _DeclarationValueColumnOrder; }
            set
            {
                if(Equals(_DeclarationValueColumnOrder, value)) return;
                _DeclarationValueColumnOrder = value;
                NotifyOfPropertyChange(nameof(IsAnyColumnShown));
                NotifyOfPropertyChange(nameof(DeclarationValueColumnOrder));
            }
        }

        private string _ClaimDescription;
        [DatabaseField]
        [JsonProperty("ClaimDescription")]
        [FieldToken("Field_ClaimDescription")]
        public string ClaimDescription
        {
            get { return _ClaimDescription; }
            set
            {
                // String == is ordinal, so this behaves exactly like the string.Equals checks used
                // by the other text settings.
                if (_ClaimDescription == value) return;
                _ClaimDescription = value;
                NotifyOfPropertyChange(nameof(ClaimDescription));
            }
        }

        private string _PrintClaimsName;
        [DatabaseField]
        [JsonProperty("PrintClaims")]
        [FieldToken("Field_PrintClaims")]
        public string PrintClaimsName
        {
            get { return _PrintClaimsName; }
            set
            {
                if (_PrintClaimsName == value) return;
                _PrintClaimsName = value;
                NotifyOfPropertyChange(nameof(PrintClaimsName));
            }
        }

        private bool _PrintClaimStatus;
        [DatabaseField]
        [JsonProperty("PrintClaimStatus")]
        [FieldToken("Field_PrintClaimStatus")]
        public bool PrintClaimStatus
        {
            get { return _PrintClaimStatus; }
            set 
            {
                if (_PrintClaimStatus == value) return;
                _PrintClaimStatus = value;
                NotifyOfPropertyChange(nameof(PrintClaimStatus));
            }
        }

        private MultiLanguageText _ValueForYes;
        [DatabaseField]
        [JsonProperty("ValueForYes")]
        [FieldToken("Field_ValueForYes")]
        public MultiLanguageText ValueForYes
        {
            get { return _ValueForYes; }
            set 
            {
                if(_ValueForYes == value) return;
                _ValueForYes = value;
                NotifyOfPropertyChange(nameof(ValueForYes));
            }
        }

        private MultiLanguageText _ValueForNo;
        [DatabaseField]
        [JsonProperty("ValueForNo")]
        [FieldToken("Field_ValueForNo")]
        public MultiLanguageText ValueForNo
        {
            get { return _ValueForNo; }
            set 
            {
                if(_ValueForNo == value) return;
                _ValueForNo = value;
                NotifyOfPropertyChange(nameof(ValueForNo));
            }
        }

        private MultiLanguageText _ValueForUnknown;
        [DatabaseField]
        [JsonProperty("ValueForUnknown")]
        [FieldToken("Field_ValueForUnknown")]
        public MultiLanguageText ValueForUnknown
        {
            get { return _ValueForUnknown; }
            set 
            {
                if(_ValueForUnknown == value) return;
                _ValueForUnknown = value;
                NotifyOfPropertyChange(nameof(ValueForUnknown));
            }
        }

        private string _UseFontFrom;
        [DatabaseField]
        [JsonProperty("UseFontFrom"), FieldToken("Field_UseFontFrom")]
        public string UseFontFrom
        {
            get { return _UseFontFrom; }
            set
            {
                if (string.Equals(_UseFontFrom, value, StringComparison.Ordinal)) return;
                _UseFontFrom = value;
                NotifyOfPropertyChange(nameof(UseFontFrom));
            }
        }


        private string _FontName;
        [DatabaseField]
        [JsonProperty("FontName"), FieldToken("Field_Font")]
        public string FontName
        {
            get { return _FontName; }
            set
            {
                // FontName is the stored source for Font and also feeds LabelStyle. A change
                // therefore notifies both derived properties before FontName itself.
                if (string.Equals(_FontName, value, StringComparison.Ordinal)) return;
                _FontName = value;
                NotifyOfPropertyChange(nameof(Font));
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontName));
            }
        }

        /// <summary>
        /// This property is not a database field: use the 'FontName' property instead
        /// </summary>
        [JsonIgnore]
        public NorrorelFont Font
        {
            // A new NorrorelFont is built on every read. The setter's Equals check therefore relies
            // on NorrorelFont's own equality, not on identity.
            get { return new NorrorelFont(FontName); }
            set
            {
                // Assigning null stores a null FontName, which makes LabelStyle fall back to the
                // default style. FontName's setter already raises Font and LabelStyle, so those
                // two are notified a second time here.
                if (Equals(Font, value)) return;
                FontName = value?.FontName;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(Font));
            }
        }

        private string _FontColorName;
        [DatabaseField]
        [JsonProperty("FontColorName"), FieldToken("Field_FontColor")]
        public string FontColorName
        {
            get { return _FontColorName; }
            set
            {
                if (string.Equals(_FontColorName, value, StringComparison.Ordinal)) return;
                _FontColorName = value;
                NotifyOfPropertyChange(nameof(FontColor));
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontColorName));
            }
        }

        /// <summary>
        /// This property is not a database field: use the 'FontColorName' property instead
        /// </summary>
        [JsonIgnore]
        public NorrorelColor FontColor
        {
            // Rebuilt from FontColorName on every read, so, like Font, it holds no state of its
            // own and always reflects the stored name.
            get { return NorrorelColor.FromHexValueOrName(FontColorName); }
            set
            {
                if (Equals(FontColor, value)) return;
                // Stores the hex form, so a colour given by name is persisted as its hex value
                // rather than the name. A null colour clears the stored name.
                FontColorName = value?.ToHexValue();
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontColor));
            }
        }

        private int _FontSize;
        [DatabaseField]
        [JsonProperty("FontSize"), FieldToken("Field_FontSize")]
        public int FontSize
        {
            get { return _FontSize; }
            set
            {
                if (_FontSize == value) return;
                _FontSize = value;
                // Only LabelStyle depends on the size, so no other derived property is notified.
                // IsBold, IsUnderline and IsItalic follow the same pattern.
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontSize));
            }
        }

        private bool _IsBold;
        [DatabaseField]
        [JsonProperty("IsBold"), FieldToken("Field_Bold")]
        public bool IsBold
        {
            get { return _IsBold; }
            set
            {
                if (_IsBold == value) return;
                _IsBold = value;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(IsBold));
            }
        }

        private bool _IsUnderline;
        [DatabaseField]
        [JsonProperty("IsUnderline")]
        [FieldToken("Field_Underline")]
        public bool IsUnderline
        {
            get { return _IsUnderline; }
            set
            {
                if (_IsUnderline == value) return;
                _IsUnderline = value;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(IsUnderline));
            }
        }

        private bool _IsItalic;
        [DatabaseField]
        [JsonProperty("IsItalic"), FieldToken("Field_Italic")]
        public bool IsItalic
        {
            get { return _IsItalic; }
            set
            {
                if (_IsItalic == value) return;
                _IsItalic = value;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(IsItalic));
            }
        }

        [JsonIgnore]
        public LabelStyle LabelStyle
        {
            get
            {
                // A null FontName yields the shared default style and ignores size, colour and the
                // style flags. An empty string is not null, so it still builds a custom style.
                if (FontName == null) return LabelStyle.DefaultStyle;
                // The background is always transparent. For example, FontName "X", FontSize 12 and
                // IsBold set give font X at size 12 in the colour parsed from FontColorName, bold
                // on, with underline and italic as stored.
                return new LabelStyle(Font, FontSize, FontColor, NorrorelColor.Transparent, IsBold, IsUnderline, IsItalic);
            }
        }

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            // No custom references are reported for any field name, and callers get null rather
            // than an empty collection.
            return null;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Removal is not supported: every call throws a NorrorelException with the Database
            // code, whatever the domain type or id.
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on ClaimsLayoutSettings");
        }

    }
}
