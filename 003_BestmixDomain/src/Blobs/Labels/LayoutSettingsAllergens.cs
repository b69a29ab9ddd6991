/*
 * Holds the saved settings for an allergen block on a label layout: the framing text (start text,
 * delimiters, end character), which allergen statuses to print and the text shown for each, the
 * column layout, and the font styling. Each stored value lives in a private field behind a
 * property setter that returns early when the new value equals the old one. Otherwise it stores
 * the value and raises a change notification through NotifyOfPropertyChange, inherited from
 * BlobObject. Font, FontColor, LabelStyle and IsAnyColumnShown are computed on each read and
 * excluded from JSON, so the setters of the values they depend on also raise notifications under
 * their names. The custom blob reference members report no references and reject any removal.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Exceptions;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels
{
    /// <summary>
    /// Besides the layout and font interfaces, this class implements IHasCustomBlobReferences with
    /// the two methods at the end of the class, which expose no references.
    /// </summary>
    public class LayoutSettingsAllergens : BlobObject, ILayoutComponentSettings, IHasCustomBlobReferences, IHasFontSettings
    {
        #region Fields
        private string _format;
        private MultiLanguageText _startText;
        private string _delimiter;
        private MultiLanguageText _endDelimiter;
        private string _endCharacter;
        private string _fieldOrder;
        /// <summary>
        /// These four flags are stored under short JSON keys (PAWPresent, PAWCC, PAWAbsent,
        /// PAWUnknown) rather than their property names.
        /// </summary>
        private bool _printWhenPresent;
        private bool _printWhenCrossContamination;
        private bool _printWhenAbsent;
        private bool _printWhenUnknown;
        private int _numberOfColumns;
        private bool _separateLanguageColumns;
        /// <summary>
        /// The three column orders start as non-null instances because IsAnyColumnShown reads Show
        /// on each of them directly. If a setter assigns null, reading IsAnyColumnShown throws a
        /// NullReferenceException.
        /// </summary>
        private LayoutComponentColumnOrder _descriptionColumnOrder = new LayoutComponentColumnOrder();
        private LayoutComponentColumnOrder _valueColumnOrder = new LayoutComponentColumnOrder();
        private LayoutComponentColumnOrder _declarationValueColumnOrder = new LayoutComponentColumnOrder();
        /// <summary>
        /// _printAllergens backs the property PrintAllergensName, whose JSON key is
        /// "PrintAllergens".
        /// </summary>
        private string _allergenDescription;
        private string _printAllergens;
        private bool _printAllergenStatus;
        private MultiLanguageText _valueForPresent;
        private MultiLanguageText _valueForCrossContamination;
        private MultiLanguageText _valueForAbsent;
        private MultiLanguageText _valueForUnknown;
        /// <summary>
        /// Only the font name and colour name are stored. The Font and FontColor objects are
        /// rebuilt from these strings on every read.
        /// </summary>
        private string _useFontFrom;
        private string _font;
        private string _fontColor;
        private int _fontSize;
        private bool _isBold;
        private bool _isUnderline;
        private bool _isItalic;
        #endregion Fields

        /// <summary>
        /// True when at least one of the three column orders has Show set; for example, only
        /// ValueColumnOrder.Show being true is enough. The column-order setters raise its
        /// notification only when a whole instance is replaced, not when Show changes inside an
        /// existing instance.
        /// </summary>
        [JsonIgnore] public bool IsAnyColumnShown => DescriptionColumnOrder.Show || ValueColumnOrder.Show || DeclarationValueColumnOrder.Show; 
        
        #region Properties
        [DatabaseField]
        [JsonProperty("Format")]
        [FieldToken("Field_Format")]
        public string Format
        {
            get
            {
                return _format;
            }
            set
            {
                // Comparison ignores case, so assigning "ABC" while "abc" is stored returns here:
                // the old casing is kept and no notification fires. Two nulls also count as equal.
                if (String.Equals(_format, value, StringComparison.OrdinalIgnoreCase)) return;
                _format = value;
                NotifyOfPropertyChange(nameof(Format));
            }
        }

        [DatabaseField]
        [JsonProperty("StartText")]
        [FieldToken("Field_StartText")]
        public MultiLanguageText StartText
        {
            get
            {
                return _startText;
            }
            set
            {
                // This uses MultiLanguageText's == operator. If that type does not overload it,
                // the check compares references, so a new instance with the same text still gets
                // stored and still notifies.
                if (_startText == value) return;
                _startText = value;
                NotifyOfPropertyChange(nameof(StartText));
            }
        }

        [DatabaseField]
        [JsonProperty("Delimiter")]
        [FieldToken("Field_Delimiter")]
        public string Delimiter
        {
            get
            {
                return _delimiter;
            }
            set
            {
                // Delimiter and EndCharacter use the same case-insensitive check, so a change that
                // only alters letter case is ignored.
                if (String.Equals(_delimiter, value, StringComparison.OrdinalIgnoreCase)) return;
                _delimiter = value;
                NotifyOfPropertyChange(nameof(Delimiter));
            }
        }

        [DatabaseField]
        [JsonProperty("EndDelimiter")]
        [FieldToken("Field_EndDelimiter")]
        public MultiLanguageText EndDelimiter
        {
            get
            {
                return _endDelimiter;
            }
            set
            {
                if (_endDelimiter == value) return;
                _endDelimiter = value;
                NotifyOfPropertyChange(nameof(EndDelimiter));
            }
        }

        [DatabaseField]
        [JsonProperty("EndCharacter")]
        [FieldToken("Field_EndCharacter")]
        public string EndCharacter
        {
            get
            {
                return _endCharacter;
            }
            set
            {
                if (String.Equals(_endCharacter, value, StringComparison.OrdinalIgnoreCase)) return;
                _endCharacter = value;
                NotifyOfPropertyChange(nameof(EndCharacter));
            }
        }

        [DatabaseField]
        [JsonProperty("FieldOrder")]
        [FieldToken("Field_FieldOrder")]
        public string FieldOrder
        {
            get
            {
                return _fieldOrder;
            }
            set
            {
                if (String.Equals(_fieldOrder, value, StringComparison.OrdinalIgnoreCase)) return;
                _fieldOrder = value;
                NotifyOfPropertyChange(nameof(FieldOrder));
            }
        }

        /// <summary>
        /// JSON reads and writes this value under "PAWPresent". Renaming the property keeps
        /// existing JSON readable, but changing the attribute's key means values already stored
        /// under the old key are no longer read back.
        /// </summary>
        [DatabaseField]
        [JsonProperty("PAWPresent")]
        [FieldToken("Field_Present")]
        public bool PrintAllergenWhenPresent
        {
            get
            {
                return _printWhenPresent;
            }
            set
            {
                if (_printWhenPresent == value) return;
                _printWhenPresent = value;
                NotifyOfPropertyChange(nameof(PrintAllergenWhenPresent));
            }
        }

        [DatabaseField]
        [JsonProperty("PAWCC")]
        [FieldToken("Field_CrossContamination")]
        public bool PrintAllergenWhenCrossContamination
        {
            get
            {
                return _printWhenCrossContamination;
            }
            set
            {
                if (_printWhenCrossContamination == value) return;
                _printWhenCrossContamination = value;
                NotifyOfPropertyChange(nameof(PrintAllergenWhenCrossContamination));
            }
        }

        [DatabaseField]
        [JsonProperty("PAWAbsent")]
        [FieldToken("Field_Absent")]
        public bool PrintAllergenWhenAbsent
        {
            get
            {
                return _printWhenAbsent;
            }
            set
            {
                if (_printWhenAbsent == value) return;
                _printWhenAbsent = value;
                NotifyOfPropertyChange(nameof(PrintAllergenWhenAbsent));
            }
        }

        [DatabaseField]
        [JsonProperty("PAWUnknown")]
        [FieldToken("Field_Unknown")]
        public bool PrintAllergenWhenUnknown
        {
            get
            {
                return _printWhenUnknown;
            }
            set
            {
                if (_printWhenUnknown == value) return;
                _printWhenUnknown = value;
                NotifyOfPropertyChange(nameof(PrintAllergenWhenUnknown));
            }
        }

        /// <summary>
        /// No range check is made, so zero or negative column counts are stored as given.
        /// </summary>
        [DatabaseField]
        [JsonProperty("NumberOfColumns")]
        [FieldToken("Field_NumberOfColumns")]
        public int NumberOfColumns
        {
            get
            {
                return _numberOfColumns;
            }
            set
            {
                if (_numberOfColumns == value) return;
                _numberOfColumns = value;
                NotifyOfPropertyChange(nameof(NumberOfColumns));
            }
        }

        [DatabaseField]
        [JsonProperty("SeparateLanguageColumns")]
        [FieldToken("Field_SeparateLanguageColumns")]
        public bool SeparateLanguageColumns
        {
            get
            {
                return _separateLanguageColumns;
            }
            set
            {
                if (_separateLanguageColumns == value) return;
                _separateLanguageColumns = value;
                NotifyOfPropertyChange(nameof(SeparateLanguageColumns));
            }
        }

        /// <summary>
        /// Unlike most properties here, the three column-order properties have no FieldToken
        /// attribute.
        /// </summary>
        [DatabaseField]
        [JsonProperty("DescriptionColumnOrder")]
        public LayoutComponentColumnOrder DescriptionColumnOrder
        {
            get => _descriptionColumnOrder;
            set
            {
                // object.Equals returns true for two nulls and otherwise calls the type's Equals,
                // so an equal but different instance is not stored and does not notify.
                if (Equals(_descriptionColumnOrder, value)) return;
                _descriptionColumnOrder = value;
                // IsAnyColumnShown is notified first, then the property itself. ValueColumnOrder
                // and DeclarationValueColumnOrder follow the same order.
                NotifyOfPropertyChange(nameof(IsAnyColumnShown));
                NotifyOfPropertyChange(nameof(DescriptionColumnOrder));
            }
        }

        [DatabaseField]
        [JsonProperty("ValueColumnOrder")]
        public LayoutComponentColumnOrder ValueColumnOrder
        {
            get => _valueColumnOrder;
            set
            {
                if (Equals(_valueColumnOrder, value)) return;
                _valueColumnOrder = value;
                NotifyOfPropertyChange(nameof(IsAnyColumnShown));
                NotifyOfPropertyChange(nameof(ValueColumnOrder));
            }
        }

        [DatabaseField]
        [JsonProperty("DeclarationValueColumnOrder")]
        public LayoutComponentColumnOrder DeclarationValueColumnOrder
        {
            get => _declarationValueColumnOrder;
            set
            {
                if (Equals(_declarationValueColumnOrder, value)) return;
                _declarationValueColumnOrder = value;
                NotifyOfPropertyChange(nameof(IsAnyColumnShown));
                NotifyOfPropertyChange(nameof(DeclarationValueColumnOrder));
            }
        }

        [DatabaseField]
        [JsonProperty("AllergenDescription")]
        [FieldToken("Field_AllergenDescription")]
        public string AllergenDescription
        {
            get
            {
                return _allergenDescription;
            }
            set
            {
                if (String.Equals(_allergenDescription, value, StringComparison.OrdinalIgnoreCase)) return;
                _allergenDescription = value;
                NotifyOfPropertyChange(nameof(AllergenDescription));
            }
        }

        /// <summary>
        /// The JSON key "PrintAllergens" differs from the property name PrintAllergensName.
        /// </summary>
        [DatabaseField]
        [JsonProperty("PrintAllergens")]
        [FieldToken("Field_PrintAllergens")]
        public string PrintAllergensName
        {
            get
            {
                return _printAllergens;
            }
            set
            {
                if (String.Equals(_printAllergens, value, StringComparison.OrdinalIgnoreCase)) return;
                _printAllergens = value;
                NotifyOfPropertyChange(nameof(PrintAllergensName));
            }
        }

        [DatabaseField]
        [JsonProperty("PrintAllergenStatus")]
        [FieldToken("Field_PrintAllergenStatus")]
        public bool PrintAllergenStatus
        {
            get
            {
                return _printAllergenStatus;
            }
            set
            {
                if (_printAllergenStatus == value) return;
                _printAllergenStatus = value;
                NotifyOfPropertyChange(nameof(PrintAllergenStatus));
            }
        }

        /// <summary>
        /// Each of the four ValueFor texts is stored under its own JSON key; cross contamination
        /// uses the short key "ValueForCC".
        /// </summary>
        [DatabaseField]
        [JsonProperty("ValueForPresent")]
        [FieldToken("Field_ValueForPresent")]
        public MultiLanguageText ValueForPresent
        {
            get
            {
                return _valueForPresent;
            }
            set
            {
                if (_valueForPresent == value) return;
                _valueForPresent = value;
                NotifyOfPropertyChange(nameof(ValueForPresent));
            }
        }

        [DatabaseField]
        [JsonProperty("ValueForCC")]
        [FieldToken("Field_ValueForCrossContamination")]
        public MultiLanguageText ValueForCrossContamination
        {
            get
            {
                return _valueForCrossContamination;
            }
            set
            {
                if (_valueForCrossContamination == value) return;
                _valueForCrossContamination = value;
                NotifyOfPropertyChange(nameof(ValueForCrossContamination));
            }
        }

        [DatabaseField]
        [JsonProperty("ValueForAbsent")]
        [FieldToken("Field_ValueForAbsent")]
        public MultiLanguageText ValueForAbsent
        {
            get
            {
                return _valueForAbsent;
            }
            set
            {
                if (_valueForAbsent == value) return;
                _valueForAbsent = value;
                NotifyOfPropertyChange(nameof(ValueForAbsent));
            }
        }

        [DatabaseField]
        [JsonProperty("ValueForUnknown")]
        [FieldToken("Field_ValueForUnknown")]
        public MultiLanguageText ValueForUnknown
        {
            get
            {
                return _valueForUnknown;
            }
            set
            {
                if (_valueForUnknown == value) return;
                _valueForUnknown = value;
                NotifyOfPropertyChange(nameof(ValueForUnknown));
            }
        }

        [DatabaseField]
        [JsonProperty("UseFontFrom")]
        [FieldToken("Field_UseFontFrom")]
        public string UseFontFrom
        {
            get
            {
                return _useFontFrom;
            }
            set
            {
                if (String.Equals(_useFontFrom, value, StringComparison.OrdinalIgnoreCase)) return;
                _useFontFrom = value;
                NotifyOfPropertyChange(nameof(UseFontFrom));
            }
        }

        [DatabaseField]
        [JsonProperty("FontName")]
        [FieldToken("Field_Font")]
        public string FontName
        {
            get
            {
                return _font;
            }
            set
            {
                // Case-insensitive like the other strings, so changing only the letter case of a
                // font name keeps the old casing.
                if (String.Equals(_font, value, StringComparison.OrdinalIgnoreCase)) return;
                _font = value;
                // Font and LabelStyle are both derived from this name, so listeners bound to
                // either are told to refresh.
                NotifyOfPropertyChange(nameof(Font));
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontName));

            }
        }

        [JsonIgnore]
        public NorrorelFont Font
        {
            get
            {
                // A new NorrorelFont is built on every read, so two reads do not share an
                // instance. The equality check in the setter therefore relies on NorrorelFont's
                // Equals.
                return new NorrorelFont(FontName);
            }
            set
            {
                // The value is compared with a freshly built Font. Assigning null stores a null
                // FontName, after which LabelStyle returns LabelStyle.DefaultStyle.
                if (Equals(Font, value)) return;
                FontName = value?.FontName;
                // The FontName setter has already notified Font and LabelStyle when the name
                // changed, so listeners may receive each of these notifications twice.
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(Font));
            }
        }

        [DatabaseField]
        [JsonProperty("FontColorName")]
        [FieldToken("Field_FontColor")]
        public string FontColorName
        {
            get
            {
                return _fontColor;
            }
            set
            {
                // A colour name that differs only in letter case counts as unchanged.
                if (String.Equals(_fontColor, value, StringComparison.OrdinalIgnoreCase)) return;
                _fontColor = value;
                NotifyOfPropertyChange(nameof(FontColor));
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontColorName));
            }
        }


        [JsonIgnore]
        public NorrorelColor FontColor
        {
            get
            {
                // Parsed from the stored string on every read, and accepts either a hex value or a
                // name.
                return NorrorelColor.FromHexValueOrName(FontColorName);
            }
            set
            {
                // Compared against a freshly parsed colour, so the result depends on
                // NorrorelColor's Equals.
                if (Equals(FontColor, value)) return;
                // The colour is always stored in hex form, so a colour first stored by name is
                // rewritten as hex once it is set through this property. Assigning null stores
                // null.
                FontColorName = value?.ToHexValue();
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontColor));
            }
        }

        [DatabaseField]
        [JsonProperty("FontSize")]
        [FieldToken("Field_FontSize")]
        public int FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                if (_fontSize == value) return;
                _fontSize = value;
                // Size, bold, underline and italic changes all notify LabelStyle because it passes
                // these values straight into the style. A size of zero is passed through
                // unchanged.
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontSize));
            }
        }

        [DatabaseField]
        [JsonProperty("IsBold")]
        [FieldToken("Field_Bold")]
        public bool IsBold
        {
            get
            {
                return _isBold;
            }
            set
            {
                if (_isBold == value) return;
                _isBold = value;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(IsBold));
            }
        }

        [DatabaseField]
        [JsonProperty("IsUnderline")]
        [FieldToken("Field_Underline")]
        public bool IsUnderline
        {
            get
            {
                return _isUnderline;
            }
            set
            {
                if (_isUnderline == value) return;
                _isUnderline = value;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(IsUnderline));
            }
        }

        [DatabaseField]
        [JsonProperty("IsItalic")]
        [FieldToken("Field_Italic")]
        public bool IsItalic
        {
            get
            {
                return _isItalic;
            }
            set
            {
                if (_isItalic == value) return;
                _isItalic = value;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(IsItalic));
            }
        }

        /// <summary>
        /// Only a null FontName selects LabelStyle.DefaultStyle; an empty name still builds a
        /// custom style. For example, with a font name set, size 10, IsBold true and the others
        /// false, the result uses that font, size 10, the parsed FontColor, a transparent
        /// background and bold only. The last argument is always null.
        /// </summary>
        [JsonIgnore]
        public LabelStyle LabelStyle => FontName != null ? new LabelStyle(Font, FontSize, FontColor, NorrorelColor.Transparent, IsBold, IsUnderline, IsItalic, null) : LabelStyle.DefaultStyle;
        #endregion Properties
        
        /// <summary>
        /// Returns null rather than an empty collection, whatever the field name, so callers must
        /// handle null.
        /// </summary>
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            return null;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Throws for every domain type and id with the Database exception code, so removing a
            // reference through this object always fails.
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on AllergensLayoutSettings");
        }
    }
}
