/*
 * Holds the stored layout settings for a packaging block on a label: three column-order objects, a
 * set of older text, format and sorting fields, and font settings. Each stored property's setter
 * returns early when the value is unchanged. Otherwise it raises a change notification for itself
 * and for any computed property that reads it, such as IsAnyColumnShown or LabelStyle. Font and
 * FontColor are not stored: each get rebuilds them from FontName and FontColorName, and their
 * setters write back through those string properties. LabelStyle combines the font fields into one
 * style. The blob-reference members report no references and refuse removal.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Exceptions;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs.Labels
{
    public class LayoutSettingsPackaging : BlobObject, ILayoutComponentSettings, IHasCustomBlobReferences, IHasFontSettings
    {
        #region Kolommen (behavior)

        /// <summary>
        /// Starts as a new instance because IsAnyColumnShown reads .Show from all three column
        /// orders without a null check, so callers must not assign null here or to the other two.
        /// </summary>
        LayoutComponentColumnOrder descriptionColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField, JsonProperty("DCO")]
        public LayoutComponentColumnOrder DescriptionColumnOrder
        {
            get => descriptionColumnOrder;
            set
            {
                // The static object.Equals handles nulls and then uses
                // LayoutComponentColumnOrder's own Equals, or reference identity if that type does
                // not override it, so reassigning the same instance raises nothing.
                if (Equals(descriptionColumnOrder, value))
                    return;
                descriptionColumnOrder = value;
                // IsAnyColumnShown is computed and has no setter of its own, so each column-order
                // setter must raise it or bound views keep the old value.
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange("DescriptionColumnOrder");
            }
        }

        LayoutComponentColumnOrder quantityColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField, JsonProperty("QCO")]
        public LayoutComponentColumnOrder QuantityColumnOrder
        {
            get => quantityColumnOrder;
            set
            {
                if (Equals(quantityColumnOrder, value))
                    return;
                quantityColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange("QuantityColumnOrder");
            }
        }

        LayoutComponentColumnOrder measureColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField, JsonProperty("MCO")]
        public LayoutComponentColumnOrder MeasureColumnOrder
        {
            get => measureColumnOrder;
            set
            {
                if (Equals(measureColumnOrder, value))
                    return;
                measureColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange("MeasureColumnOrder");
            }
        }

        /// <summary>
        /// Not serialized; it is derived on each read. For example, if only
        /// QuantityColumnOrder.Show is true, the result is true, and it is false only when all
        /// three Show flags are false.
        /// </summary>
        [JsonIgnore]
        public bool IsAnyColumnShown => DescriptionColumnOrder.Show || QuantityColumnOrder.Show || MeasureColumnOrder.Show;

        #endregion

        #region Oude kolommen/settings (velden)

        string format;
        /// <summary>
        /// The short JsonProperty names are the keys in stored JSON, so renaming one stops existing
        /// data from mapping onto its property.
        /// </summary>
        [DatabaseField, JsonProperty("F"), FieldToken("Field_Format")]
        public string Format
        {
            get { return format; }
            set
            {
                // The comparison is ordinal and case-sensitive, so changing only the letter case,
                // such as "a" to "A", still counts as a change and notifies.
                if (string.Equals(format, value, StringComparison.Ordinal))
                    return;

                format = value;
                NotifyOfPropertyChange("Format");
            }
        }

        MultiLanguageText startText;
        [DatabaseField, JsonProperty("ST"), FieldToken("Field_StartText")]
        public MultiLanguageText StartText
        {
            get { return startText; }
            set
            {
                // This uses MultiLanguageText's == operator. If that type does not overload it,
                // this is reference comparison, and a different instance holding the same text
                // still counts as a change.
                if (startText == value)
                    return;

                startText = value;
                NotifyOfPropertyChange("StartText");
            }
        }

        string delimiter;
        [DatabaseField, JsonProperty("D"), FieldToken("Field_Delimiter")]
        public string Delimiter
        {
            get { return delimiter; }
            set
            {
                if (string.Equals(delimiter, value, StringComparison.Ordinal))
                    return;

                delimiter = value;
                NotifyOfPropertyChange("Delimiter");
            }
        }

        MultiLanguageText endDelimiter;
        [DatabaseField, JsonProperty("ED"), FieldToken("Field_EndDelimiter")]
        public MultiLanguageText EndDelimiter
        {
            get { return endDelimiter; }
            set
            {
                if (endDelimiter == value)
                    return;

                endDelimiter = value;
                NotifyOfPropertyChange("EndDelimiter");
            }
        }

        string endCharacter;
        [DatabaseField, JsonProperty("EC"), FieldToken("Field_EndCharacter")]
        public string EndCharacter
        {
            get { return endCharacter; }
            set
            {
                if (string.Equals(endCharacter, value, StringComparison.Ordinal))
                    return;

                endCharacter = value;
                NotifyOfPropertyChange("EndCharacter");
            }
        }

        string fieldOrder;
        [DatabaseField, JsonProperty("FO"), FieldToken("Field_FieldOrder")]
        public string FieldOrder
        {
            get { return fieldOrder; }
            set
            {
                if (string.Equals(fieldOrder, value, StringComparison.Ordinal))
                    return;

                fieldOrder = value;
                NotifyOfPropertyChange("FieldOrder");
            }
        }

        int numberOfColumns;
        [DatabaseField, JsonProperty("NOC"), FieldToken("Field_NumberOfColumns")]
        public int NumberOfColumns
        {
            get { return numberOfColumns; }
            set
            {
                // No range check is made, so zero or negative values are stored as given; the
                // default is 0.
                if (numberOfColumns == value)
                    return;

                numberOfColumns = value;
                NotifyOfPropertyChange("NumberOfColumns");
            }
        }

        bool separateLanguageColumns;
        [DatabaseField, JsonProperty("SLC"), FieldToken("Field_SeparateLanguageColumns")]
        public bool SeparateLanguageColumns
        {
            get { return separateLanguageColumns; }
            set
            {
                if (separateLanguageColumns == value)
                    return;

                separateLanguageColumns = value;
                NotifyOfPropertyChange("SeparateLanguageColumns");
            }
        }

        string level1;
        [DatabaseField, JsonProperty("Lvl1"), FieldToken("Field_Level1")]
        public string Level1
        {
            get { return level1; }
            set
            {
                if (string.Equals(level1, value, StringComparison.Ordinal))
                    return;

                level1 = value;
                NotifyOfPropertyChange("Level1");
            }
        }

        bool level1Ascending;
        /// <summary>
        /// Level1Ascending and Level2Ascending share the same FieldToken but keep separate JSON
        /// keys, so they are stored independently.
        /// </summary>
        [DatabaseField, JsonProperty("Lvl1Asc"), FieldToken("Field_Ascending")]
        public bool Level1Ascending
        {
            get { return level1Ascending; }
            set
            {
                if (level1Ascending == value)
                    return;

                level1Ascending = value;
                NotifyOfPropertyChange("Level1Ascending");
            }
        }

        string level2;
        [DatabaseField, JsonProperty("Lvl2"), FieldToken("Field_Level2")]
        public string Level2
        {
            get { return level2; }
            set
            {
                if (string.Equals(level2, value, StringComparison.Ordinal))
                    return;

                level2 = value;
                NotifyOfPropertyChange("Level2");
            }
        }

        bool level2Ascending;
        [DatabaseField, JsonProperty("Lvl2Asc"), FieldToken("Field_Ascending")]
        public bool Level2Ascending
        {
            get { return level2Ascending; }
            set
            {
                if (level2Ascending == value)
                    return;

                level2Ascending = value;
                NotifyOfPropertyChange("Level2Ascending");
            }
        }

        string useFontFrom;
        [DatabaseField, JsonProperty("UFF"), FieldToken("Field_UseFontFrom")]
        public string UseFontFrom
        {
            get { return useFontFrom; }
            set
            {
                if (string.Equals(useFontFrom, value, StringComparison.Ordinal))
                    return;

                useFontFrom = value;
                NotifyOfPropertyChange("UseFontFrom");
            }
        }

        string fontName;
        [DatabaseField, JsonProperty("FN"), FieldToken("Field_Font")]
        public string FontName
        {
            get { return fontName; }
            set
            {
                if (string.Equals(fontName, value, StringComparison.Ordinal))
                    return;

                // Font and LabelStyle are both derived from FontName, so they are notified here as
                // well as FontName itself.
                fontName = value;

                NotifyOfPropertyChange("Font");
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("FontName");
            }
        }

        [JsonIgnore]
        public NorrorelFont Font
        {
            // A new NorrorelFont is built from the current FontName on every read, so changes made
            // to a returned instance are not kept.
            get { return new NorrorelFont(FontName); }
            set
            {
                // Font is rebuilt from FontName on every get, so this compares a fresh instance
                // with the incoming value and relies on NorrorelFont equality rather than reference
                // identity.
                if (Equals(Font, value))
                    return;

                // A null value clears FontName, and LabelStyle then falls back to the default
                // style. FontName's setter already raises Font and LabelStyle, so the two calls
                // below raise them a second time.
                FontName = value?.FontName;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("Font");
            }
        }

        string fontColorName;
        [DatabaseField, JsonProperty("FCN"), FieldToken("Field_FontColor")]
        public string FontColorName
        {
            get { return fontColorName; }
            set
            {
                if (string.Equals(fontColorName, value, StringComparison.Ordinal))
                    return;

                fontColorName = value;

                NotifyOfPropertyChange("FontColor");
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("FontColorName");
            }
        }

        [JsonIgnore]
        public NorrorelColor FontColor
        {
            // Each read converts the stored hex value or name into a new NorrorelColor, so, like
            // Font, the returned instance is a copy.
            get { return NorrorelColor.FromHexValueOrName(FontColorName); }
            set
            {
                // Like Font, the getter builds a new colour from FontColorName each time, so the
                // early return depends on NorrorelColor equality.
                if (Equals(FontColor, value))
                    return;

                // Writing through FontColor stores the hex form. A colour name stored earlier is
                // therefore replaced by hex text, but only when the incoming colour compares
                // unequal and the early return above is not taken.
                FontColorName = value?.ToHexValue();
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("FontColor");
            }
        }

        int fontSize;
        [DatabaseField, JsonProperty("FS"), FieldToken("Field_FontSize")]
        public int FontSize
        {
            get { return fontSize; }
            set
            {
                // Any int is accepted; no bounds are checked here, and the default is 0.
                if (fontSize == value)
                    return;

                fontSize = value;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("FontSize");
            }
        }

        /// <summary>
        /// The style flags default to false and, like the other font fields, affect LabelStyle only
        /// when FontName is set.
        /// </summary>
        bool isBold = false;
        [DatabaseField, JsonProperty("B"), FieldToken("Field_Bold")]
        public bool IsBold
        {
            get { return isBold; }
            set
            {
                if (isBold == value)
                    return;

                isBold = value;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("IsBold");
            }
        }

        bool isUnderline = false;
        [DatabaseField, JsonProperty("U"), FieldToken("Field_Underline")]
        public bool IsUnderline
        {
            get { return isUnderline; }
            set
            {
                if (isUnderline == value)
                    return;

                isUnderline = value;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("IsUnderline");
            }
        }

        bool isItalic = false;
        [DatabaseField, JsonProperty("I"), FieldToken("Field_Italic")]
        public bool IsItalic
        {
            get { return isItalic; }
            set
            {
                if (isItalic == value)
                    return;

                isItalic = value;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("IsItalic");
            }
        }

        [JsonIgnore]
        public LabelStyle LabelStyle
        {
            get
            {
                // Only FontName decides the fallback. When it is null, FontSize, colour and the
                // bold, underline and italic flags are all ignored, even if set. An empty string
                // is not null and still builds a custom style.
                if (FontName == null)
                    return Labels.LabelStyle.DefaultStyle;

                // A custom style always gets a transparent background, because no stored property
                // here supplies a background colour.
                return new LabelStyle(Font, FontSize, FontColor, NorrorelColor.Transparent, IsBold, IsUnderline, IsItalic);
            }
        }
        #endregion

        /// <inheritdoc />
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            // A new empty collection is returned for any blobFieldName, so these settings never
            // report custom blob references.
            return new EntityBlobReferenceCollection();
        }
        
        /// <inheritdoc />
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // This never returns a count: every call throws a NorrorelException with the Database
            // code, so callers that remove references must handle it.
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on LayoutSettingsPackaging");
        }
    }

}
