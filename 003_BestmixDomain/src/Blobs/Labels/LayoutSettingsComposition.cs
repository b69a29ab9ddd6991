/*
 * Holds the stored settings of one layout component: text pieces and delimiters for the top-level
 * list, sublists and sublist products, allergen, origin and parameter sections, two sort levels,
 * column orders, rounding factors and font styling. Each stored property keeps a backing field and
 * ignores an assignment equal to the current value; otherwise it stores the value and calls
 * NotifyOfPropertyChange for itself and for any computed property that reads it. The JsonIgnore
 * properties, such as PrintAllergenAsColumn, PrintOriginAsColumn, PrintParametersAsColumn,
 * HasAllergenStylingSet, Font, FontColor and LabelStyle, are rebuilt from the stored values on
 * every read. HasRoundingFactorErrors validates the rounding factor rows. GetCustomBlobReferences
 * reports the linked declaration set id as the only reference this blob holds.
 */
namespace Bestmix.Domain.Blobs.Labels
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.BlobInterfaces;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.Exceptions;
    using Norrorel.Framework.Extensions;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.DomainTypes;
    using Bestmix.Domain.ListObjects;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Properties marked DatabaseField and JsonProperty are the persisted state. Properties marked
    /// JsonIgnore are computed from them and are never written to JSON. Derived values are never
    /// cached. Instead, every setter that feeds one also notifies that derived property, and a new
    /// stored input must be wired the same way.
    /// </summary>
    public class LayoutSettingsComposition : BlobObject, ILayoutComponentSettings, IHasCustomBlobReferences, IHasFontSettings
    {
        /// <summary>
        /// Backing field for OverwriteDeclarationSetId. Null means no declaration set is linked,
        /// and GetCustomBlobReferences then returns an empty collection.
        /// </summary>
        private int? odsId;
        private string format;
        private MultiLanguageText startText;
        private string delimiter;
        private MultiLanguageText endDelimiter;
        private string endCharacter;
        private string fieldOrder;
        /// <summary>
        /// Left at 0 until a value is assigned. This class applies no range check to
        /// NumberOfColumns or NumberOfParameters.
        /// </summary>
        private int numberOfColumns;
        private bool separateLanguageColumns;
        private string level1;
        private bool level1Ascending;
        private string level2;
        private bool level2Ascending;
        private string declareAs;
        private string declarationIngredientsAndCategoriesFormat;
        private string ingredientDescriptionName;
        private bool splitCategory;
        private bool useRehydration;
        private string sublistStartCharacter;
        private string sublistDelimiter;
        private MultiLanguageText sublistEndDelimiter;
        private string sublistEndCharacter;
        private string sublistFieldOrder;
        private string sublistProductStartCharacter;
        private string sublistProductDelimiter;
        private MultiLanguageText sublistProductEndDelimiter;
        private string sublistProductEndCharacter;
        private string sublistProductFieldOrder;
        private bool printAllergens;
        private string formatAllergensName;
        private string allergenStartCharacter;
        private MultiLanguageText allergenStartText;
        private string allergenDelimiter;
        private MultiLanguageText allergenEndDelimiter;
        private string allergenEndCharacter;
        private string allergenDescriptionName;
        private bool allergensInBold;
        private bool allergensUnderlined;
        private bool allergensInItalic;
        private bool allergensCapitalized;
        private bool printOrigins;
        private string formatOriginsName;
        private string originStartCharacter;
        private MultiLanguageText originStartText;
        private string originDelimiter;
        private MultiLanguageText originEndDelimiter;
        private string originEndCharacter;
        private string originDescriptionName;
        private bool printParameters;
        private string formatParametersName;
        private int? numberOfParameters;
        private string parameterStartCharacter;
        private MultiLanguageText parameterStartText;
        private string parameterDelimiter;
        private MultiLanguageText parameterEndDelimiter;
        private string parameterEndCharacter;
        private bool applyProcessingAid;
        private string quidRule;
        private string amounts;
        private bool printValue;
        private bool spaceBetweenValueAndUnit;
        private bool useForOptimization;
        /// <summary>
        /// The constructor assigns a new empty collection, so this is non-null unless a caller
        /// later sets RoundingFactors to null. HasRoundingFactorErrors depends on that.
        /// </summary>
        private NorrorelObservableCollection<CompositionLayoutRoundingFactor> roundingFactors;
        private string useFontFrom;
        private string fontName;
        private string fontColorName;
        /// <summary>
        /// Defaults to 0, and FontSize goes into LabelStyle without any range check here.
        /// </summary>
        private int fontSize;
        private bool isBold;
        private bool isUnderline;
        private bool isItalic;
        /// <summary>
        /// The description, value and unit column orders start as default-constructed instances and
        /// are never null initially, whatever defaults LayoutComponentColumnOrder itself applies.
        /// </summary>
        private LayoutComponentColumnOrder descriptionColumnOrder = new LayoutComponentColumnOrder();
        private LayoutComponentColumnOrder valueColumnOrder = new LayoutComponentColumnOrder();
        private LayoutComponentColumnOrder unitColumnOrder = new LayoutComponentColumnOrder();
        /// <summary>
        /// Allergen and origin columns start shown, left aligned and 200 wide.
        /// PrintAllergenAsColumn and PrintOriginAsColumn still start false, because PrintAllergens
        /// and PrintOrigins default to false and the format names to null.
        /// </summary>
        private LayoutComponentColumnOrder allergensColumnOrder = new LayoutComponentColumnOrder { Show = true, AlignmentEnum = NorrorelAlignment.Left, Width = 200 };
        private LayoutComponentColumnOrder originsColumnOrder = new LayoutComponentColumnOrder { Show = true, AlignmentEnum = NorrorelAlignment.Left, Width = 200 };
        /// <summary>
        /// Starts empty, so PrintParametersAsColumn stays false until the list holds at least one
        /// entry whose Show is true.
        /// </summary>
        private List<ParameterLayoutComponentColumnOrder> parameterColumnOrders = new List<ParameterLayoutComponentColumnOrder>();

        /// <summary>
        /// Only the rounding factor collection is set up here. Every other reference field is
        /// either initialized inline above or left null.
        /// </summary>
        public LayoutSettingsComposition()
        {
            // This goes through the property setter rather than the field. Equals(null, new
            // collection) is false, so NotifyOfPropertyChange for RoundingFactors already runs
            // once during construction.
            this.RoundingFactors = new NorrorelObservableCollection<CompositionLayoutRoundingFactor>();
        }

        /// <summary>
        /// Serialized under the key ODSId. Changing any JsonProperty name in this class means JSON
        /// written under the old key is no longer read back into that property.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_OverwriteDeclarationSet")]
        [JsonProperty(PropertyName = "ODSId")]
        public int? OverwriteDeclarationSetId
        {
            get { return this.odsId; }
            set
            {
                // This is a lifted nullable comparison. Going from null to null counts as
                // unchanged and returns early, while going from null to 5 or from 5 to null counts
                // as a change.
                if (this.odsId == value)
                {
                    return;
                }

                this.odsId = value;
                // OverwriteDeclarationSet is computed from this id, so it is notified along with
                // the id.
                this.NotifyOfPropertyChange(() => this.OverwriteDeclarationSet);
                this.NotifyOfPropertyChange(() => this.OverwriteDeclarationSetId);
            }
        }

        /// <summary>
        /// Not stored. Each read resolves the current id through GetListObject, passing true as the
        /// second argument, so a changed id shows on the next read. Only the id itself is
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public ListDeclarationSet OverwriteDeclarationSet
        {
            get { return this.GetListObject<ListDeclarationSet>(this.OverwriteDeclarationSetId, true); }
        }

        /// <summary>
        /// String settings are compared with ==, which compares string content in C#. Assigning an
        /// equal string held in a different instance therefore sends no notification.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Format")]
        [JsonProperty(PropertyName = "Format")]
        public string Format
        {
            get { return this.format; }
            set
            {
                if (this.format == value)
                {
                    return;
                }

                this.format = value;
                this.NotifyOfPropertyChange(() => this.Format);
            }
        }

        /// <summary>
        /// MultiLanguageText is compared with ==, which is reference equality unless that type
        /// overloads the operator. The same holds for every MultiLanguageText setter in this class.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_StartText")]
        [JsonProperty(PropertyName = "StartText")]
        public MultiLanguageText StartText
        {
            get { return this.startText; }
            set
            {
                if (this.startText == value)
                {
                    return;
                }

                this.startText = value;
                this.NotifyOfPropertyChange(() => this.StartText);
            }
        }

        /// <summary>
        /// Delimiter, EndDelimiter and EndCharacter form the unprefixed set. The sublist, sublist
        /// product, allergen, origin and parameter groups each carry their own copies, and those
        /// copies reuse the same FieldToken values.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Delimiter")]
        [JsonProperty(PropertyName = "Delimiter")]
        public string Delimiter
        {
            get { return this.delimiter; }
            set
            {
                if (this.delimiter == value)
                {
                    return;
                }

                this.delimiter = value;
                this.NotifyOfPropertyChange(() => this.Delimiter);
            }
        }

        /// <summary>
        /// Among the unprefixed text pieces, StartText and EndDelimiter are MultiLanguageText
        /// values while Delimiter and EndCharacter are plain strings.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_EndDelimiter")]
        [JsonProperty(PropertyName = "EndDelimiter")]
        public MultiLanguageText EndDelimiter
        {
            get { return this.endDelimiter; }
            set
            {
                if (this.endDelimiter == value)
                {
                    return;
                }

                this.endDelimiter = value;
                this.NotifyOfPropertyChange(() => this.EndDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndCharacter")]
        [JsonProperty(PropertyName = "EndCharacter")]
        public string EndCharacter
        {
            get { return this.endCharacter; }
            set
            {
                if (this.endCharacter == value)
                {
                    return;
                }

                this.endCharacter = value;
                this.NotifyOfPropertyChange(() => this.EndCharacter);
            }
        }

        /// <summary>
        /// FieldOrder is kept as a free string. This class stores it as given and never parses or
        /// validates it.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_FieldOrder")]
        [JsonProperty(PropertyName = "FieldOrder")]
        public string FieldOrder
        {
            get { return this.fieldOrder; }
            set
            {
                if (this.fieldOrder == value)
                {
                    return;
                }

                this.fieldOrder = value;
                this.NotifyOfPropertyChange(() => this.FieldOrder);
            }
        }

        /// <summary>
        /// A plain int defaulting to 0. No computed property reads it, so only NumberOfColumns
        /// itself is notified.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_NumberOfColumns")]
        [JsonProperty(PropertyName = "NumberOfColumns")]
        public int NumberOfColumns
        {
            get { return this.numberOfColumns; }
            set
            {
                if (this.numberOfColumns == value)
                {
                    return;
                }

                this.numberOfColumns = value;
                this.NotifyOfPropertyChange(() => this.NumberOfColumns);
            }
        }

        /// <summary>
        /// A stored flag only. Nothing else in this class reads SeparateLanguageColumns.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_SeparateLanguageColumns")]
        [JsonProperty(PropertyName = "SeparateLanguageColumns")]
        public bool SeparateLanguageColumns
        {
            get { return this.separateLanguageColumns; }
            set
            {
                if (this.separateLanguageColumns == value)
                {
                    return;
                }

                this.separateLanguageColumns = value;
                this.NotifyOfPropertyChange(() => this.SeparateLanguageColumns);
            }
        }

        /// <summary>
        /// The column order properties have no FieldToken attribute, only DatabaseField and
        /// JsonProperty.
        /// </summary>
        [DatabaseField]
        [JsonProperty(PropertyName = "DescriptionColumnOrder")]
        public LayoutComponentColumnOrder DescriptionColumnOrder
        {
            get { return this.descriptionColumnOrder; }
            set
            {
                // The static object.Equals is null-safe: two nulls count as equal, and otherwise
                // the check defers to LayoutComponentColumnOrder.Equals, which is reference
                // equality unless that type overrides it.
                if (Equals(this.descriptionColumnOrder, value))
                {
                    return;
                }

                // Editing Show, width or alignment on the existing instance does not pass through
                // this setter. Such edits therefore raise no notification from this class.
                this.descriptionColumnOrder = value;
                this.NotifyOfPropertyChange(() => this.DescriptionColumnOrder);
            }
        }

        /// <summary>
        /// The value and unit column orders notify only themselves, because no computed property
        /// here reads them.
        /// </summary>
        [DatabaseField]
        [JsonProperty(PropertyName = "ValueColumnOrder")]
        public LayoutComponentColumnOrder ValueColumnOrder
        {
            get { return this.valueColumnOrder; }
            set
            {
                if (Equals(this.valueColumnOrder, value))
                {
                    return;
                }

                this.valueColumnOrder = value;
                this.NotifyOfPropertyChange(() => this.ValueColumnOrder);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "UnitColumnOrder")]
        public LayoutComponentColumnOrder UnitColumnOrder
        {
            get { return this.unitColumnOrder; }
            set
            {
                if (Equals(this.unitColumnOrder, value))
                {
                    return;
                }

                this.unitColumnOrder = value;
                this.NotifyOfPropertyChange(() => this.UnitColumnOrder);
            }
        }

        /// <summary>
        /// The C# name is AllergensColumnOrder but the JSON key is AllergenColumnOrder, and the key
        /// is what must stay stable.
        /// </summary>
        [DatabaseField]
        [JsonProperty(PropertyName = "AllergenColumnOrder")]
        public LayoutComponentColumnOrder AllergensColumnOrder
        {
            get { return this.allergensColumnOrder; }
            set
            {
                if (Equals(this.allergensColumnOrder, value))
                {
                    return;
                }

                this.allergensColumnOrder = value;
                // PrintAllergenAsColumn checks this column order for null and reads its Show flag,
                // so it is notified together with the property.
                this.NotifyOfPropertyChange(() => this.PrintAllergenAsColumn);
                this.NotifyOfPropertyChange(() => this.AllergensColumnOrder);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "OriginsColumnOrder")]
        public LayoutComponentColumnOrder OriginsColumnOrder
        {
            get { return this.originsColumnOrder; }
            set
            {
                if (Equals(this.originsColumnOrder, value))
                {
                    return;
                }

                this.originsColumnOrder = value;
                // Likewise, PrintOriginAsColumn depends on OriginsColumnOrder, so replacing it
                // notifies both.
                this.NotifyOfPropertyChange(() => this.PrintOriginAsColumn);
                this.NotifyOfPropertyChange(() => this.OriginsColumnOrder);
            }
        }

        /// <summary>
        /// Serialized under the short key PCO.
        /// </summary>
        [DatabaseField]
        [JsonProperty(PropertyName = "PCO")]
        public List<ParameterLayoutComponentColumnOrder> ParameterColumnOrders
        {
            get { return this.parameterColumnOrders; }
            set
            {
                // List<T> does not override Equals, so this compares references. Assigning the
                // same list again is ignored, while a different list with identical contents still
                // notifies.
                if (Equals(this.parameterColumnOrders, value))
                {
                    return;
                }

                this.parameterColumnOrders = value;
                // PrintParametersAsColumn reads this list, so it is notified too. Adding or
                // removing entries on the current list never reaches this setter and sends neither
                // notification.
                this.NotifyOfPropertyChange(() => this.PrintParametersAsColumn);
                this.NotifyOfPropertyChange(() => this.ParameterColumnOrders);
            }
        }

        /// <summary>
        /// Level1 and Level2 are stored as strings. This class does not check them against each
        /// other or against any set of allowed values.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Level1")]
        [JsonProperty(PropertyName = "Level1")]
        public string Level1
        {
            get { return this.level1; }
            set
            {
                if (this.level1 == value)
                {
                    return;
                }

                this.level1 = value;
                this.NotifyOfPropertyChange(() => this.Level1);
            }
        }

        /// <summary>
        /// Level1Ascending and Level2Ascending share the FieldToken Field_Ascending, so the token
        /// does not tell them apart. Their JSON keys do.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Ascending")]
        [JsonProperty(PropertyName = "Level1Ascending")]
        public bool Level1Ascending
        {
            get { return this.level1Ascending; }
            set
            {
                if (this.level1Ascending == value)
                {
                    return;
                }

                this.level1Ascending = value;
                this.NotifyOfPropertyChange(() => this.Level1Ascending);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Level2")]
        [JsonProperty(PropertyName = "Level2")]
        public string Level2
        {
            get { return this.level2; }
            set
            {
                if (this.level2 == value)
                {
                    return;
                }

                this.level2 = value;
                this.NotifyOfPropertyChange(() => this.Level2);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Ascending")]
        [JsonProperty(PropertyName = "Level2Ascending")]
        public bool Level2Ascending
        {
            get { return this.level2Ascending; }
            set
            {
                if (this.level2Ascending == value)
                {
                    return;
                }

                this.level2Ascending = value;
                this.NotifyOfPropertyChange(() => this.Level2Ascending);
            }
        }

        /// <summary>
        /// DeclareAs is stored as given and read by nothing else in this class.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_DeclareAs")]
        [JsonProperty(PropertyName = "DeclareAs")]
        public string DeclareAs
        {
            get { return this.declareAs; }
            set
            {
                if (this.declareAs == value)
                {
                    return;
                }

                this.declareAs = value;
                this.NotifyOfPropertyChange(() => this.DeclareAs);
            }
        }

        /// <summary>
        /// Has no FieldToken, and is serialized under the key DeclarationFormat rather than the
        /// property name.
        /// </summary>
        [DatabaseField]
        [JsonProperty(PropertyName = "DeclarationFormat")]
        public string DeclarationIngredientsAndCategoriesFormat
        {
            get { return this.declarationIngredientsAndCategoriesFormat; }
            set
            {
                if (this.declarationIngredientsAndCategoriesFormat == value)
                {
                    return;
                }

                this.declarationIngredientsAndCategoriesFormat = value;
                this.NotifyOfPropertyChange(() => this.DeclarationIngredientsAndCategoriesFormat);
            }
        }

        /// <summary>
        /// Serialized under the key IngDescr.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_IngredientDescription")]
        [JsonProperty(PropertyName = "IngDescr")]
        public string IngredientDescriptionName
        {
            get { return this.ingredientDescriptionName; }
            set
            {
                if (this.ingredientDescriptionName == value)
                {
                    return;
                }

                this.ingredientDescriptionName = value;
                this.NotifyOfPropertyChange(() => this.IngredientDescriptionName);
            }
        }

        /// <summary>
        /// SplitCategory and UseRehydration are stored flags with no dependent computed properties.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_SplitCategory")]
        [JsonProperty(PropertyName = "SplitCategory")]
        public bool SplitCategory
        {
            get { return this.splitCategory; }
            set
            {
                if (this.splitCategory == value)
                {
                    return;
                }

                this.splitCategory = value;
                this.NotifyOfPropertyChange(() => this.SplitCategory);
            }
        }

        [DatabaseField]
        [FieldToken("Field_UseRehydration")]
        [JsonProperty(PropertyName = "UseRehydration")]
        public bool UseRehydration
        {
            get { return this.useRehydration; }
            set
            {
                if (this.useRehydration == value)
                {
                    return;
                }

                this.useRehydration = value;
                this.NotifyOfPropertyChange(() => this.UseRehydration);
            }
        }

        /// <summary>
        /// The sublist group reuses the tokens Field_StartCharacter, Field_Delimiter,
        /// Field_EndDelimiter, Field_EndCharacter and Field_FieldOrder from other groups. Only
        /// their Sublist-prefixed JSON keys are unique.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_StartCharacter")]
        [JsonProperty(PropertyName = "SublistStartCharacter")]
        public string SublistStartCharacter
        {
            get { return this.sublistStartCharacter; }
            set
            {
                if (this.sublistStartCharacter == value)
                {
                    return;
                }

                this.sublistStartCharacter = value;
                this.NotifyOfPropertyChange(() => this.SublistStartCharacter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Delimiter")]
        [JsonProperty(PropertyName = "SublistDelimiter")]
        public string SublistDelimiter
        {
            get { return this.sublistDelimiter; }
            set
            {
                if (this.sublistDelimiter == value)
                {
                    return;
                }

                this.sublistDelimiter = value;
                this.NotifyOfPropertyChange(() => this.SublistDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndDelimiter")]
        [JsonProperty(PropertyName = "SublistEndDelimiter")]

        public MultiLanguageText SublistEndDelimiter
        {
            get { return this.sublistEndDelimiter; }
            set
            {
                if (this.sublistEndDelimiter == value)
                {
                    return;
                }

                this.sublistEndDelimiter = value;
                this.NotifyOfPropertyChange(() => this.SublistEndDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndCharacter")]
        [JsonProperty(PropertyName = "SublistEndCharacter")]
        public string SublistEndCharacter
        {
            get { return this.sublistEndCharacter; }
            set
            {
                if (this.sublistEndCharacter == value)
                {
                    return;
                }

                this.sublistEndCharacter = value;
                this.NotifyOfPropertyChange(() => this.SublistEndCharacter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_FieldOrder")]
        [JsonProperty(PropertyName = "SublistFieldOrder")]
        public string SublistFieldOrder
        {
            get { return this.sublistFieldOrder; }
            set
            {
                if (this.sublistFieldOrder == value)
                {
                    return;
                }

                this.sublistFieldOrder = value;
                this.NotifyOfPropertyChange(() => this.SublistFieldOrder);
            }
        }

        /// <summary>
        /// The sublist product group is serialized with the prefix SublistP rather than
        /// SublistProduct, so C# names and JSON keys differ throughout this group.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_StartCharacter")]
        [JsonProperty(PropertyName = "SublistPStartCharacter")]
        public string SublistProductStartCharacter
        {
            get { return this.sublistProductStartCharacter; }
            set
            {
                if (this.sublistProductStartCharacter == value)
                {
                    return;
                }

                this.sublistProductStartCharacter = value;
                this.NotifyOfPropertyChange(() => this.SublistProductStartCharacter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Delimiter")]
        [JsonProperty(PropertyName = "SublistPDelimiter")]
        public string SublistProductDelimiter
        {
            get { return this.sublistProductDelimiter; }
            set
            {
                if (this.sublistProductDelimiter == value)
                {
                    return;
                }

                this.sublistProductDelimiter = value;
                this.NotifyOfPropertyChange(() => this.SublistProductDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndDelimiter")]
        [JsonProperty(PropertyName = "SublistPEndDelimiter")]
        public MultiLanguageText SublistProductEndDelimiter
        {
            get { return this.sublistProductEndDelimiter; }
            set
            {
                if (this.sublistProductEndDelimiter == value)
                {
                    return;
                }

                this.sublistProductEndDelimiter = value;
                this.NotifyOfPropertyChange(() => this.SublistProductEndDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndCharacter")]
        [JsonProperty(PropertyName = "SublistPEndCharacter")]
        public string SublistProductEndCharacter
        {
            get { return this.sublistProductEndCharacter; }
            set
            {
                if (this.sublistProductEndCharacter == value)
                {
                    return;
                }

                this.sublistProductEndCharacter = value;
                this.NotifyOfPropertyChange(() => this.SublistProductEndCharacter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_FieldOrder")]
        [JsonProperty(PropertyName = "SublistPFieldOrder")]
        public string SublistProductFieldOrder
        {
            get { return this.sublistProductFieldOrder; }
            set
            {
                if (this.sublistProductFieldOrder == value)
                {
                    return;
                }

                this.sublistProductFieldOrder = value;
                this.NotifyOfPropertyChange(() => this.SublistProductFieldOrder);
            }
        }

        /// <summary>
        /// From here on, the allergen, origin and parameter groups use short JSON keys such as PA,
        /// FAN and ASC. These stored names must be kept if the C# properties are renamed.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_PrintAllergens")]
        [JsonProperty(PropertyName = "PA")]
        public bool PrintAllergens
        {
            get { return this.printAllergens; }
            set
            {
                if (this.printAllergens == value)
                {
                    return;
                }

                this.printAllergens = value;
                // PrintAllergenAsColumn can only be true while this flag is set, so toggling it
                // may flip that computed value.
                this.NotifyOfPropertyChange(() => this.PrintAllergenAsColumn);
                this.NotifyOfPropertyChange(() => this.PrintAllergens);
            }
        }

        [DatabaseField]
        [FieldToken("Field_FormatAllergens")]
        [JsonProperty(PropertyName = "FAN")]
        public string FormatAllergensName
        {
            get { return this.formatAllergensName; }
            set
            {
                if (this.formatAllergensName == value)
                {
                    return;
                }

                this.formatAllergensName = value;
                // PrintAllergenAsColumn compares this name with
                // LayoutComponentFormat.Columns.Name, so it is notified as well.
                this.NotifyOfPropertyChange(() => this.PrintAllergenAsColumn);
                this.NotifyOfPropertyChange(() => this.FormatAllergensName);
            }
        }

        [DatabaseField]
        [FieldToken("Field_StartCharacter")]
        [JsonProperty(PropertyName = "ASC")]
        public string AllergenStartCharacter
        {
            get { return this.allergenStartCharacter; }
            set
            {
                if (this.allergenStartCharacter == value)
                {
                    return;
                }

                this.allergenStartCharacter = value;
                this.NotifyOfPropertyChange(() => this.AllergenStartCharacter);
            }
        }

        /// <summary>
        /// The allergen start text uses the key STA, while the origin and parameter counterparts
        /// use OST and PSTA, so the keys follow no single pattern.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_StartText")]
        [JsonProperty(PropertyName = "STA")]
        public MultiLanguageText AllergenStartText
        {
            get { return this.allergenStartText; }
            set
            {
                if (this.allergenStartText == value)
                {
                    return;
                }

                this.allergenStartText = value;
                this.NotifyOfPropertyChange(() => this.AllergenStartText);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Delimiter")]
        [JsonProperty(PropertyName = "AD")]
        public string AllergenDelimiter
        {
            get { return this.allergenDelimiter; }
            set
            {
                if (this.allergenDelimiter == value)
                {
                    return;
                }

                this.allergenDelimiter = value;
                this.NotifyOfPropertyChange(() => this.AllergenDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndDelimiter")]
        [JsonProperty(PropertyName = "AED")]
        public MultiLanguageText AllergenEndDelimiter
        {
            get { return this.allergenEndDelimiter; }
            set
            {
                if (this.allergenEndDelimiter == value)
                {
                    return;
                }

                this.allergenEndDelimiter = value;
                this.NotifyOfPropertyChange(() => this.AllergenEndDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndCharacter")]
        [JsonProperty(PropertyName = "AEC")]
        public string AllergenEndCharacter
        {
            get { return this.allergenEndCharacter; }
            set
            {
                if (this.allergenEndCharacter == value)
                {
                    return;
                }

                this.allergenEndCharacter = value;
                this.NotifyOfPropertyChange(() => this.AllergenEndCharacter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_AllergenDescription")]
        [JsonProperty(PropertyName = "AFO")]
        public string AllergenDescriptionName
        {
            get { return this.allergenDescriptionName; }
            set
            {
                if (this.allergenDescriptionName == value)
                {
                    return;
                }

                this.allergenDescriptionName = value;
                this.NotifyOfPropertyChange(() => this.AllergenDescriptionName);
            }
        }

        /// <summary>
        /// Four conditions combined with short-circuit &amp;&amp;. Example: PrintAllergens true,
        /// FormatAllergensName equal to LayoutComponentFormat.Columns.Name, and a non-null column
        /// order with Show true gives true. A null format name or Show false gives false. The null
        /// check keeps the Show read from throwing after AllergensColumnOrder has been set to null.
        /// </summary>
        [JsonIgnore]
        public bool PrintAllergenAsColumn => this.PrintAllergens
                                    && this.FormatAllergensName == LayoutComponentFormat.Columns.Name
                                    && this.AllergensColumnOrder != null
                                    && this.AllergensColumnOrder.Show;

        /// <summary>
        /// All four allergen styling flags carry the FieldToken Field_PrintAllergens, the same
        /// token as PrintAllergens itself. Only their JSON keys AIB, AU, AII and AC are distinct.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_PrintAllergens")]
        [JsonProperty(PropertyName = "AIB")]
        public bool AllergensInBold
        {
            get { return this.allergensInBold; }
            set
            {
                if (this.allergensInBold == value)
                {
                    return;
                }

                this.allergensInBold = value;
                // HasAllergenStylingSet is an OR over the four styling flags, so each of their
                // setters notifies it.
                this.NotifyOfPropertyChange(() => this.HasAllergenStylingSet);
                this.NotifyOfPropertyChange(() => this.AllergensInBold);
            }
        }

        [DatabaseField]
        [FieldToken("Field_PrintAllergens")]
        [JsonProperty(PropertyName = "AU")]
        public bool AllergensUnderlined
        {
            get { return this.allergensUnderlined; }
            set
            {
                if (this.allergensUnderlined == value)
                {
                    return;
                }

                this.allergensUnderlined = value;
                this.NotifyOfPropertyChange(() => this.HasAllergenStylingSet);
                this.NotifyOfPropertyChange(() => this.AllergensUnderlined);
            }
        }

        [DatabaseField]
        [FieldToken("Field_PrintAllergens")]
        [JsonProperty(PropertyName = "AII")]
        public bool AllergensInItalic
        {
            get { return this.allergensInItalic; }
            set
            {
                if (this.allergensInItalic == value)
                {
                    return;
                }

                this.allergensInItalic = value;
                this.NotifyOfPropertyChange(() => this.HasAllergenStylingSet);
                this.NotifyOfPropertyChange(() => this.AllergensInItalic);
            }
        }

        [DatabaseField]
        [FieldToken("Field_PrintAllergens")]
        [JsonProperty(PropertyName = "AC")]
        public bool AllergensCapitalized
        {
            get { return this.allergensCapitalized; }
            set
            {
                if (this.allergensCapitalized == value)
                {
                    return;
                }

                this.allergensCapitalized = value;
                this.NotifyOfPropertyChange(() => this.HasAllergenStylingSet);
                this.NotifyOfPropertyChange(() => this.AllergensCapitalized);
            }
        }

        /// <summary>
        /// True as soon as any one of bold, underlined, italic or capitalized is set. For example,
        /// AllergensCapitalized alone still gives true. It does not look at PrintAllergens.
        /// </summary>
        [JsonIgnore]
        public bool HasAllergenStylingSet => this.AllergensInBold
                                             || this.AllergensUnderlined
                                             || this.AllergensInItalic
                                             || this.AllergensCapitalized;

        [DatabaseField]
        [FieldToken("Field_PrintOrigins")]
        [JsonProperty(PropertyName = "PO")]
        public bool PrintOrigins
        {
            get { return this.printOrigins; }
            set
            {
                if (this.printOrigins == value)
                {
                    return;
                }

                this.printOrigins = value;
                // PrintOriginAsColumn can only be true while this flag is set, so it is notified
                // as well.
                this.NotifyOfPropertyChange(() => this.PrintOriginAsColumn);
                this.NotifyOfPropertyChange(() => this.PrintOrigins);
            }
        }

        [DatabaseField]
        [FieldToken("Field_FormatOrigins")]
        [JsonProperty(PropertyName = "FON")]
        public string FormatOriginsName
        {
            get { return this.formatOriginsName; }
            set
            {
                if (this.formatOriginsName == value)
                {
                    return;
                }

                this.formatOriginsName = value;
                // PrintOriginAsColumn compares this name with LayoutComponentFormat.Columns.Name,
                // hence the extra notification.
                this.NotifyOfPropertyChange(() => this.PrintOriginAsColumn);
                this.NotifyOfPropertyChange(() => this.FormatOriginsName);
            }
        }

        /// <summary>
        /// The origin text pieces mirror the allergen ones and are stored under the keys OSC, OST,
        /// OD, OED, OEC and ODN.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_StartCharacter")]
        [JsonProperty(PropertyName = "OSC")]
        public string OriginStartCharacter
        {
            get { return this.originStartCharacter; }
            set
            {
                if (this.originStartCharacter == value)
                {
                    return;
                }

                this.originStartCharacter = value;
                this.NotifyOfPropertyChange(() => this.OriginStartCharacter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_StartText")]
        [JsonProperty(PropertyName = "OST")]
        public MultiLanguageText OriginStartText
        {
            get { return this.originStartText; }
            set
            {
                if (this.originStartText == value)
                {
                    return;
                }

                this.originStartText = value;
                this.NotifyOfPropertyChange(() => this.OriginStartText);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Delimiter")]
        [JsonProperty(PropertyName = "OD")]
        public string OriginDelimiter
        {
            get { return this.originDelimiter; }
            set
            {
                if (this.originDelimiter == value)
                {
                    return;
                }

                this.originDelimiter = value;
                this.NotifyOfPropertyChange(() => this.OriginDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndDelimiter")]
        [JsonProperty(PropertyName = "OED")]
        public MultiLanguageText OriginEndDelimiter
        {
            get { return this.originEndDelimiter; }
            set
            {
                if (this.originEndDelimiter == value)
                {
                    return;
                }

                this.originEndDelimiter = value;
                this.NotifyOfPropertyChange(() => this.OriginEndDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndCharacter")]
        [JsonProperty(PropertyName = "OEC")]
        public string OriginEndCharacter
        {
            get { return this.originEndCharacter; }
            set
            {
                if (this.originEndCharacter == value)
                {
                    return;
                }

                this.originEndCharacter = value;
                this.NotifyOfPropertyChange(() => this.OriginEndCharacter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_OriginDescription")]
        [JsonProperty(PropertyName = "ODN")]
        public string OriginDescriptionName
        {
            get { return this.originDescriptionName; }
            set
            {
                if (this.originDescriptionName == value)
                {
                    return;
                }

                this.originDescriptionName = value;
                this.NotifyOfPropertyChange(() => this.OriginDescriptionName);
            }
        }

        /// <summary>
        /// Applies the PrintAllergenAsColumn rule to the origin settings: the flag, the Columns
        /// format name, a non-null OriginsColumnOrder and its Show flag must all hold.
        /// </summary>
        [JsonIgnore]
        public bool PrintOriginAsColumn => this.PrintOrigins
                                && this.FormatOriginsName == LayoutComponentFormat.Columns.Name
                                && this.OriginsColumnOrder != null
                                && this.OriginsColumnOrder.Show;

        [DatabaseField]
        [FieldToken("Field_PrintParameters")]
        [JsonProperty(PropertyName = "PP")]
        public bool PrintParameters
        {
            get { return this.printParameters; }
            set
            {
                if (this.printParameters == value)
                {
                    return;
                }

                this.printParameters = value;
                // PrintParametersAsColumn reads this flag first, so it is notified as well.
                this.NotifyOfPropertyChange(() => this.PrintParametersAsColumn);
                this.NotifyOfPropertyChange(() => this.PrintParameters);
            }
        }

        [DatabaseField]
        [FieldToken("Field_FormatParameters")]
        [JsonProperty(PropertyName = "FPN")]
        public string FormatParametersName
        {
            get { return this.formatParametersName; }
            set
            {
                if (this.formatParametersName == value)
                {
                    return;
                }

                this.formatParametersName = value;
                // PrintParametersAsColumn compares this name with
                // LayoutComponentFormat.Columns.Name, so a change here may flip it.
                this.NotifyOfPropertyChange(() => this.PrintParametersAsColumn);
                this.NotifyOfPropertyChange(() => this.FormatParametersName);
            }
        }

        /// <summary>
        /// Nullable, so null and 0 are different values and moving between them notifies. No
        /// computed property in this class reads it.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_NumberOfParameters")]
        [JsonProperty(PropertyName = "NOP")]
        public int? NumberOfParameters
        {
            get { return this.numberOfParameters; }
            set
            {
                if (this.numberOfParameters == value)
                {
                    return;
                }

                this.numberOfParameters = value;
                this.NotifyOfPropertyChange(() => this.NumberOfParameters);
            }
        }

        /// <summary>
        /// The parameter text pieces are stored under the keys PSC, PSTA, PD, PED and PEC.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_StartCharacter")]
        [JsonProperty(PropertyName = "PSC")]
        public string ParameterStartCharacter
        {
            get { return this.parameterStartCharacter; }
            set
            {
                if (this.parameterStartCharacter == value)
                {
                    return;
                }

                this.parameterStartCharacter = value;
                this.NotifyOfPropertyChange(() => this.ParameterStartCharacter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_StartText")]
        [JsonProperty(PropertyName = "PSTA")]
        public MultiLanguageText ParameterStartText
        {
            get { return this.parameterStartText; }
            set
            {
                if (this.parameterStartText == value)
                {
                    return;
                }

                this.parameterStartText = value;
                this.NotifyOfPropertyChange(() => this.ParameterStartText);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Delimiter")]
        [JsonProperty(PropertyName = "PD")]
        public string ParameterDelimiter
        {
            get { return this.parameterDelimiter; }
            set
            {
                if (this.parameterDelimiter == value)
                {
                    return;
                }

                this.parameterDelimiter = value;
                this.NotifyOfPropertyChange(() => this.ParameterDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndDelimiter")]
        [JsonProperty(PropertyName = "PED")]
        public MultiLanguageText ParameterEndDelimiter
        {
            get { return this.parameterEndDelimiter; }
            set
            {
                if (this.parameterEndDelimiter == value)
                {
                    return;
                }

                this.parameterEndDelimiter = value;
                this.NotifyOfPropertyChange(() => this.ParameterEndDelimiter);
            }
        }

        [DatabaseField]
        [FieldToken("Field_EndCharacter")]
        [JsonProperty(PropertyName = "PEC")]
        public string ParameterEndCharacter
        {
            get { return this.parameterEndCharacter; }
            set
            {
                if (this.parameterEndCharacter == value)
                {
                    return;
                }

                this.parameterEndCharacter = value;
                this.NotifyOfPropertyChange(() => this.ParameterEndCharacter);
            }
        }

        [JsonIgnore]
        public bool PrintParametersAsColumn
        {
            get
            {
                // The flag and the Columns format must both hold before the list is examined.
                // Otherwise the result is false without touching ParameterColumnOrders.
                if (this.PrintParameters
                    && this.FormatParametersName == LayoutComponentFormat.Columns.Name)
                {
                    // A null or empty list falls through to false, so a parameter column layout
                    // needs at least one entry.
                    if (this.ParameterColumnOrders.IsNotNullOrEmpty())
                    {
                        // One visible entry is enough. Example: entries with Show false, true,
                        // false give true, while all false gives false even though the format is
                        // Columns.
                        return this.ParameterColumnOrders.Any(x => x.Show);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Serialized under the key APAID.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_ApplyProcessingAid")]
        [JsonProperty(PropertyName = "APAID")]
        public bool ApplyProcessingAid
        {
            get { return this.applyProcessingAid; }
            set
            {
                if (this.applyProcessingAid == value)
                {
                    return;
                }

                this.applyProcessingAid = value;
                this.NotifyOfPropertyChange(() => this.ApplyProcessingAid);
            }
        }

        /// <summary>
        /// QuidRule and Amounts are plain strings stored as given, with no parsing in this class.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_QuidRule")]
        [JsonProperty(PropertyName = "QuidRule")]
        public string QuidRule
        {
            get { return this.quidRule; }
            set
            {
                if (this.quidRule == value)
                {
                    return;
                }

                this.quidRule = value;
                this.NotifyOfPropertyChange(() => this.QuidRule);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Amounts")]
        [JsonProperty(PropertyName = "Amounts")]
        public string Amounts
        {
            get { return this.amounts; }
            set
            {
                if (this.amounts == value)
                {
                    return;
                }

                this.amounts = value;
                this.NotifyOfPropertyChange(() => this.Amounts);
            }
        }

        /// <summary>
        /// PrintValue and SpaceBetweenValueAndUnit are stored flags that neither LabelStyle nor the
        /// column rules read.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_PrintValue")]
        [JsonProperty(PropertyName = "PrintValue")]
        public bool PrintValue
        {
            get { return this.printValue; }
            set
            {
                if (this.printValue == value)
                {
                    return;
                }

                this.printValue = value;
                this.NotifyOfPropertyChange(() => this.PrintValue);
            }
        }

        [DatabaseField]
        [FieldToken("Field_SpaceBetweenValueAndUnit")]
        [JsonProperty(PropertyName = "SpaceBetweenValueAndUnit")]
        public bool SpaceBetweenValueAndUnit
        {
            get { return this.spaceBetweenValueAndUnit; }
            set
            {
                if (this.spaceBetweenValueAndUnit == value)
                {
                    return;
                }

                this.spaceBetweenValueAndUnit = value;
                this.NotifyOfPropertyChange(() => this.SpaceBetweenValueAndUnit);
            }
        }

        /// <summary>
        /// Has no FieldToken, only DatabaseField and JsonProperty.
        /// </summary>
        [DatabaseField]
        [JsonProperty(PropertyName = "UseForOptimization")]
        public bool UseForOptimization
        {
            get { return this.useForOptimization; }
            set
            {
                if (this.useForOptimization == value)
                {
                    return;
                }

                this.useForOptimization = value;
                NotifyOfPropertyChange(() => this.UseForOptimization);
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "RoundingFactors")]
        public NorrorelObservableCollection<CompositionLayoutRoundingFactor> RoundingFactors
        {
            get { return this.roundingFactors; }
            set
            {
                // This compares references unless the collection type overrides Equals. Adding,
                // removing or editing rows inside the current collection does not come through
                // here.
                if (Equals(this.roundingFactors, value))
                {
                    return;
                }

                this.roundingFactors = value;
                this.NotifyOfPropertyChange(() => this.RoundingFactors);
            }
        }

        /// <summary>
        /// Returns true on the first rule that fails. The rows must include exactly one row whose
        /// IsSmallerThan is false, which serves as the reference value, plus any number of rows
        /// whose IsSmallerThan is true. RoundingFactors must be non-null.
        /// </summary>
        public bool HasRoundingFactorErrors()
        {
            // SingleOrDefault returns null when no row has IsSmallerThan false. When two or more
            // rows do, it throws InvalidOperationException, so that case surfaces as an exception
            // rather than as true.
            var firstrow = this.RoundingFactors.SingleOrDefault(x => !x.IsSmallerThan);
            // With no such row, including an empty collection, the method returns false
            // immediately, and the duplicate and decimal checks below never run.
            if (firstrow == null)
            {
                return false;
            }

            // A smaller-than row may not exceed the reference row. Example: with a reference Value
            // of 10 and smaller-than rows of 5 and 20, 20 > 10 gives true. A row equal to 10
            // passes because the test is strictly greater.
            if (this.RoundingFactors.Where(x => x.IsSmallerThan && x.Value > firstrow.Value).Any())
            {
                return true;
            }

            // Any DomainKey that GetDuplicates reports among the rows counts as an error, whatever
            // the other fields of those rows hold.
            if (this.RoundingFactors.GetDuplicates(x => x.DomainKey).Any())
            {
                return true;
            }

            // No row's decimal range may be inverted. MinDecimals 3 with MaxDecimals 2 is an
            // error, while 2 with 2 passes.
            if (this.RoundingFactors.Where(x => x.MinDecimals > x.MaxDecimals).Any())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// UseFontFrom is stored alone. Unlike the other font settings, it is not part of
        /// LabelStyle and notifies nothing else.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_UseFontFrom")]
        [JsonProperty(PropertyName = "UseFontFrom")]
        public string UseFontFrom
        {
            get { return this.useFontFrom; }
            set
            {
                if (this.useFontFrom == value)
                {
                    return;
                }

                this.useFontFrom = value;
                this.NotifyOfPropertyChange(() => this.UseFontFrom);
            }
        }

        /// <summary>
        /// FontName is the stored form of the font, and Font is only a view built from it.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Font")]
        [JsonProperty(PropertyName = "FontName")]
        public string FontName
        {
            get { return this.fontName; }
            set
            {
                if (this.fontName == value)
                {
                    return;
                }

                this.fontName = value;
                // Font and LabelStyle are both derived from FontName, so they are notified along
                // with it.
                this.NotifyOfPropertyChange(() => this.Font);
                this.NotifyOfPropertyChange(() => this.LabelStyle);
                this.NotifyOfPropertyChange(() => this.FontName);
            }
        }

        /// <summary>
        /// Wraps FontName and is not serialized. The getter builds a new NorrorelFont each time, so
        /// the Equals check in the setter depends on how NorrorelFont defines equality.
        /// </summary>
        [JsonIgnore]
        public NorrorelFont Font
        {
            get { return new NorrorelFont(this.FontName); }
            set
            {
                // Compares a newly built NorrorelFont with the incoming value through the
                // null-safe object.Equals.
                if (Equals(this.Font, value))
                {
                    return;
                }

                // Only the font's name is kept, and a null font clears FontName. When the name
                // differs, the FontName setter has already notified Font and LabelStyle, so the
                // two calls below repeat those notifications.
                this.FontName = value?.FontName;

                this.NotifyOfPropertyChange(() => this.LabelStyle);
                this.NotifyOfPropertyChange(() => this.Font);
            }
        }

        /// <summary>
        /// FontColor reparses this string through NorrorelColor.FromHexValueOrName on every read.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_FontColor")]
        [JsonProperty(PropertyName = "FontColorName")]
        public string FontColorName
        {
            get { return this.fontColorName; }
            set
            {
                if (this.fontColorName == value)
                {
                    return;
                }

                this.fontColorName = value;
                // FontColor and LabelStyle are both computed from this string, so they are
                // notified along with it.
                this.NotifyOfPropertyChange(() => this.FontColor);
                this.NotifyOfPropertyChange(() => this.LabelStyle);
                this.NotifyOfPropertyChange(() => this.FontColorName);
            }
        }

        /// <summary>
        /// Not serialized. Only FontColorName is stored.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor FontColor
        {
            // Builds a new color from the stored string on each read, so the Equals check in the
            // setter compares a new instance each time.
            get { return NorrorelColor.FromHexValueOrName(this.FontColorName); }
            set
            {
                if (Equals(this.FontColor, value))
                {
                    return;
                }

                // Stores the string from ToHexValue, replacing whatever text FontColorName held
                // before. A null color clears it.
                this.FontColorName = value?.ToHexValue();

                this.NotifyOfPropertyChange(() => this.LabelStyle);
                this.NotifyOfPropertyChange(() => this.FontColor);
            }
        }

        /// <summary>
        /// FontSize feeds LabelStyle, so a change notifies LabelStyle as well.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_FontSize")]
        [JsonProperty(PropertyName = "FontSize")]
        public int FontSize
        {
            get { return this.fontSize; }
            set
            {
                if (this.fontSize == value)
                {
                    return;
                }

                this.fontSize = value;
                this.NotifyOfPropertyChange(() => this.LabelStyle);
                this.NotifyOfPropertyChange(() => this.FontSize);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Bold")]
        [JsonProperty(PropertyName = "IsBold")]
        public bool IsBold
        {
            get { return this.isBold; }
            set
            {
                if (this.isBold == value)
                {
                    return;
                }

                this.isBold = value;
                // Bold, underline and italic each feed LabelStyle, so each setter notifies it
                // before notifying itself.
                this.NotifyOfPropertyChange(() => this.LabelStyle);
                this.NotifyOfPropertyChange(() => this.IsBold);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Underline")]
        [JsonProperty(PropertyName = "IsUnderline")]
        public bool IsUnderline
        {
            get { return this.isUnderline; }
            set
            {
                if (this.isUnderline == value)
                {
                    return;
                }

                this.isUnderline = value;
                this.NotifyOfPropertyChange(() => this.LabelStyle);
                this.NotifyOfPropertyChange(() => this.IsUnderline);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Italic")]
        [JsonProperty(PropertyName = "IsItalic")]
        public bool IsItalic
        {
            get { return this.isItalic; }
            set
            {
                if (this.isItalic == value)
                {
                    return;
                }

                this.isItalic = value;
                this.NotifyOfPropertyChange(() => this.LabelStyle);
                this.NotifyOfPropertyChange(() => this.IsItalic);
            }
        }

        /// <summary>
        /// Built anew on each read from Font, FontSize, FontColor and the three style flags, with a
        /// fixed transparent background. Each of those inputs notifies LabelStyle when it changes.
        /// Not serialized.
        /// </summary>
        [JsonIgnore]
        public LabelStyle LabelStyle => new LabelStyle(this.Font, this.FontSize, this.FontColor, NorrorelColor.Transparent, this.IsBold, this.IsUnderline, this.IsItalic);

        /// <summary>
        /// Reports the entity references held inside this settings blob under the given blob field
        /// name. Only OverwriteDeclarationSetId contributes, so with no id the returned collection
        /// is empty.
        /// </summary>
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            // A new collection is built on every call and is not kept by this object.
            var references = new EntityBlobReferenceCollection();

            if (this.OverwriteDeclarationSetId.HasValue)
            {
                // The single reference points at the DeclarationSet domain type for the current id
                // and carries NorrorelForeignKeyDeleteAction.SetToNull as its delete action.
                references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.DeclarationSet, new[] { this.OverwriteDeclarationSetId.Value }, NorrorelForeignKeyDeleteAction.SetToNull));
            }

            return references;
        }

        /// <summary>
        /// To drop the declaration set reference, set OverwriteDeclarationSetId to null instead.
        /// After that, GetCustomBlobReferences returns an empty collection.
        /// </summary>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Removing a reference is not supported. This always throws a database
            // NorrorelException, whatever the type and id passed in.
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on CompositionLayoutSettings");
        }
    }
}
