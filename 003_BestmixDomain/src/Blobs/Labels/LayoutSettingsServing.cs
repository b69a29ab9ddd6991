/*
 * Holds the persisted settings for a serving table on a label: header texts in several languages,
 * column placement objects, which values to show, the units used, how zero and empty values are
 * handled, and the font used. Each property carrying DatabaseField keeps its value in a private
 * field, with a setter that returns early when the value is unchanged and otherwise calls
 * NotifyOfPropertyChange. Computed properties (IsAnyColumnShown, Unit, AnalysisVolumeUnit, Font,
 * FontColor, LabelStyle, ValueSelectionEnums) are rebuilt on every read from the stored fields.
 * For that reason, setters of the fields they depend on also notify the computed names. The class
 * also reports UnitId as a blob reference and refuses every request to remove a reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels
{
    /// <summary>
    /// Implements ILayoutComponentSettings, IHasCustomBlobReferences and IHasFontSettings. The
    /// reference methods are at the end of the class, and the font members sit in the block that
    /// begins at FontName.
    /// </summary>
    public class LayoutSettingsServing : BlobObject, ILayoutComponentSettings, IHasCustomBlobReferences, IHasFontSettings
    {
        /// <summary>
        /// Is true when at least one of the description, value, unit or RI columns has Show set.
        /// The guaranteed minimum, guaranteed maximum and spacer columns are not checked. If any of
        /// the four column order properties has been set to null, reading this throws
        /// NullReferenceException.
        /// </summary>
        [JsonIgnore]
        public bool IsAnyColumnShown => DescriptionColumnOrder.Show || ValueColumnOrder.Show || UnitColumnOrder.Show || RiColumnOrder.Show;

        /// <summary>
        /// Unlike the header texts, the plain string settings start as null because their fields
        /// have no initializer.
        /// </summary>
        private string nutrientDescription;
        [DatabaseField()]
        [JsonProperty("NutrientDescription")]
        [FieldToken("Field_NutrientDescription")]
        public string NutrientDescription
        {
            get
            {
                return nutrientDescription;
            }
            set
            {
                // The comparison is ordinal and case-sensitive, so changing "abc" to "ABC" stores
                // the value and notifies, while null to null returns early. The other string
                // setters follow the same pattern.
                if (string.Equals(nutrientDescription, value, StringComparison.Ordinal))
                    return;
                nutrientDescription = value;
                NotifyOfPropertyChange("NutrientDescription");
            }
        }

        private string printGuaranteedAnalysis;
        [DatabaseField()]
        [JsonProperty("PrintGuaranteedAnalysis")]
        [FieldToken("Field_PrintGuaranteedAnalysis")]
        public string PrintGuaranteedAnalysis
        {
            get
            {
                return printGuaranteedAnalysis;
            }
            set
            {
                if (string.Equals(printGuaranteedAnalysis, value, StringComparison.Ordinal))
                    return;
                printGuaranteedAnalysis = value;
                NotifyOfPropertyChange("PrintGuaranteedAnalysis");
            }
        }

        /// <summary>
        /// This extra text and its maximum counterpart start as null, while every header text below
        /// starts as an empty MultiLanguageText instance.
        /// </summary>
        private MultiLanguageText minGuaranteedExtraText;
        [DatabaseField()]
        [JsonProperty("MinGuaranteedExtraText")]
        public MultiLanguageText MinGuaranteedExtraText
        {
            get
            {
                return minGuaranteedExtraText;
            }
            set
            {
                // The early return depends on how MultiLanguageText defines ==. Without an
                // overload this compares references, so a different instance with the same text is
                // still stored and notified.
                if (minGuaranteedExtraText == value)
                    return;
                minGuaranteedExtraText = value;
                NotifyOfPropertyChange("MinGuaranteedExtraText");
            }
        }

        private MultiLanguageText maxGuaranteedExtraText;
        [DatabaseField()]
        [JsonProperty("MaxGuaranteedExtraText")]
        public MultiLanguageText MaxGuaranteedExtraText
        {
            get
            {
                return maxGuaranteedExtraText;
            }
            set
            {
                if (maxGuaranteedExtraText == value)
                    return;
                maxGuaranteedExtraText = value;
                NotifyOfPropertyChange("MaxGuaranteedExtraText");
            }
        }

        private string servingHeader;
        [DatabaseField()]
        [JsonProperty("ServingHeader")]
        public string ServingHeader
        {
            get
            {
                return servingHeader;
            }
            set
            {
                if (string.Equals(servingHeader, value, StringComparison.Ordinal))
                    return;
                servingHeader = value;
                NotifyOfPropertyChange("ServingHeader");
            }
        }

        /// <summary>
        /// Is created at construction, so a freshly built object returns a non-null header. A
        /// setter can still replace it with null.
        /// </summary>
        private MultiLanguageText valueHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("ValueHeader")]
        public MultiLanguageText ValueHeader
        {
            get
            {
                return valueHeader;
            }
            set
            {
                if (valueHeader == value)
                    return;
                valueHeader = value;
                NotifyOfPropertyChange("ValueHeader");
            }
        }

        private MultiLanguageText minGuaranteedHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("MinGuaranteedHeader")]
        public MultiLanguageText MinGuaranteedHeader
        {
            get
            {
                return minGuaranteedHeader;
            }
            set
            {
                if (minGuaranteedHeader == value)
                    return;
                minGuaranteedHeader = value;
                NotifyOfPropertyChange("MinGuaranteedHeader");
            }
        }

        private MultiLanguageText maxGuaranteedHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("MaxGuaranteedHeader")]
        public MultiLanguageText MaxGuaranteedHeader
        {
            get
            {
                return maxGuaranteedHeader;
            }
            set
            {
                if (maxGuaranteedHeader == value)
                    return;
                maxGuaranteedHeader = value;
                NotifyOfPropertyChange("MaxGuaranteedHeader");
            }
        }

        private MultiLanguageText unitHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("UnitHeader")]
        public MultiLanguageText UnitHeader
        {
            get
            {
                return unitHeader;
            }
            set
            {
                if (unitHeader == value)
                    return;
                unitHeader = value;
                NotifyOfPropertyChange("UnitHeader");
            }
        }

        /// <summary>
        /// The JSON key is "RI" rather than the property name, so serialized data uses "RI" while
        /// the change notification uses "RiHeader".
        /// </summary>
        private MultiLanguageText riHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("RI")]
        public MultiLanguageText RiHeader
        {
            get
            {
                return riHeader;
            }
            set
            {
                if (riHeader == value)
                    return;
                riHeader = value;
                NotifyOfPropertyChange("RiHeader");
            }
        }

        private MultiLanguageText descriptionHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("DescriptionHeader")]
        public MultiLanguageText DescriptionHeader
        {
            get
            {
                return descriptionHeader;
            }
            set
            {
                if (descriptionHeader == value)
                    return;
                descriptionHeader = value;
                NotifyOfPropertyChange("DescriptionHeader");
            }
        }

        private MultiLanguageText onProductHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("OnProductHeader")]
        public MultiLanguageText OnProductHeader
        {
            get
            {
                return onProductHeader;
            }
            set
            {
                if (onProductHeader == value)
                    return;
                onProductHeader = value;
                NotifyOfPropertyChange("OnProductHeader");
            }
        }

        private MultiLanguageText servingOnProductHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("ServingOnProductHeader")]
        public MultiLanguageText ServingOnProductHeader
        {
            get
            {
                return servingOnProductHeader;
            }
            set
            {
                if (servingOnProductHeader == value)
                    return;
                servingOnProductHeader = value;
                NotifyOfPropertyChange("ServingOnProductHeader");
            }
        }

        private MultiLanguageText perServingHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("PerServingHeader")]
        public MultiLanguageText PerServingHeader
        {
            get
            {
                return perServingHeader;
            }
            set
            {
                if (perServingHeader == value)
                    return;
                perServingHeader = value;
                NotifyOfPropertyChange("PerServingHeader");
            }
        }

        private MultiLanguageText perServingWithoutDilutorHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("PerServingWithoutDilutorHeader")]
        public MultiLanguageText PerServingWithoutDilutorHeader
        {
            get
            {
                return perServingWithoutDilutorHeader;
            }
            set
            {
                if (perServingWithoutDilutorHeader == value)
                    return;
                perServingWithoutDilutorHeader = value;
                NotifyOfPropertyChange("PerServingWithoutDilutorHeader");
            }
        }

        private MultiLanguageText perDayHeader = new MultiLanguageText();
        [DatabaseField()]
        [JsonProperty("PerDayHeader")]
        public MultiLanguageText PerDayHeader
        {
            get
            {
                return perDayHeader;
            }
            set
            {
                if (perDayHeader == value)
                    return;
                perDayHeader = value;
                NotifyOfPropertyChange("PerDayHeader");
            }
        }

        /// <summary>
        /// Each column order field starts as its own new instance, so no two properties share one
        /// object.
        /// </summary>
        private LayoutComponentColumnOrder descriptionColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField()]
        [JsonProperty("DescriptionColumnOrder")]
        public LayoutComponentColumnOrder DescriptionColumnOrder
        {
            get
            {
                return descriptionColumnOrder;
            }
            set
            {
                // Uses the static object.Equals, which treats null as equal to null and otherwise
                // calls the virtual Equals of the stored column order.
                if (Equals(descriptionColumnOrder, value))
                    return;
                descriptionColumnOrder = value;
                // IsAnyColumnShown reads this property, so it is notified as well. Changing Show
                // inside the existing object in place does not pass through this setter and raises
                // neither notice from here.
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange("DescriptionColumnOrder");
            }
        }

        private LayoutComponentColumnOrder valueColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField()]
        [JsonProperty("ValueColumnOrder")]
        public LayoutComponentColumnOrder ValueColumnOrder
        {
            get
            {
                return valueColumnOrder;
            }
            set
            {
                if (Equals(valueColumnOrder, value))
                    return;
                valueColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange("ValueColumnOrder");
            }
        }

        /// <summary>
        /// This setter, like those of the guaranteed maximum and spacer columns, notifies only its
        /// own name, because IsAnyColumnShown does not read these columns.
        /// </summary>
        private LayoutComponentColumnOrder guaranteedMinimumColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField()]
        [JsonProperty("GuaranteedMinimumColumnOrder")]
        public LayoutComponentColumnOrder GuaranteedMinimumColumnOrder
        {
            get
            {
                return guaranteedMinimumColumnOrder;
            }
            set
            {
                if (Equals(guaranteedMinimumColumnOrder, value))
                    return;
                guaranteedMinimumColumnOrder = value;
                NotifyOfPropertyChange("GuaranteedMinimumColumnOrder");
            }
        }

        private LayoutComponentColumnOrder guaranteedMaximumColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField()]
        [JsonProperty("GuaranteedMaximumColumnOrder")]
        public LayoutComponentColumnOrder GuaranteedMaximumColumnOrder
        {
            get
            {
                return guaranteedMaximumColumnOrder;
            }
            set
            {
                if (Equals(guaranteedMaximumColumnOrder, value))
                    return;
                guaranteedMaximumColumnOrder = value;
                NotifyOfPropertyChange("GuaranteedMaximumColumnOrder");
            }
        }

        private LayoutComponentColumnOrder unitColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField()]
        [JsonProperty("UnitColumnOrder")]
        public LayoutComponentColumnOrder UnitColumnOrder
        {
            get
            {
                return unitColumnOrder;
            }
            set
            {
                if (Equals(unitColumnOrder, value))
                    return;
                unitColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange("UnitColumnOrder");
            }
        }

        private LayoutComponentColumnOrder riColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField()]
        [JsonProperty("RiColumnOrder")]
        public LayoutComponentColumnOrder RiColumnOrder
        {
            get
            {
                return riColumnOrder;
            }
            set
            {
                if (Equals(riColumnOrder, value))
                    return;
                riColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange("RiColumnOrder");
            }
        }

        /// <summary>
        /// Stored and notified like the other column orders but is not part of IsAnyColumnShown.
        /// </summary>
        private LayoutComponentColumnOrder spacerWidthColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField()]
        [JsonProperty("SpacerWidthColumnOrder")]
        public LayoutComponentColumnOrder SpacerWidthColumnOrder
        {
            get
            {
                return spacerWidthColumnOrder;
            }
            set
            {
                if (Equals(spacerWidthColumnOrder, value))
                    return;
                spacerWidthColumnOrder = value;
                NotifyOfPropertyChange("SpacerWidthColumnOrder");
            }
        }

        /// <summary>
        /// A typed view over ValueSelection with no field of its own. The stored data stays as a
        /// list of names, and this property converts in both directions.
        /// </summary>
        [JsonIgnore]
        public List<LayoutComponentServingValue> ValueSelectionEnums
        {
            get
            {
                // Builds a new list on every read by passing each stored name to
                // NorrorelEnum.GetByName. The result follows the order of ValueSelection, and
                // changes to the returned list are not written back.
                return ValueSelection.Select(NorrorelEnum.GetByName<LayoutComponentServingValue>).ToList();
            }
            set
            {
                // Compares value against the list the getter has just built. For List<T>, Equals
                // compares references, so the check only passes when both sides are the same list
                // instance.
                if (Equals(ValueSelectionEnums, value))
                    return;
                // Stores only each element's Name, through the ValueSelection setter, which also
                // notifies both names. A null value reaches Select, which throws
                // ArgumentNullException.
                ValueSelection = value.Select(x => x.Name).ToList();
                NotifyOfPropertyChange("ValueSelectionEnums");
            }
        }

        /// <summary>
        /// Holds the names that are persisted and serialized. Code that adds or removes names
        /// directly in this list bypasses both change notifications.
        /// </summary>
        private List<string> valueSelection = new List<string>();
        [DatabaseField()]
        [JsonProperty("ValueSelection")]
        public List<string> ValueSelection
        {
            get
            {
                return valueSelection;
            }
            set
            {
                // A reference comparison for List<string>. Assigning another list with the same
                // contents still counts as a change.
                if (Equals(valueSelection, value))
                    return;
                valueSelection = value;
                // Notifies ValueSelectionEnums first, because that view is computed from this
                // list.
                NotifyOfPropertyChange("ValueSelectionEnums");
                NotifyOfPropertyChange("ValueSelection");
            }
        }

        /// <summary>
        /// Defaults to 0. GetCustomBlobReferences reports this id even when it is still 0.
        /// </summary>
        private int unitId;
        [DatabaseField()]
        [JsonProperty("UnitId")]
        public int UnitId
        {
            get
            {
                return unitId;
            }
            set
            {
                if (unitId == value)
                    return;
                unitId = value;
                // Notifies Unit before UnitId, because Unit is looked up from this id.
                NotifyOfPropertyChange("Unit");
                NotifyOfPropertyChange("UnitId");
            }
        }

        /// <summary>
        /// Looked up through GetListObject on every read, with nothing cached in this class. It is
        /// not serialized, because UnitId carries the value.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Unit")]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

        /// <summary>
        /// Nullable, unlike UnitId. It is serialized under the short key "AVUId" and is not
        /// included in GetCustomBlobReferences.
        /// </summary>
        private int? analysisVolumeUnitId;
        [DatabaseField()]
        [JsonProperty("AVUId")]
        public int? AnalysisVolumeUnitId
        {
            get
            {
                return analysisVolumeUnitId;
            }
            set
            {
                // object.Equals boxes both nullable values, so null matches null and 5 matches 5
                // without an exception.
                if (Equals(analysisVolumeUnitId, value))
                    return;
                analysisVolumeUnitId = value;
                NotifyOfPropertyChange("AnalysisVolumeUnit");
                NotifyOfPropertyChange("AnalysisVolumeUnitId");
            }
        }

        /// <summary>
        /// Passes the nullable id straight to GetListObject, so what this returns when the id is
        /// null depends on that method.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_AnalysisVolumeUnit")]
        public ListUnit AnalysisVolumeUnit => GetListObject<ListUnit>(AnalysisVolumeUnitId, true);

        /// <summary>
        /// Serialized under the short key "COVB". Any stored JSON must keep that key to round-trip.
        /// </summary>
        private bool calculateOnVolumeBase;
        [DatabaseField()]
        [JsonProperty("COVB")]
        [FieldToken("Field_CalculateNutrientValuesOnVolumeBase")]
        public bool CalculateOnVolumeBase
        {
            get
            {
                return calculateOnVolumeBase;
            }
            set
            {
                if (calculateOnVolumeBase == value)
                    return;
                calculateOnVolumeBase = value;
                NotifyOfPropertyChange("CalculateOnVolumeBase");
            }
        }

        private bool showNutrientsWithValueZero;
        [DatabaseField()]
        [JsonProperty("ShowNutrientsWithValueZero")]
        [FieldToken("Field_ShowNutrientsWithValueZero")]
        public bool ShowNutrientsWithValueZero
        {
            get
            {
                return showNutrientsWithValueZero;
            }
            set
            {
                if (showNutrientsWithValueZero == value)
                    return;
                showNutrientsWithValueZero = value;
                NotifyOfPropertyChange("ShowNutrientsWithValueZero");
            }
        }

        /// <summary>
        /// Is separate from ShowNutrientsWithValueZero, so zero values and empty values can be
        /// shown or hidden independently.
        /// </summary>
        private bool showNutrientsWithEmptyValues;
        [DatabaseField()]
        [JsonProperty("ShowNutrientsWithEmptyValues")]
        [FieldToken("Field_ShowNutrientsWithEmptyValues")]
        public bool ShowNutrientsWithEmptyValues
        {
            get
            {
                return showNutrientsWithEmptyValues;
            }
            set
            {
                if (showNutrientsWithEmptyValues == value)
                    return;
                showNutrientsWithEmptyValues = value;
                NotifyOfPropertyChange("ShowNutrientsWithEmptyValues");
            }
        }

        /// <summary>
        /// A plain string with no default, so it is null until set.
        /// </summary>
        private string replaceEmptyValuesWith;
        [DatabaseField()]
        [JsonProperty("ReplaceEmptyValuesWith")]
        [FieldToken("Field_ReplaceEmptyValuesWith")]
        public string ReplaceEmptyValuesWith
        {
            get
            {
                return replaceEmptyValuesWith;
            }
            set
            {
                if (string.Equals(replaceEmptyValuesWith, value, StringComparison.Ordinal))
                    return;
                replaceEmptyValuesWith = value;
                NotifyOfPropertyChange("ReplaceEmptyValuesWith");
            }
        }

        /// <summary>
        /// Stored and notified only for itself. Unlike the font fields below it, it does not notify
        /// LabelStyle.
        /// </summary>
        private string useFontFrom;
        [DatabaseField()]
        [JsonProperty("UseFontFrom")]
        [FieldToken("Field_UseFontFrom")]
        public string UseFontFrom
        {
            get
            {
                return useFontFrom;
            }
            set
            {
                if (string.Equals(useFontFrom, value, StringComparison.Ordinal))
                    return;
                useFontFrom = value;
                NotifyOfPropertyChange("UseFontFrom");
            }
        }

        /// <summary>
        /// The persisted form of the font. Font and LabelStyle are both derived from it, and
        /// LabelStyle uses the default style while this is null.
        /// </summary>
        private string fontName;
        [DatabaseField()]
        [JsonProperty("FontName")]
        [FieldToken("Field_Font")]
        public string FontName
        {
            get
            {
                return fontName;
            }
            set
            {
                if (string.Equals(fontName, value, StringComparison.Ordinal))
                    return;
                fontName = value;
                // Notifies Font and LabelStyle before its own name, since both are computed from
                // this field on read.
                NotifyOfPropertyChange("Font");
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("FontName");
            }
        }

        /// <summary>
        /// Is not serialized and has no field, so FontName is the single source of truth for the
        /// font.
        /// </summary>
        [JsonIgnore]
        public NorrorelFont Font
        {
            get
            {
                // A new NorrorelFont is created on every read from the stored name, and the same
                // happens for a null name.
                return new NorrorelFont(FontName);
            }
            set
            {
                // The comparison is against a freshly built font, so it depends on NorrorelFont
                // equality. If that equality is by reference, the setter always proceeds.
                if (Equals(Font, value))
                    return;
                // Only the font's name is kept. A null value clears FontName, and through the
                // FontName setter that fires Font, LabelStyle and FontName before this setter
                // fires LabelStyle and Font again.
                FontName = value?.FontName;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("Font");
            }
        }

        /// <summary>
        /// Holds either a hex value or a color name, since the FontColor getter accepts both.
        /// </summary>
        private string fontColorName;
        [DatabaseField()]
        [JsonProperty("FontColorName")]
        [FieldToken("Field_FontColor")]
        public string FontColorName
        {
            get
            {
                return fontColorName;
            }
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

        /// <summary>
        /// Is not serialized and is rebuilt from FontColorName on each read, with no cached color
        /// object.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor FontColor
        {
            get
            {
                // FromHexValueOrName receives FontColorName unchanged, null included, so how an
                // unset color behaves is decided there.
                return NorrorelColor.FromHexValueOrName(FontColorName);
            }
            set
            {
                if (Equals(FontColor, value))
                    return;
                // Always writes the hex form. A color first stored by name becomes a hex string
                // once it is set through this property. A null value clears the name.
                FontColorName = value?.ToHexValue();
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("FontColor");
            }
        }

        /// <summary>
        /// A plain int that defaults to 0. No range is enforced here, and the value is passed to
        /// LabelStyle as it is.
        /// </summary>
        private int fontSize;
        [DatabaseField()]
        [JsonProperty("FontSize")]
        [FieldToken("Field_FontSize")]
        public int FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                if (fontSize == value)
                    return;
                fontSize = value;
                // Notifies LabelStyle before its own name, because LabelStyle reads FontSize on
                // each access. The bold, underline and italic setters do the same.
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("FontSize");
            }
        }

        private bool isBold;
        [DatabaseField()]
        [JsonProperty("IsBold")]
        [FieldToken("Field_Bold")]
        public bool IsBold
        {
            get
            {
                return isBold;
            }
            set
            {
                if (isBold == value)
                    return;
                isBold = value;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("IsBold");
            }
        }

        private bool isUnderline;
        [DatabaseField()]
        [JsonProperty("IsUnderline")]
        [FieldToken("Field_Underline")]
        public bool IsUnderline
        {
            get
            {
                return isUnderline;
            }
            set
            {
                if (isUnderline == value)
                    return;
                isUnderline = value;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("IsUnderline");
            }
        }

        private bool isItalic;
        [DatabaseField()]
        [JsonProperty("IsItalic")]
        [FieldToken("Field_Italic")]
        public bool IsItalic
        {
            get
            {
                return isItalic;
            }
            set
            {
                if (isItalic == value)
                    return;
                isItalic = value;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange("IsItalic");
            }
        }

        /// <summary>
        /// Has no setter and is not serialized. It is rebuilt on each read, which is why the font,
        /// color, size and style setters all notify this name.
        /// </summary>
        [JsonIgnore]
        public LabelStyle LabelStyle
        {
            get
            {
                // The presence of FontName decides the branch. When it is set, the style is built
                // from Font, FontSize, FontColor and the three flags, with a transparent
                // background and null as the last argument.
                if (FontName != null)
                    return new LabelStyle(Font, FontSize, FontColor, NorrorelColor.Transparent, IsBold, IsUnderline, IsItalic, null);
                // When FontName is null, FontSize, FontColor and the bold, underline and italic
                // flags are all ignored and the shared default style is returned.
                return LabelStyle.DefaultStyle;
            }
        }

        /// <summary>
        /// Builds a new collection on every call, so callers receive no shared state. blobFieldName
        /// is used only to label the single reference it contains.
        /// </summary>
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            EntityBlobReferenceCollection rc = new EntityBlobReferenceCollection();
            // Merges exactly one reference: the Unit domain type with UnitId as its only id and
            // the Cancel delete action. AnalysisVolumeUnitId is not added.
            rc.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Unit, new int[] { UnitId }, NorrorelForeignKeyDeleteAction.Cancel));
            return rc;
        }

        /// <summary>
        /// Both arguments are ignored, and no path returns a count.
        /// </summary>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Every call throws with the Database code, so a reference reported by
            // GetCustomBlobReferences cannot be removed through this object.
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on AllergensLayoutSettings");
        }
    }
}
