/*
 * Holds the settings for a GHS layout component on a label and raises change notifications
 * whenever one of them changes. The settings cover which statement groups to show, the format,
 * delimiters, column count and header visibility, nine column-order records, and two parallel sets
 * of font settings, one for the body and one for the header. Each setter returns early on an equal
 * value; otherwise it writes the private field and notifies for the property and for any computed
 * property built from it, such as Font, FontColor or LabelStyle. Those computed properties store
 * nothing: each read rebuilds them from the stored strings and numbers. GetCustomBlobReferences
 * turns the TextId values found in the column-order records into one reference collection, and
 * RemoveCustomBlobReference throws on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;

using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels
{
    /// <summary>
    /// Stored fields carry DatabaseField and a JsonProperty key, which is often shorter than the
    /// property name. The JsonIgnore properties are derived views over those fields and are never
    /// written.
    /// </summary>
    public class LayoutSettingsGhs : BlobObject, ILayoutComponentSettings, IHasCustomBlobReferences, IHasFontSettings
    {

        /// <summary>
        /// Collects every TextId set on the nine column-order records into one reference collection
        /// under blobFieldName. For example, if CasNumberColumnOrder and HStateColumnOrder both
        /// carry TextId 7 and PercentColumnOrder carries 12, the set ends as {7, 12} and one
        /// collection holding both ids is merged in. If no record has a TextId, the method returns
        /// an empty collection.
        /// </summary>
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var result = new EntityBlobReferenceCollection();
            // A HashSet removes duplicates, so two columns that point at the same text add a
            // single id.
            var selectIds = new HashSet<int>();

            // The null-conditional guards against a column-order property that a setter has set to
            // null. A record without a TextId adds nothing.
            if (CasNumberColumnOrder?.TextId != null)
                selectIds.Add(CasNumberColumnOrder.TextId.Value);
            if (GhsDescriptionColumnOrder?.TextId != null)
                selectIds.Add(GhsDescriptionColumnOrder.TextId.Value);
            if (EgNumberColumnOrder?.TextId != null)
                selectIds.Add(EgNumberColumnOrder.TextId.Value);
            if (EuIdNumberColumnOrder?.TextId != null)
                selectIds.Add(EuIdNumberColumnOrder.TextId.Value);
            if (HStateColumnOrder?.TextId != null)
                selectIds.Add(HStateColumnOrder.TextId.Value);
            if (PStateColumnOrder?.TextId != null)
                selectIds.Add(PStateColumnOrder.TextId.Value);
            if (EuhStateColumnOrder?.TextId != null)
                selectIds.Add(EuhStateColumnOrder.TextId.Value);
            if (PercentColumnOrder?.TextId != null)
                selectIds.Add(PercentColumnOrder.TextId.Value);
            if (SignalWordColumnOrder?.TextId != null)
                selectIds.Add(SignalWordColumnOrder.TextId.Value);
            

            // With no ids, nothing is merged and the freshly created empty collection is returned
            // as is.
            if (selectIds.Any())
            {
                // Every collected id goes into one collection tied to blobFieldName, the Library
                // domain type and the SetToNoneOnParentDelete delete action.
                result.Merge(new EntityBlobReferenceCollection(blobFieldName,
                        BestmixDomainType.Library, selectIds,
                            NorrorelForeignKeyDeleteAction.SetToNoneOnParentDelete));
            }

            return result;
        }



        /// <summary>
        /// Throws a NorrorelException with the Database code whatever domainType and id are passed,
        /// so no reference is ever removed here. Callers must expect the exception.
        /// </summary>
        public int RemoveCustomBlobReference(Norrorel.Framework.NorrorelEnums.NorrorelDomainType domainType, int id)
        {
            throw new NorrorelException(NorrorelExceptionCode.Database,
                "Cannot remove a blocking relation on LayoutSettingsGhs");
        }

        /// <summary>
        /// Looked up by name on every read from GhsLayoutComponentTypeName and not serialized. The
        /// string property is the only stored form.
        /// </summary>
        [JsonIgnore] public BestmixGhsLayoutComponentType GhsLayoutComponentType => BestmixGhsLayoutComponentType.GetByName(GhsLayoutComponentTypeName);


        /// <summary>
        /// Besides its own change, the setter notifies GhsLayoutComponentType, because that
        /// property is computed from this string.
        /// </summary>
        [DatabaseField][JsonProperty("TPN")][EnumNameField(nameof(GhsLayoutComponentType))]
        public string GhsLayoutComponentTypeName
        {
            get { return _ghsLayoutComponentTypeName; }
            set
            {
                // The comparison is ordinal, so a value that differs only in letter case counts as
                // a change and raises notifications.
                if (string.Equals(_ghsLayoutComponentTypeName, value, StringComparison.Ordinal)) return;

                _ghsLayoutComponentTypeName = value;
                NotifyOfPropertyChange(nameof(GhsLayoutComponentType));
                NotifyOfPropertyChange(nameof(GhsLayoutComponentTypeName));
            }
        }

        /// <summary>
        /// HStatements, PStatements and EUHStatements are independent flags with short JSON keys.
        /// Their setters notify only for themselves.
        /// </summary>
        [DatabaseField][JsonProperty("HST")]
        public bool HStatements
        {
            get { return _hStatements; }
            set
            {
                if (_hStatements == value) return;

                _hStatements = value;
                NotifyOfPropertyChange(nameof(HStatements));
            }
        }

        [DatabaseField][JsonProperty("PST")]
        public bool PStatements
        {
            get { return _pStatements; }
            set
            {
                if (_pStatements == value) return;

                _pStatements = value;
                NotifyOfPropertyChange(nameof(PStatements));
            }
        }

        [DatabaseField][JsonProperty("EUHST")]
        public bool EUHStatements
        {
            get { return _euhStatements; }
            set
            {
                if (_euhStatements == value) return;

                _euhStatements = value;
                NotifyOfPropertyChange(nameof(EUHStatements));
            }
        }


        /// <summary>
        /// Changing Format also notifies FormatDisplayValue, since that value is looked up from
        /// Format on each read.
        /// </summary>
        [DatabaseField]
        [JsonProperty("Format")] [FieldToken("Field_Format")]
        public string Format
        {
            get { return _format; }
            set
            {
                if (string.Equals(_format, value, StringComparison.Ordinal)) return;

                _format = value;
                NotifyOfPropertyChange(nameof(FormatDisplayValue));
                NotifyOfPropertyChange(nameof(Format));
            }
        }

        /// <summary>
        /// Read-only property that contains the display value for <see cref="Format"/>
        /// </summary>
        [JsonIgnore]
        public string FormatDisplayValue => LayoutComponentFormat.GetByName(Format)?.DisplayValue;

       

        /// <summary>
        /// A plain flag, with no computed property depending on it.
        /// </summary>
        [DatabaseField]
        [JsonProperty("SSTC")] [FieldToken("Field_ShowStatementCodeText")]
        public bool ShowStatementCode
        {
            get { return _showStatementCode; }
            set
            {
                if (_showStatementCode == value) return;

                _showStatementCode = value;
                NotifyOfPropertyChange(nameof(ShowStatementCode));
            }
        }

        /// <summary>
        /// Delimiter and EndCharacter are plain strings compared ordinally. EndDelimiter, below, is
        /// a MultiLanguageText instead.
        /// </summary>
        [DatabaseField]
        [JsonProperty("Delimiter")] [FieldToken("Field_Delimiter")]
        public string Delimiter
        {
            get { return _delimiter; }
            set
            {
                if (string.Equals(_delimiter, value, StringComparison.Ordinal)) return;

                _delimiter = value;
                NotifyOfPropertyChange(nameof(Delimiter));
            }
        }

        [DatabaseField]
        [JsonProperty("EndDelimiter")] [FieldToken("Field_EndDelimiter")]
        public MultiLanguageText EndDelimiter
        {
            get { return _endDelimiter; }
            set
            {
                // Compared with the == operator, so whether a new MultiLanguageText with the same
                // content counts as a change depends on how that type defines ==.
                if (_endDelimiter == value) return;

                _endDelimiter = value;
                NotifyOfPropertyChange(nameof(EndDelimiter));
            }
        }

        [DatabaseField]
        [JsonProperty("EndCharacter")] [FieldToken("Field_EndCharacter")]
        public string EndCharacter
        {
            get { return _endCharacter; }
            set
            {
                if (string.Equals(_endCharacter, value, StringComparison.Ordinal)) return;

                _endCharacter = value;
                NotifyOfPropertyChange(nameof(EndCharacter));
            }
        }

        /// <summary>
        /// The value is stored as given and notifies only NumberOfColumns.
        /// </summary>
        [DatabaseField]
        [JsonProperty("NumberOfColumns")] [FieldToken("Field_NumberOfColumns")]
        public int NumberOfColumns
        {
            get { return _numberOfColumns; }
            set
            {
                if (_numberOfColumns == value) return;

                _numberOfColumns = value;
                NotifyOfPropertyChange(nameof(NumberOfColumns));
            }
        }

        [DatabaseField]
        [JsonProperty("SeparateLanguageColumns")] [FieldToken("Field_SeparateLanguageColumns")]
        public bool SeparateLanguageColumns
        {
            get { return _separateLanguageColumns; }
            set
            {
                if (_separateLanguageColumns == value) return;

                _separateLanguageColumns = value;
                NotifyOfPropertyChange(nameof(SeparateLanguageColumns));
            }
        }

        [DatabaseField]
        [JsonProperty("ShowHeader")] [FieldToken("Field_ShowHeader")]
        public bool ShowHeader
        {
            get { return _showHeader; }
            set
            {
                if (_showHeader == value) return;

                _showHeader = value;
                NotifyOfPropertyChange(nameof(ShowHeader));
            }
        }

        /// <summary>
        /// The static object.Equals first handles null on either side and then calls the record's
        /// own Equals. Whether a different instance with the same content is skipped therefore
        /// depends on GhsLayoutComponentColumnOrder. The field starts as a new instance, not null.
        /// </summary>
        [DatabaseField][JsonProperty("CasNumberColumnOrder")]
        public GhsLayoutComponentColumnOrder CasNumberColumnOrder
        {
            get { return _casNumberColumnOrder; }
            set
            {
                if (Equals(_casNumberColumnOrder, value)) return;

                _casNumberColumnOrder = value;
                NotifyOfPropertyChange(nameof(CasNumberColumnOrder));
            }
        }

        /// <summary>
        /// This setter and the column-order setters that follow repeat the CasNumberColumnOrder
        /// pattern. Each record's TextId is read by GetCustomBlobReferences.
        /// </summary>
        [DatabaseField] [JsonProperty("GhsDescriptionColumnOrder")]
        public GhsLayoutComponentColumnOrder GhsDescriptionColumnOrder
        {
            get { return _ghsDescriptionColumnOrder; }
            set
            {
                if (Equals(_ghsDescriptionColumnOrder, value)) return;

                _ghsDescriptionColumnOrder = value;
                NotifyOfPropertyChange(nameof(GhsDescriptionColumnOrder));
            }
        }

        [DatabaseField] [JsonProperty("EgNumberColumnOrder")]
        public GhsLayoutComponentColumnOrder EgNumberColumnOrder
        {
            get { return _egNumberColumnOrder; }
            set
            {
                if (Equals(_egNumberColumnOrder, value)) return;

                _egNumberColumnOrder = value;
                NotifyOfPropertyChange(nameof(EgNumberColumnOrder));
            }
        }

        /// <summary>
        /// The JSON key is the literal string in the attribute, which differs in letter case from
        /// the property name. Changing either one alters which key is read and written.
        /// </summary>
        [DatabaseField] [JsonProperty("EuIdNUmberColumnOrder")]
        public GhsLayoutComponentColumnOrder EuIdNumberColumnOrder
        {
            get { return _euIdNumberColumnOrder; }
            set
            {
                if (Equals(_euIdNumberColumnOrder, value)) return;

                _euIdNumberColumnOrder = value;
                NotifyOfPropertyChange(nameof(EuIdNumberColumnOrder));
            }
        }

        [DatabaseField] [JsonProperty("HStateColumnOrder")]
        public GhsLayoutComponentColumnOrder HStateColumnOrder
        {
            get { return _hStateColumnOrder; }
            set
            {
                if (Equals(_hStateColumnOrder, value)) return;

                _hStateColumnOrder = value;
                NotifyOfPropertyChange(nameof(HStateColumnOrder));
            }
        }

        [DatabaseField] [JsonProperty("PStateColumnOrder")]
        public GhsLayoutComponentColumnOrder PStateColumnOrder
        {
            get { return _pStateColumnOrder; }
            set
            {
                if (Equals(_pStateColumnOrder, value)) return;

                _pStateColumnOrder = value;
                NotifyOfPropertyChange(nameof(PStateColumnOrder));
            }
        }

        [DatabaseField] [JsonProperty("EuhStateColumnOrder")]
        public GhsLayoutComponentColumnOrder EuhStateColumnOrder
        {
            get { return _euhStateColumnOrder; }
            set
            {
                if (Equals(_euhStateColumnOrder, value)) return;

                _euhStateColumnOrder = value;
                NotifyOfPropertyChange(nameof(EuhStateColumnOrder));
            }
        }

        [DatabaseField] [JsonProperty("PercentColumnOrder")]
        public GhsLayoutComponentColumnOrder PercentColumnOrder
        {
            get { return _percentColumnOrder; }
            set
            {
                if (Equals(_percentColumnOrder, value)) return;

                _percentColumnOrder = value;
                NotifyOfPropertyChange(nameof(PercentColumnOrder));
            }
        }

        [DatabaseField] [JsonProperty("SignalWordColumnOrder")]
        public GhsLayoutComponentColumnOrder SignalWordColumnOrder
        {
            get { return _signalWordColumnOrder; }
            set
            {
                if (Equals(_signalWordColumnOrder, value)) return;

                _signalWordColumnOrder = value;
                NotifyOfPropertyChange(nameof(SignalWordColumnOrder));
            }
        }
        

        /// <summary>
        /// A plain string stored on its own. It does not feed LabelStyle or any other computed
        /// property here.
        /// </summary>
        [DatabaseField]
        [JsonProperty("UseFontFrom")] [FieldToken("Field_UseFontFrom")]
        public string UseFontFrom
        {
            get { return _useFontFrom; }
            set
            {
                if (string.Equals(_useFontFrom, value, StringComparison.Ordinal)) return;

                _useFontFrom = value;
                NotifyOfPropertyChange(nameof(UseFontFrom));
            }
        }



        /// <summary>
        /// Besides its own change, the setter notifies Font and LabelStyle, because both are
        /// rebuilt from FontName on read.
        /// </summary>
        [DatabaseField] [JsonProperty("FontName")] [FieldToken("Field_Font")] public string FontName
        {
            get { return _fontName; }
            set
            {
                if (string.Equals(_fontName, value, StringComparison.Ordinal)) return;

                _fontName = value;
                NotifyOfPropertyChange(nameof(Font));
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontName));
            }
        }

        /// <summary>
        /// Builds a new NorrorelFont from FontName on every read. Code that needs a stable instance
        /// should store the value it reads.
        /// </summary>
        [JsonIgnore] public NorrorelFont Font
        {
            get { return new NorrorelFont(FontName); }
            set
            {
                // Compares against a newly built font, so this check relies on NorrorelFont value
                // equality rather than on reference identity.
                if (Equals(Font, value)) return;

                // Assigning null stores a null FontName. The FontName setter already notifies
                // Font, LabelStyle and FontName, so listeners receive LabelStyle and Font twice
                // for one change through this property.
                FontName = value?.FontName;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(Font));
            }
        }



        [DatabaseField] [JsonProperty("FontColorName")] [FieldToken("Field_FontColor")] public string FontColorName
        {
            get { return _fontColorName; }
            set
            {
                if (string.Equals(_fontColorName, value, StringComparison.Ordinal)) return;

                _fontColorName = value;
                NotifyOfPropertyChange(nameof(FontColor));
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontColorName));
            }
        }

        [JsonIgnore]
        public NorrorelColor FontColor
        {
            // Parsed from FontColorName on every read, so each read returns a new NorrorelColor.
            get { return NorrorelColor.FromHexValueOrName(FontColorName); }
            set
            {
                // A freshly parsed color is compared with value, so an equal color given in
                // another spelling is skipped without a write.
                if (Equals(FontColor, value)) return;

                // A different color set here is stored in hex form, even if FontColorName held a
                // name before. Null stores a null name. The FontColorName setter has already
                // raised FontColor and LabelStyle notifications, so these lines repeat them.
                FontColorName = value?.ToHexValue();
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontColor));
            }
        }

        /// <summary>
        /// FontSize, IsBold, IsUnderline and IsItalic are stored directly and notify LabelStyle,
        /// because LabelStyle reads each of them.
        /// </summary>
        [DatabaseField][JsonProperty("FontSize")]
        [FieldToken("Field_FontSize")]
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (_fontSize == value) return;

                _fontSize = value;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(FontSize));
            }
        }



        [DatabaseField][JsonProperty("IsBold")][FieldToken("Field_Bold")]
        public bool IsBold
        {
            get { return _isBold; }
            set
            {
                if (_isBold == value) return;

                _isBold = value;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(IsBold));
            }
        }

        [DatabaseField][JsonProperty("IsUnderline")][FieldToken("Field_Underline")]
        public bool IsUnderline
        {
            get { return _isUnderline; }
            set
            {
                if (_isUnderline == value) return;

                _isUnderline = value;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(IsUnderline));
            }
        }

        [DatabaseField][JsonProperty("IsItalic")][FieldToken("Field_Italic")]
        public bool IsItalic
        {
            get { return _isItalic; }
            set
            {
                if (_isItalic == value) return;

                _isItalic = value;
                NotifyOfPropertyChange(nameof(LabelStyle));
                NotifyOfPropertyChange(nameof(IsItalic));
            }
        }



        /// <summary>
        /// Built anew on each read from Font, FontSize, FontColor and the three style flags, with a
        /// transparent background. Reading it twice gives two separate instances.
        /// </summary>
        [JsonIgnore]
        public LabelStyle LabelStyle => new LabelStyle(Font, FontSize, FontColor, NorrorelColor.Transparent, IsBold,  IsUnderline, IsItalic);




        /// <summary>
        /// The header settings mirror the body font settings field for field and feed
        /// HeaderLabelStyle instead of LabelStyle. They reuse the same FieldToken names as the body
        /// properties.
        /// </summary>
        [DatabaseField][JsonProperty("HeaderFontName")][FieldToken("Field_Font")]
        public string HeaderFontName
        {
            get { return _headerFontName; }
            set
            {
                if (string.Equals(_headerFontName, value, StringComparison.Ordinal)) return;

                _headerFontName = value;
                NotifyOfPropertyChange(nameof(HeaderFont));
                NotifyOfPropertyChange(nameof(HeaderLabelStyle));
                NotifyOfPropertyChange(nameof(HeaderFontName));
            }
        }

        [JsonIgnore]
        public NorrorelFont HeaderFont
        {
            // Rebuilt from HeaderFontName on every read, like Font.
            get { return new NorrorelFont(HeaderFontName); }
            set
            {
                if (Equals(HeaderFont, value)) return;

                // Same flow as the Font setter: HeaderFontName notifies the derived header
                // properties, and these lines raise HeaderLabelStyle and HeaderFont again.
                HeaderFontName = value?.FontName;
                NotifyOfPropertyChange(nameof(HeaderLabelStyle));
                NotifyOfPropertyChange(nameof(HeaderFont));
            }
        }

        [DatabaseField] [JsonProperty("HeaderFontColorName")] [FieldToken("Field_FontColor")]
        public string HeaderFontColorName
        {
            get { return _headerFontColorName; }
            set
            {
                if (string.Equals(_headerFontColorName, value, StringComparison.Ordinal)) return;

                _headerFontColorName = value;
                NotifyOfPropertyChange(nameof(HeaderFontColor));
                NotifyOfPropertyChange(nameof(HeaderLabelStyle));
                NotifyOfPropertyChange(nameof(HeaderFontColorName));
            }
        }

        [JsonIgnore]
        public NorrorelColor HeaderFontColor
        {
            // Parsed from HeaderFontColorName on each read, like FontColor.
            get { return NorrorelColor.FromHexValueOrName(HeaderFontColorName); }
            set
            {
                if (Equals(HeaderFontColor, value)) return;

                // Stores the hex form of the color, or null. The HeaderFontColorName setter raises
                // the derived notifications first, and these lines repeat two of them.
                HeaderFontColorName = value?.ToHexValue();
                NotifyOfPropertyChange(nameof(HeaderLabelStyle));
                NotifyOfPropertyChange(nameof(HeaderFontColor));
            }
        }

        /// <summary>
        /// Header size and style flags notify HeaderLabelStyle, since it reads them.
        /// </summary>
        [DatabaseField]
        [JsonProperty("HeaderFontSize")]
        [FieldToken("Field_FontSize")]
        public int HeaderFontSize
        {
            get { return _headerFontSize; }
            set
            {
                if (_headerFontSize == value) return;

                _headerFontSize = value;
                NotifyOfPropertyChange(nameof(HeaderLabelStyle));
                NotifyOfPropertyChange(nameof(HeaderFontSize));
            }
        }

        [DatabaseField]
        [JsonProperty("HeaderIsBold")]
        [FieldToken("Field_Bold")]
        public bool HeaderIsBold
        {
            get { return _headerIsBold; }
            set
            {
                if (_headerIsBold == value) return;

                _headerIsBold = value;
                NotifyOfPropertyChange(nameof(HeaderLabelStyle));
                NotifyOfPropertyChange(nameof(HeaderIsBold));
            }
        }

        [DatabaseField]
        [JsonProperty("HeaderIsUnderline")]
        [FieldToken("Field_Underline")]
        public bool HeaderIsUnderline
        {
            get { return _headerIsUnderline; }
            set
            {
                if (_headerIsUnderline == value) return;

                _headerIsUnderline = value;
                NotifyOfPropertyChange(nameof(HeaderLabelStyle));
                NotifyOfPropertyChange(nameof(HeaderIsUnderline));
            }
        }

        [DatabaseField]
        [JsonProperty("HeaderIsItalic")]
        [FieldToken("Field_Italic")]
        public bool HeaderIsItalic
        {
            get { return _headerIsItalic; }
            set
            {
                if (_headerIsItalic == value) return;

                _headerIsItalic = value;
                NotifyOfPropertyChange(nameof(HeaderLabelStyle));
                NotifyOfPropertyChange(nameof(HeaderIsItalic));
            }
        }



        /// <summary>
        /// Assembled from the header font, size, color and flags on each read, with the same
        /// transparent background as LabelStyle.
        /// </summary>
        [JsonIgnore]
        public LabelStyle HeaderLabelStyle => new LabelStyle(
            HeaderFont,
            HeaderFontSize,
            HeaderFontColor,
            NorrorelColor.Transparent,
            HeaderIsBold,
            HeaderIsUnderline,
            HeaderIsItalic
        );


        /// <summary>
        /// Backing fields for the stored properties. Only the properties' setters write them, so
        /// every change passes through the equality check and notifications.
        /// </summary>
        string _ghsLayoutComponentTypeName;
        bool _hStatements;
        bool _pStatements;
        bool _euhStatements;
        string _format;
        bool _showStatementCode;
        string _delimiter;
        MultiLanguageText _endDelimiter;
        string _endCharacter;
        int _numberOfColumns;
        bool _separateLanguageColumns;
        bool _showHeader;
        /// <summary>
        /// The column-order fields start as new instances, so GetCustomBlobReferences and other
        /// readers see non-null records unless a setter later assigns null.
        /// </summary>
        GhsLayoutComponentColumnOrder _casNumberColumnOrder=new GhsLayoutComponentColumnOrder();
        GhsLayoutComponentColumnOrder _ghsDescriptionColumnOrder=new GhsLayoutComponentColumnOrder();
        GhsLayoutComponentColumnOrder _egNumberColumnOrder=new GhsLayoutComponentColumnOrder();
        GhsLayoutComponentColumnOrder _euIdNumberColumnOrder=new GhsLayoutComponentColumnOrder();
        GhsLayoutComponentColumnOrder _hStateColumnOrder=new GhsLayoutComponentColumnOrder();
        GhsLayoutComponentColumnOrder _pStateColumnOrder=new GhsLayoutComponentColumnOrder();
        GhsLayoutComponentColumnOrder _euhStateColumnOrder=new GhsLayoutComponentColumnOrder();
        GhsLayoutComponentColumnOrder _percentColumnOrder=new GhsLayoutComponentColumnOrder();
        GhsLayoutComponentColumnOrder _signalWordColumnOrder=new GhsLayoutComponentColumnOrder();
        
        /// <summary>
        /// Body font state. The computed Font, FontColor and LabelStyle read these fields through
        /// their properties.
        /// </summary>
        string _useFontFrom;
        string _fontName;
        string _fontColorName;
        int _fontSize;
        bool _isBold;
        bool _isUnderline;
        bool _isItalic;

        /// <summary>
        /// Header font state, read by HeaderFont, HeaderFontColor and HeaderLabelStyle.
        /// </summary>
        string _headerFontName;
        string _headerFontColorName;
        int _headerFontSize;
        bool _headerIsBold;
        bool _headerIsUnderline;
        bool _headerIsItalic;

    }




}
