/*
 * Holds the persisted settings of one analysis table component on a label layout. These include
 * text formatting strings, nine column-order objects, a unit id and an optional nutrient id, a
 * volume-unit id and plain font attributes. Every setter returns early when the value is
 * unchanged; otherwise it stores the value and raises change notifications, including the names of
 * any computed properties that read it. The JSON-ignored properties (Nutrient, Unit,
 * AnalysisVolumeUnit, Font, FontColor, LabelStyle, IsAnyColumnShown) are rebuilt from the stored
 * fields on every read and are never kept. GetCustomBlobReferences reports the unit and a non-zero
 * nutrient as blocking references, and RemoveCustomBlobReference refuses every removal.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels
{
    /// <summary>
    /// Implements the component-settings, custom-reference and font-settings interfaces; the font
    /// members and the two reference methods below are what those interfaces draw on.
    /// </summary>
    public class LayoutSettingsAnalysis : BlobObject, ILayoutComponentSettings, IHasCustomBlobReferences, IHasFontSettings
    {
        /// <summary>
        /// Not stored: the nutrient is looked up from NutrientId on every read, which is why the
        /// NutrientId setter also raises "Nutrient".
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Nutrient")]
        public ListNutrient Nutrient
        {
            get { return GetListObject<ListNutrient>(NutrientId); }
        }

        [JsonIgnore]
        public bool IsAnyColumnShown
        {
            get
            {
                // Reads Show on seven of the nine column orders; GuaranteedMinimumColumnOrder and
                // GuaranteedMaximumColumnOrder are not counted, so their setters do not raise
                // IsAnyColumnShown. Each of the seven must be non-null here, since Show is read
                // directly on it.
                return DescriptionColumnOrder.Show ||
                       ValueColumnOrder.Show ||
                       UnitColumnOrder.Show ||
                       MinimumColumnOrder.Show ||
                       MaximumColumnOrder.Show ||
                       TargetColumnOrder.Show ||
                       EndProductValueColumnOrder.Show;
            }
        }

        /// <summary>
        /// Like most fields below, this one is written to the database and to JSON under the key in
        /// its JsonProperty, so renaming that key stops existing serialized data from mapping onto
        /// the property.
        /// </summary>
        private string format;
        [DatabaseField]
        [JsonProperty("Format")]
        [FieldToken("Field_Format")]
        public string Format
        {
            get { return format; }
            set
            {
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // "abc" to "ABC" counts as a change and raises a notification, while null to null
                // does not. Every string setter here follows the same pattern.
                if (string.Equals(format, value)) return;

                format = value;
                NotifyOfPropertyChange();
            }
        }

        private string delimiter;
        [DatabaseField]
        [JsonProperty("Delimiter")]
        [FieldToken("Field_Delimiter")]
        public string Delimiter
        {
            get { return delimiter; }
            set
            {
                if (string.Equals(delimiter, value)) return;

                delimiter = value;
                NotifyOfPropertyChange();
            }
        }

        private MultiLanguageText endDelimiter;
        [DatabaseField]
        [JsonProperty("EndDelimiter")]
        [FieldToken("Field_EndDelimiter")]
        public MultiLanguageText EndDelimiter
        {
            get { return endDelimiter; }
            set
            {
                // Uses == on MultiLanguageText, so whether a new instance with the same texts
                // counts as unchanged depends on that type's equality. Without an operator
                // overload, only the same reference is skipped.
                if (endDelimiter == value) return;

                endDelimiter = value;
                NotifyOfPropertyChange();
            }
        }

        private string endCharacter;
        [DatabaseField]
        [JsonProperty("EndCharacter")]
        [FieldToken("Field_EndCharacter")]
        public string EndCharacter
        {
            get { return endCharacter; }
            set
            {
                if (string.Equals(endCharacter, value)) return;

                endCharacter = value;
                NotifyOfPropertyChange();
            }
        }

        private string fieldOrder;
        [DatabaseField]
        [JsonProperty("FieldOrder")]
        [FieldToken("Field_FieldOrder")]
        public string FieldOrder
        {
            get { return fieldOrder; }
            set
            {
                if (string.Equals(fieldOrder, value)) return;

                fieldOrder = value;
                NotifyOfPropertyChange();
            }
        }

        private string nutrientDescription;
        [DatabaseField]
        [JsonProperty("NutrientDescription")]
        [FieldToken("Field_NutrientDescription")]
        public string NutrientDescription
        {
            get { return nutrientDescription; }
            set
            {
                if (string.Equals(nutrientDescription, value)) return;

                nutrientDescription = value;
                NotifyOfPropertyChange();
            }
        }

        private bool declareNutrientValues;
        [DatabaseField]
        [JsonProperty("DeclareNutrientValues")]
        [FieldToken("Field_DeclareNutrientValues")]
        public bool DeclareNutrientValues
        {
            get { return declareNutrientValues; }
            set
            {
                if (declareNutrientValues == value) return;

                declareNutrientValues = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Stored as given; no range check is made, so zero or negative counts reach whatever reads
        /// this value.
        /// </summary>
        private int numberOfColumns;
        [DatabaseField]
        [JsonProperty("NumberOfColumns")]
        [FieldToken("Field_NumberOfColumns")]
        public int NumberOfColumns
        {
            get { return numberOfColumns; }
            set
            {
                // The guard keeps repeated assignments of the same count from raising
                // notifications.
                if (numberOfColumns == value) return;
                numberOfColumns = value;
                NotifyOfPropertyChange();
            }
        }

        private bool separateLanguageColumns;
        [DatabaseField]
        [JsonProperty("SeparateLanguageColumns")]
        [FieldToken("Field_SeparateLanguageColumns")]
        public bool SeparateLanguageColumns
        {
            get { return separateLanguageColumns; }
            set
            {
                if (separateLanguageColumns == value) return;

                separateLanguageColumns = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Unlike most neighbouring settings, this one and the two extra-text fields below carry no
        /// FieldToken attribute.
        /// </summary>
        private bool useGuaranteedAnalysis;
        [DatabaseField]
        [JsonProperty("UseGuaranteedAnalysis")]
        public bool UseGuaranteedAnalysis
        {
            get { return useGuaranteedAnalysis; }
            set
            {
                if (useGuaranteedAnalysis == value) return;

                useGuaranteedAnalysis = value;
                NotifyOfPropertyChange();
            }
        }

        private string printGuaranteedAnalysis;
        [DatabaseField]
        [JsonProperty("PrintGuaranteedAnalysis")]
        [FieldToken("Field_PrintGuaranteedAnalysis")]
        public string PrintGuaranteedAnalysis
        {
            get { return printGuaranteedAnalysis; }
            set
            {
                if (string.Equals(printGuaranteedAnalysis, value)) return;

                printGuaranteedAnalysis = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Compared with == just like EndDelimiter, with the same dependence on MultiLanguageText
        /// equality.
        /// </summary>
        private MultiLanguageText minGuaranteedExtraText;
        [DatabaseField]
        [JsonProperty("MinGuaranteedExtraText")]
        public MultiLanguageText MinGuaranteedExtraText
        {
            get { return minGuaranteedExtraText; }
            set
            {
                if (minGuaranteedExtraText == value) return;

                minGuaranteedExtraText = value;
                NotifyOfPropertyChange();
            }
        }

        private MultiLanguageText maxGuaranteedExtraText;
        [DatabaseField]
        [JsonProperty("MaxGuaranteedExtraText")]
        public MultiLanguageText MaxGuaranteedExtraText
        {
            get { return maxGuaranteedExtraText; }
            set
            {
                if (maxGuaranteedExtraText == value) return;

                maxGuaranteedExtraText = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Starts as a fresh instance so that IsAnyColumnShown can read Show on a new object
        /// without first assigning a column order.
        /// </summary>
        private LayoutComponentColumnOrder descriptionColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("DescriptionColumnOrder")]
        public LayoutComponentColumnOrder DescriptionColumnOrder
        {
            get { return descriptionColumnOrder; }

            set
            {
                // object.Equals returns true for the same reference and otherwise defers to the
                // instance's Equals. Only replacing the instance raises notifications; flipping
                // Show on the instance already held goes unnoticed by this class.
                if (Equals(descriptionColumnOrder, value)) return;

                descriptionColumnOrder = value;
                // IsAnyColumnShown reads this column's Show, so listeners bound to it must be told
                // when the instance is swapped.
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange();
            }
        }

        private LayoutComponentColumnOrder valueColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("ValueColumnOrder")]
        public LayoutComponentColumnOrder ValueColumnOrder
        {
            get { return valueColumnOrder; }

            set
            {
                if (Equals(valueColumnOrder, value)) return;

                valueColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Not part of IsAnyColumnShown, so its setter raises only its own change.
        /// </summary>
        private LayoutComponentColumnOrder guaranteedMinimumColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("GuaranteedMinimumColumnOrder")]
        public LayoutComponentColumnOrder GuaranteedMinimumColumnOrder
        {
            get { return guaranteedMinimumColumnOrder; }

            set
            {
                if (Equals(guaranteedMinimumColumnOrder, value)) return;

                guaranteedMinimumColumnOrder = value;
                NotifyOfPropertyChange();
            }
        }

        private LayoutComponentColumnOrder guaranteedMaximumColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("GuaranteedMaximumColumnOrder")]
        public LayoutComponentColumnOrder GuaranteedMaximumColumnOrder
        {
            get { return guaranteedMaximumColumnOrder; }

            set
            {
                if (Equals(guaranteedMaximumColumnOrder, value)) return;

                guaranteedMaximumColumnOrder = value;
                NotifyOfPropertyChange();
            }
        }

        private LayoutComponentColumnOrder endProductValueColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("EndProductValueColumnOrder")]
        public LayoutComponentColumnOrder EndProductValueColumnOrder
        {
            get { return endProductValueColumnOrder; }

            set
            {
                if (Equals(endProductValueColumnOrder, value)) return;

                endProductValueColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange();
            }
        }

        private LayoutComponentColumnOrder minimumColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("MinimumColumnOrder")]
        public LayoutComponentColumnOrder MinimumColumnOrder
        {
            get { return minimumColumnOrder; }

            set
            {
                if (Equals(minimumColumnOrder, value)) return;

                minimumColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange();
            }
        }

        private LayoutComponentColumnOrder maximumColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("MaximumColumnOrder")]
        public LayoutComponentColumnOrder MaximumColumnOrder
        {
            get { return maximumColumnOrder; }

            set
            {
                if (Equals(maximumColumnOrder, value)) return;

                maximumColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange();
            }
        }

        private LayoutComponentColumnOrder targetColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("TargetColumnOrder")]
        public LayoutComponentColumnOrder TargetColumnOrder
        {
            get { return targetColumnOrder; }

            set
            {
                if (Equals(targetColumnOrder, value)) return;

                targetColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange();
            }
        }

        private LayoutComponentColumnOrder unitColumnOrder = new LayoutComponentColumnOrder();
        [DatabaseField]
        [JsonProperty("UnitColumnOrder")]
        public LayoutComponentColumnOrder UnitColumnOrder
        {
            get { return unitColumnOrder; }

            set
            {
                if (Equals(unitColumnOrder, value)) return;

                unitColumnOrder = value;
                NotifyOfPropertyChange("IsAnyColumnShown");
                NotifyOfPropertyChange();
            }
        }

        private string amounts;
        [DatabaseField]
        [JsonProperty("Amounts")]
        [FieldToken("Field_Amounts")]
        public string Amounts
        {
            get { return amounts; }
            set
            {
                if (string.Equals(amounts, value)) return;

                amounts = value;
                NotifyOfPropertyChange();
            }
        }

        private string nutrientBase;
        [DatabaseField]
        [JsonProperty("NutrientBase")]
        [FieldToken("Field_NutrientBase")]
        public string NutrientBase
        {
            get { return nutrientBase; }
            set
            {
                if (string.Equals(nutrientBase, value)) return;

                nutrientBase = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// A plain int, so a unit reference is always present. Zero is a possible value and is
        /// still reported by GetCustomBlobReferences.
        /// </summary>
        private int unitId;
        [DatabaseField]
        [JsonProperty("UnitId")]
        public int UnitId
        {
            get { return unitId; }
            set
            {
                if (unitId == value) return;

                unitId = value;
                // Unit is resolved from this id on every read, so its listeners are notified
                // together with the id.
                NotifyOfPropertyChange("Unit");
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Unit")]
        public ListUnit Unit
        {
            get { return GetListObject<ListUnit>(UnitId); }
        }

        /// <summary>
        /// Nullable, so "no volume unit" is stored as null rather than zero. It is written to JSON
        /// under the short key "AVUId".
        /// </summary>
        private int? analysisVolumeUnitId;
        [DatabaseField]
        [JsonProperty("AVUId")]
        public int? AnalysisVolumeUnitId
        {
            get { return analysisVolumeUnitId; }
            set
            {
                // object.Equals on the boxed nullable values: null to null is unchanged, and null
                // to 3 or 3 to null is a change.
                if (Equals(analysisVolumeUnitId, value)) return;

                analysisVolumeUnitId = value;
                NotifyOfPropertyChange("AnalysisVolumeUnit");
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        [FieldToken("Field_AnalysisVolumeUnit")]
        public ListUnit AnalysisVolumeUnit
        {
            // Passes the nullable id straight through to GetListObject; a null id is handed over
            // as it is.
            get { return GetListObject<ListUnit>(AnalysisVolumeUnitId); }
        }

        /// <summary>
        /// The JSON key is "COVB", while the FieldToken carries the longer name; both must stay as
        /// they are for existing data and field lookups to keep matching.
        /// </summary>
        private bool calculateOnVolumeBase;
        [DatabaseField]
        [JsonProperty("COVB")]
        [FieldToken("Field_CalculateNutrientValuesOnVolumeBase")]
        public bool CalculateOnVolumeBase
        {
            get { return calculateOnVolumeBase; }
            set
            {
                if (calculateOnVolumeBase == value) return;

                calculateOnVolumeBase = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Nullable, and in GetCustomBlobReferences zero is treated the same as null.
        /// </summary>
        private int? nutrientId;
        [DatabaseField]
        [JsonProperty("NutrientId")]
        public int? NutrientId
        {
            get { return nutrientId; }
            set
            {
                if (Equals(nutrientId, value)) return;

                nutrientId = value;
                // Raises "Nutrient" first because that property is recomputed from this id.
                NotifyOfPropertyChange("Nutrient");
                NotifyOfPropertyChange();
            }
        }

        private bool spaceBetweenValueAndUnit;
        [DatabaseField]
        [JsonProperty("SpaceBetweenValueAndUnit")]
        [FieldToken("Field_SpaceBetweenValueAndUnit")]
        public bool SpaceBetweenValueAndUnit
        {
            get { return spaceBetweenValueAndUnit; }
            set
            {
                if (spaceBetweenValueAndUnit == value) return;

                spaceBetweenValueAndUnit = value;
                NotifyOfPropertyChange();
            }
        }

        private bool showNutrientsWithValueZero;
        [DatabaseField]
        [JsonProperty("ShowNutrientsWithValueZero")]
        [FieldToken("Field_ShowNutrientsWithValueZero")]
        public bool ShowNutrientsWithValueZero
        {
            get { return showNutrientsWithValueZero; }
            set
            {
                if (showNutrientsWithValueZero == value) return;
                showNutrientsWithValueZero = value;
                NotifyOfPropertyChange();
            }
        }
        
        /// <summary>
        /// Independent of ShowNutrientsWithValueZero: one flag covers zero values and this one
        /// covers empty values.
        /// </summary>
        private bool showNutrientsWithEmptyValues;
        [DatabaseField]
        [JsonProperty("ShowNutrientsWithEmptyValues")]
        [FieldToken("Field_ShowNutrientsWithEmptyValues")]
        public bool ShowNutrientsWithEmptyValues
        {
            get { return showNutrientsWithEmptyValues; }
            set
            {
                if (showNutrientsWithEmptyValues == value) return;
                showNutrientsWithEmptyValues = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Stored as any string, including null or empty; no default text is applied here.
        /// </summary>
        private string replaceEmptyValuesWith;
        [DatabaseField]
        [JsonProperty("ReplaceEmptyValuesWith")]
        [FieldToken("Field_ReplaceEmptyValuesWith")]
        public string ReplaceEmptyValuesWith
        {
            get { return replaceEmptyValuesWith; }
            set
            {
                if (string.Equals(replaceEmptyValuesWith, value)) return;
                replaceEmptyValuesWith = value;
                NotifyOfPropertyChange();
            }
        }

        private string useFontFrom;
        [DatabaseField]
        [JsonProperty("UseFontFrom")]
        [FieldToken("Field_UseFontFrom")]
        public string UseFontFrom
        {
            get { return useFontFrom; }
            set
            {
                if (string.Equals(useFontFrom, value)) return;

                useFontFrom = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// FontName drives Font and LabelStyle. A null name makes LabelStyle fall back to
        /// LabelStyle.DefaultStyle, so this setter raises both computed names.
        /// </summary>
        private string fontName;
        [DatabaseField]
        [JsonProperty("FontName")]
        [FieldToken("Field_Font")]
        public string FontName
        {
            get { return fontName; }
            set
            {
                if (string.Equals(fontName, value)) return;

                fontName = value;
                NotifyOfPropertyChange("Font");
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// No backing field of its own: reading builds a NorrorelFont from FontName, and writing
        /// stores only the font's name back into FontName.
        /// </summary>
        [JsonIgnore]
        public NorrorelFont Font
        {
            // Returns a new instance on every read, so two reads are never the same reference and
            // code must compare them by equality.
            get { return new NorrorelFont(FontName); }
            set
            {
                // The comparison goes through the getter, so it compares a freshly built
                // NorrorelFont. It relies on NorrorelFont equality, not reference identity.
                if (Equals(Font, value)) return;

                // A null font stores a null FontName, which switches LabelStyle to the default
                // style. FontName's setter already raises "Font" and "LabelStyle" before these
                // lines run.
                FontName = value?.FontName;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange();
            }
        }

        private string fontColorName;
        [DatabaseField]
        [JsonProperty("FontColorName")]
        [FieldToken("Field_FontColor")]
        public string FontColorName
        {
            get { return fontColorName; }
            set
            {
                if (string.Equals(fontColorName, value)) return;

                fontColorName = value;
                NotifyOfPropertyChange("FontColor");
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Backed by FontColorName, so a color survives persistence only as that string.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor FontColor
        {
            // Rebuilt on each read from a string that may hold either a hex value or a name.
            get { return NorrorelColor.FromHexValueOrName(FontColorName); }
            set
            {
                if (Equals(FontColor, value)) return;

                // Writing through this property always stores the hex form. For example, a color
                // first set by name through FontColorName reads back as a hex string after it is
                // reassigned here, while assigning FontColorName directly keeps whatever string is
                // given.
                FontColorName = value?.ToHexValue();
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Stored without a range check; the value goes into LabelStyle as it is.
        /// </summary>
        private int fontSize;
        [DatabaseField]
        [JsonProperty("FontSize")]
        [FieldToken("Field_FontSize")]
        public int FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize == value) return;

                fontSize = value;
                // LabelStyle is built from FontSize, so its listeners are notified before the
                // size's own change.
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange();
            }
        }

        private bool isBold;
        [DatabaseField]
        [JsonProperty("IsBold")]
        [FieldToken("Field_Bold")]
        public bool IsBold
        {
            get { return isBold; }
            set
            {
                if (isBold == value) return;

                isBold = value;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange();
            }
        }

        private bool isUnderline;
        [DatabaseField]
        [JsonProperty("IsUnderline")]
        [FieldToken("Field_Underline")]
        public bool IsUnderline
        {
            get { return isUnderline; }
            set
            {
                if (isUnderline == value) return;

                isUnderline = value;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange();
            }
        }

        private bool isItalic;
        [DatabaseField]
        [JsonProperty("IsItalic")]
        [FieldToken("Field_Italic")]
        public bool IsItalic
        {
            get { return isItalic; }
            set
            {
                if (isItalic == value) return;

                isItalic = value;
                NotifyOfPropertyChange("LabelStyle");
                NotifyOfPropertyChange();
            }
        }

		/// <summary>
		/// Computed on every read and never persisted.
		/// </summary>
		[JsonIgnore]
		public LabelStyle LabelStyle
		{
			get
			{
				// Only a null FontName selects DefaultStyle. An empty name is not null, so it
				// still builds a custom style from Font, FontSize, FontColor and the three flags,
				// with a transparent background.
				return FontName == null
					? LabelStyle.DefaultStyle
					: new LabelStyle(Font, FontSize, FontColor, NorrorelColor.Transparent, IsBold, IsUnderline, IsItalic);
			}
		}

        /// <summary>
        /// Builds a fresh collection on each call and merges into it one reference collection per
        /// referenced entity, each tagged with the given blob field name and the Block delete
        /// action.
        /// </summary>
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var references = new EntityBlobReferenceCollection();

            // The unit is added unconditionally. With UnitId 0 and NutrientId null, the result
            // holds just the unit reference with id 0.
            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Unit, new[] { UnitId }, NorrorelForeignKeyDeleteAction.Block));

            // The lifted comparison skips both null and 0. With NutrientId 5 and UnitId 2, the
            // result holds unit 2 and nutrient 5; with NutrientId 0, only unit 2.
            if(NutrientId.HasValue && NutrientId != 0)
                references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Nutrient, new[] { NutrientId.Value }, NorrorelForeignKeyDeleteAction.Block));

            return references;
        }

        /// <summary>
        /// These references can only block, so removing one is refused outright. Callers get an
        /// NorrorelException with the Database code instead of a removal count.
        /// </summary>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on AnalysisLayoutSettings");
        }
    }
}
