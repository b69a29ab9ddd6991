/*
 * Holds the settings of one parametrics run over up to three axes (Y, X and Z), each of which
 * varies either an ingredient, by price or by nutrient, or a parameter across a from, till and
 * step range; it also holds a result parameter and the report data. Every setter ignores unchanged
 * values, then raises change notifications by name for the computed properties that read it, so
 * any bound view refreshes them. Computed getters resolve ids to list objects and, through
 * UnitSystem, to decimals and unit texts. CheckXaxisValidity, CheckYaxisValidity and
 * CheckZaxisValidity each pass one axis's editability and visual from, till and step values to the
 * shared CheckAxisValidity rules.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// The Y, X and Z blocks repeat the same code with only the axis suffix changed, so a change to
    /// one axis usually has to be made in all three. The one difference is that the X axis postfix
    /// getters return NullToken where Y and Z return Empty.
    /// </summary>
    public sealed class Parametrics : DomainObjectWithCodeDesc, IHasReportData
    {
        /// <summary>
        /// TemplateId and _templatedomaintypename together identify the template. They feed
        /// DomainKey, TemplateTypedId and Template, which is why both setters notify all three.
        /// </summary>
        private int _templateid;
        private string _templatedomaintypename;
        private string _parametricstypename;
        private int? _unitsystemid;
        private int? _currencyid;
        private int? _priceweightunitid;
        private int _pricevaluesdecimals;
        /// <summary>
        /// Per-axis state, the same for X and Z: the domain type name choosing ingredient or
        /// parameter mode, the ingredient-by mode name, the ingredient id and its overlay object,
        /// nutrient, analysis base, parameter id, and two parallel sets of from, till and step
        /// values.
        /// </summary>
        private string _parametricsbydomaintypenameyaxis;
        private string _parametricsingredientbynameyaxis;
        private int? _ingredientidyaxis;
        private IngredientWithCustomerOverlay _ingredientwithcustomeroverlayyaxis;
        private int? _nutrientidyaxis;
        private string _analysisbasenameyaxis;
        private int? _parameteridyaxis;
        /// <summary>
        /// The Visual values feed NrOfSteps and the validity checks. The plain ones carry
        /// DatabaseField. Nothing in this class copies values from one set to the other.
        /// </summary>
        private double? _visualfromyaxis;
        private double? _fromyaxis;
        private double? _visualtillyaxis;
        private double? _tillyaxis;
        private double? _visualstepyaxis;
        private double? _stepyaxis;
        private string _parametricsbydomaintypenamexaxis;
        private string _parametricsingredientbynamexaxis;
        private int? _ingredientidxaxis;
        private IngredientWithCustomerOverlay _ingredientwithcustomeroverlayxaxis;
        private int? _nutrientidxaxis;
        private string _analysisbasenamexaxis;
        private int? _parameteridxaxis;
        private double? _visualfromxaxis;
        private double? _fromxaxis;
        private double? _visualtillxaxis;
        private double? _tillxaxis;
        private double? _visualstepxaxis;
        private double? _stepxaxis;
        private string _parametricsbydomaintypenamezaxis;
        private string _parametricsingredientbynamezaxis;
        private int? _ingredientidzaxis;
        private IngredientWithCustomerOverlay _ingredientwithcustomeroverlayzaxis;
        private int? _nutrientidzaxis;
        private string _analysisbasenamezaxis;
        private int? _parameteridzaxis;
        private double? _visualfromzaxis;
        private double? _fromzaxis;
        private double? _visualtillzaxis;
        private double? _tillzaxis;
        private double? _visualstepzaxis;
        private double? _stepzaxis;
        /// <summary>
        /// A plain int, so 0 means "not chosen". ResultParameterUnitPostfix relies on that.
        /// </summary>
        private int _resultparameterid;
        private int? _reportconfigurationid;
        /// <summary>
        /// Backs ReportData. The constructor fills it, so it starts non-null.
        /// </summary>
        private ReportParametricsData _report;

        public Parametrics()
        {
            // Filled here so that ReportParametricsResult, which reads ReportData without a null
            // check, works on a freshly created object.
            ReportData = new ReportParametricsData();
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, TemplateId, TemplateDomainTypeName, ParametricsTypeName);

        [JsonIgnore]
        public override string SecurityKey => Norrorel.Framework.Constants.SECURITYKEYNONE;

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [AlwaysAvailableField]
        [DatabaseField]
        public int TemplateId
        {
            get { return _templateid; }
            set
            {
                // This compare, assign, notify pattern is used by every setter here. A no-op
                // assignment raises nothing. The notifications name dependent properties as plain
                // strings, so renaming a computed property means updating those strings by hand,
                // because the compiler does not check them.
                if (_templateid.Equals(value)) return;
                _templateid = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("TemplateTypedId");
                NotifyOfPropertyChange("Template");
                NotifyOfPropertyChange("TemplateId");
            }
        }

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [AlwaysAvailableField]
        [DatabaseField]
        [FieldToken("Field_Template")]
        [EnumNameField("TemplateDomainType")]
        public string TemplateDomainTypeName
        {
            get { return _templatedomaintypename; }
            set
            {
                // The comparison is ordinal, so names that differ only in case count as a change
                // and raise notifications.
                if (string.Equals(_templatedomaintypename, value, StringComparison.Ordinal)) return;
                _templatedomaintypename = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("TemplateDomainType");
                NotifyOfPropertyChange("Template");
                NotifyOfPropertyChange("TemplateTypedId");
                NotifyOfPropertyChange("TemplateDomainTypeName");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType TemplateDomainType => NorrorelDomainType.GetByName(TemplateDomainTypeName);

        [JsonIgnore]
        public NorrorelTypedId TemplateTypedId => NorrorelTypedId.Create(TemplateDomainTypeName, TemplateId);

        [JsonIgnore]
        public IListObject Template => GetListObject(TemplateDomainType, TemplateId);

        [DomainKeyField(4)]
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Type")]
        [EnumNameField("ParametricsType")]
        public string ParametricsTypeName
        {
            get { return _parametricstypename; }
            set
            {
                if (string.Equals(_parametricstypename, value, StringComparison.Ordinal)) return;
                _parametricstypename = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("ParametricsType");
                NotifyOfPropertyChange("ParametricsTypeName");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Type")]
        public BestmixParametricsType ParametricsType => BestmixParametricsType.GetByName(ParametricsTypeName);

        public int? UnitSystemId
        {
            get { return _unitsystemid; }
            set
            {
                // The unit system supplies the decimals and unit postfixes of all three axes and
                // of the result parameter. That is why this setter notifies every one of them.
                if (_unitsystemid.Equals(value)) return;
                _unitsystemid = value;
                NotifyOfPropertyChange("UnitSystem");
                NotifyOfPropertyChange("FromTillStepYaxisNrOfDecimals");
                NotifyOfPropertyChange("ParameterUnitPostfixYaxis");
                NotifyOfPropertyChange("NutrientUnitPostfixYaxis");
                NotifyOfPropertyChange("FromTillStepXaxisNrOfDecimals");
                NotifyOfPropertyChange("ParameterUnitPostfixXaxis");
                NotifyOfPropertyChange("NutrientUnitPostfixXaxis");
                NotifyOfPropertyChange("FromTillStepZaxisNrOfDecimals");
                NotifyOfPropertyChange("ParameterUnitPostfixZaxis");
                NotifyOfPropertyChange("NutrientUnitPostfixZaxis");
                NotifyOfPropertyChange("ResultParameterUnitPostfix");
                NotifyOfPropertyChange("UnitSystemId");
            }
        }

        [JsonIgnore]
        public ListUnitSystem UnitSystem => GetListObject<ListUnitSystem>(UnitSystemId, true);

        public int? CurrencyId
        {
            get { return _currencyid; }
            set
            {
                // Currency and PriceWeightUnit together make up the price postfix text, so either
                // one changing refreshes the price postfix of all three axes.
                if (_currencyid.Equals(value)) return;
                _currencyid = value;
                NotifyOfPropertyChange("Currency");
                NotifyOfPropertyChange("IngredientPricePostfixYaxis");
                NotifyOfPropertyChange("IngredientPricePostfixXaxis");
                NotifyOfPropertyChange("IngredientPricePostfixZaxis");
                NotifyOfPropertyChange("CurrencyId");
            }
        }

        [JsonIgnore]
        public ListUnit Currency => GetListObject<ListUnit>(CurrencyId, true);

        public int? PriceWeightUnitId
        {
            get { return _priceweightunitid; }
            set
            {
                if (_priceweightunitid.Equals(value)) return;
                _priceweightunitid = value;
                NotifyOfPropertyChange("PriceWeightUnit");
                NotifyOfPropertyChange("IngredientPricePostfixYaxis");
                NotifyOfPropertyChange("IngredientPricePostfixXaxis");
                NotifyOfPropertyChange("IngredientPricePostfixZaxis");
                NotifyOfPropertyChange("PriceWeightUnitId");
            }
        }

        [JsonIgnore]
        public ListUnit PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId, true);

        [JsonIgnore]
        public int PriceValuesDecimals
        {
            // This value has JsonIgnore and no DatabaseField. It is used as the decimals of any
            // axis in price mode, whatever ingredient, nutrient or parameter is set.
            get { return _pricevaluesdecimals; }
            set
            {
                if (_pricevaluesdecimals.Equals(value)) return;
                _pricevaluesdecimals = value;
                NotifyOfPropertyChange("FromTillStepYaxisNrOfDecimals");
                NotifyOfPropertyChange("FromTillStepXaxisNrOfDecimals");
                NotifyOfPropertyChange("FromTillStepZaxisNrOfDecimals");
                NotifyOfPropertyChange("PriceValuesDecimals");
            }
        }

        /// <summary>
        /// Parameterisation Yaxis
        /// </summary>

        [ProtectedField]
        [DatabaseField]
        [EnumNameField("ParametricsByDomainTypeYaxis")]
        public string ParametricsByDomainTypeNameYaxis
        {
            // The Y axis domain type name decides between ingredient and parameter mode through
            // ShowParametricsByIngredientYaxis and ShowParametricsByParameterYaxis.
            get { return _parametricsbydomaintypenameyaxis; }
            set
            {
                if (string.Equals(_parametricsbydomaintypenameyaxis, value, StringComparison.Ordinal)) return;
                _parametricsbydomaintypenameyaxis = value;
                NotifyOfPropertyChange("ParametricsByDomainTypeYaxis");
                NotifyOfPropertyChange("ShowParametricsByIngredientYaxis");
                NotifyOfPropertyChange("ShowParametricsByParameterYaxis");
                NotifyOfPropertyChange("ParametricsByDomainTypeNameYaxis");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType ParametricsByDomainTypeYaxis => NorrorelDomainType.GetByName(ParametricsByDomainTypeNameYaxis);

        [ProtectedField]
        [DatabaseField]
        [EnumNameField("ParametricsIngredientByYaxis")]
        public string ParametricsIngredientByNameYaxis
        {
            get { return _parametricsingredientbynameyaxis; }
            set
            {
                // The ingredient-by mode name is compared with the Price and Nutrient names. It
                // drives whether a nutrient is required, editability, decimals and the price
                // postfix.
                if (string.Equals(_parametricsingredientbynameyaxis, value, StringComparison.Ordinal)) return;
                _parametricsingredientbynameyaxis = value;
                NotifyOfPropertyChange("ParametricsIngredientByYaxis");
                NotifyOfPropertyChange("NutrientYaxisIsRequired");
                NotifyOfPropertyChange("FromTillStepYaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepYaxisIsReadOnly");
                NotifyOfPropertyChange("FromTillStepYaxisNrOfDecimals");
                NotifyOfPropertyChange("IngredientPricePostfixYaxis");
                NotifyOfPropertyChange("ParametricsIngredientByNameYaxis");
            }
        }

        [JsonIgnore]
        public BestmixParametricsIngredientBy ParametricsIngredientByYaxis => BestmixParametricsIngredientBy.GetByName(ParametricsIngredientByNameYaxis);

        [DatabaseField]
        [FieldToken("Field_Ingredient")]
        public int? IngredientIdYaxis
        {
            get { return _ingredientidyaxis; }
            set
            {
                // The stored ingredient id only refreshes the resolved ingredient and its report
                // wrapper. Editability and the required checks read the overlay object instead,
                // and this class never syncs the two.
                if (_ingredientidyaxis.Equals(value)) return;
                _ingredientidyaxis = value;
                NotifyOfPropertyChange("IngredientYaxis");
                NotifyOfPropertyChange("ReportIngredientYaxis");
                NotifyOfPropertyChange("IngredientIdYaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Ingredient")]
        public ListIngredient IngredientYaxis => GetListObject<ListIngredient>(IngredientIdYaxis, true);

        [JsonIgnore]
        [FieldToken("Field_IngredientCustomer")]
        public IngredientWithCustomerOverlay IngredientWithCustomerOverlayYaxis
        {
            get { return _ingredientwithcustomeroverlayyaxis; }
            set
            {
                // object.Equals covers null on either side and uses the overlay's own Equals when
                // it overrides one. The overlay is JsonIgnore and has no DatabaseField, so it has
                // to be assigned separately from IngredientIdYaxis.
                if (Equals(_ingredientwithcustomeroverlayyaxis, value)) return;
                _ingredientwithcustomeroverlayyaxis = value;
                NotifyOfPropertyChange("IngredientYaxisIsEmpty");
                NotifyOfPropertyChange("NutrientYaxisIsRequired");
                NotifyOfPropertyChange("FromTillStepYaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepYaxisIsReadOnly");
                NotifyOfPropertyChange("IngredientPricePostfixYaxis");
                NotifyOfPropertyChange("IngredientWithCustomerOverlayYaxis");
            }
        }

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int? NutrientIdYaxis
        {
            get { return _nutrientidyaxis; }
            set
            {
                // Setting a nutrient id makes the axis editable on its own, and it gives the
                // nutrient precedence over the parameter when decimals are chosen.
                if (_nutrientidyaxis.Equals(value)) return;
                _nutrientidyaxis = value;
                NotifyOfPropertyChange("NutrientYaxis");
                NotifyOfPropertyChange("FromTillStepYaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepYaxisIsReadOnly");
                NotifyOfPropertyChange("FromTillStepYaxisNrOfDecimals");
                NotifyOfPropertyChange("NutrientUnitPostfixYaxis");
                NotifyOfPropertyChange("NutrientIdYaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Nutrient")]
        public ListNutrient NutrientYaxis => GetListObject<ListNutrient>(NutrientIdYaxis, true);

        [ProtectedField]
        [DatabaseField]
        [EnumNameField("AnalysisBaseYaxis")]
        [FieldToken("Field_AnalysisBase")]
        public string AnalysisBaseNameYaxis
        {
            get { return _analysisbasenameyaxis; }
            set
            {
                // Only its own parsed form is notified. No computed property in this class reads
                // the analysis base.
                if (string.Equals(_analysisbasenameyaxis, value, StringComparison.Ordinal)) return;
                _analysisbasenameyaxis = value;
                NotifyOfPropertyChange("AnalysisBaseYaxis");
                NotifyOfPropertyChange("AnalysisBaseNameYaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_AnalysisBase")]
        public BestmixAnalysisBase AnalysisBaseYaxis => BestmixAnalysisBase.GetByName(AnalysisBaseNameYaxis);

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public int? ParameterIdYaxis
        {
            get { return _parameteridyaxis; }
            set
            {
                // A non-null parameter id also makes the axis editable in any mode, and it sets
                // the parameter unit postfix and the parameter's decimals.
                if (_parameteridyaxis.Equals(value)) return;
                _parameteridyaxis = value;
                NotifyOfPropertyChange("ParameterYaxis");
                NotifyOfPropertyChange("FromTillStepYaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepYaxisIsReadOnly");
                NotifyOfPropertyChange("FromTillStepYaxisNrOfDecimals");
                NotifyOfPropertyChange("ParameterUnitPostfixYaxis");
                NotifyOfPropertyChange("ParameterIdYaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Parameter")]
        public ListParameter ParameterYaxis => GetListObject<ListParameter>(ParameterIdYaxis, true);

        public double? VisualFromYaxis
        {
            get { return _visualfromyaxis; }
            set
            {
                // Visual from, till and step changes refresh NrOfStepsYaxis. Their stored
                // counterparts do not.
                if (_visualfromyaxis.Equals(value)) return;
                _visualfromyaxis = value;
                NotifyOfPropertyChange("NrOfStepsYaxis");
                NotifyOfPropertyChange("VisualFromYaxis");
            }
        }

        [FieldToken("Field_From")]
        [DatabaseField]
        public double? FromYaxis
        {
            get { return _fromyaxis; }
            set
            {
                // The stored value only notifies itself. NrOfStepsYaxis and CheckYaxisValidity
                // read VisualFromYaxis, not this one.
                if (_fromyaxis.Equals(value)) return;
                _fromyaxis = value;
                NotifyOfPropertyChange("FromYaxis");
            }
        }


        public double? VisualTillYaxis
        {
            get { return _visualtillyaxis; }
            set
            {
                if (_visualtillyaxis.Equals(value)) return;
                _visualtillyaxis = value;
                NotifyOfPropertyChange("NrOfStepsYaxis");
                NotifyOfPropertyChange("VisualTillYaxis");
            }
        }

        [FieldToken("Field_Till")]
        [DatabaseField]
        public double? TillYaxis
        {
            get { return _tillyaxis; }
            set
            {
                if (_tillyaxis.Equals(value)) return;
                _tillyaxis = value;
                NotifyOfPropertyChange("TillYaxis");
            }
        }


        public double? VisualStepYaxis
        {
            get { return _visualstepyaxis; }
            set
            {
                if (_visualstepyaxis.Equals(value)) return;
                _visualstepyaxis = value;
                NotifyOfPropertyChange("NrOfStepsYaxis");
                NotifyOfPropertyChange("VisualStepYaxis");
            }
        }

        [FieldToken("Field_Step")]
        [DatabaseField]
        public double? StepYaxis
        {
            get { return _stepyaxis; }
            set
            {
                if (_stepyaxis.Equals(value)) return;
                _stepyaxis = value;
                NotifyOfPropertyChange("StepYaxis");
            }
        }

        [JsonIgnore]
        public double NrOfStepsYaxis
        {
            get
            {
                // A missing visual from, till or step yields 0 steps instead of a partial result.
                if (VisualFromYaxis == null ||
                    VisualTillYaxis == null ||
                    VisualStepYaxis == null)
                {
                    return 0;
                }

                // The count is |till - from| / step + 1, with no rounding. For example, 0 to 10
                // step 2 gives 6, and step 3 gives 4.333. Because of Abs, swapping from and till
                // gives the same count. A negative step gives a negative count. Under double
                // division a zero step gives infinity, or NaN when from equals till, rather than
                // an exception.
                return (Math.Abs(VisualTillYaxis.Value - VisualFromYaxis.Value) / VisualStepYaxis.Value) + 1;
            }
        }

        /// <summary>
        /// The cast to NorrorelEnum exposes Name for the comparison. A null name or any other name
        /// counts as parameter mode.
        /// </summary>
        [JsonIgnore]
        public bool ShowParametricsByIngredientYaxis => ParametricsByDomainTypeNameYaxis == ((NorrorelEnum)BestmixDomainType.Ingredient).Name;

        [JsonIgnore]
        public bool ShowParametricsByParameterYaxis => !ShowParametricsByIngredientYaxis;

        /// <summary>
        /// Emptiness is judged on the overlay object, not on IngredientIdYaxis.
        /// </summary>
        [JsonIgnore]
        public bool IngredientYaxisIsEmpty => IngredientWithCustomerOverlayYaxis == null;

        [JsonIgnore]
        public bool NutrientYaxisIsRequired
            =>
                !IngredientYaxisIsEmpty &&
                ParametricsIngredientByNameYaxis == BestmixParametricsIngredientBy.Nutrient.Name;

        [JsonIgnore]
        public bool FromTillStepYaxisIsEditable
        {
            get
            {
                // Because && binds tighter than ||, this reads as (Price mode and overlay set) or
                // nutrient set or parameter set. For example, Nutrient mode with an overlay but no
                // nutrient id gives false, while any non-null ParameterIdYaxis gives true whatever
                // the mode.
                if (
                    ParametricsIngredientByNameYaxis == BestmixParametricsIngredientBy.Price.Name &&
                    IngredientWithCustomerOverlayYaxis != null || NutrientIdYaxis != null || ParameterIdYaxis != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Always the inverse of FromTillStepYaxisIsEditable, which is why every setter that
        /// notifies one also notifies the other.
        /// </summary>
        [JsonIgnore]
        public bool FromTillStepYaxisIsReadOnly => !FromTillStepYaxisIsEditable;

        [JsonIgnore]
        public int? FromTillStepYaxisNrOfDecimals
        {
            get
            {
                // Price mode comes first and returns PriceValuesDecimals even when a nutrient or
                // parameter id is also set.
                if (ParametricsIngredientByNameYaxis == BestmixParametricsIngredientBy.Price.Name)
                {
                    return PriceValuesDecimals;
                }

                // A nutrient wins over a parameter. With neither, the result is null. A missing
                // unit system, parameter entry or formatter also yields null through the ?. chain.
                if (NutrientIdYaxis == null)
                {
                    if (ParameterIdYaxis == null)
                    {
                        return null;
                    }
                    return UnitSystem?
                        .GetParameterDecimalValue(ParameterIdYaxis)?
                        .NumberOfDecimals;
                }
                return UnitSystem?.GetFormatter(NutrientIdYaxis)?.WeightBaseNumberOfDecimals;
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken IngredientPricePostfixYaxis
        {
            get
            {
                if (
                    IngredientWithCustomerOverlayYaxis != null &&
                    ParametricsIngredientByNameYaxis == BestmixParametricsIngredientBy.Price.Name)
                {
                    // Produces "<currency> / <weight unit>". A null description interpolates as an
                    // empty string, so with no currency the text starts with " / ".
                    return NorrorelTranslateToken.FromText($"{Currency?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription}");
                }

                // Y and Z return Empty here, while the X axis returns NullToken in the same place.
                return NorrorelTranslateToken.Empty;
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken ParameterUnitPostfixYaxis
        {
            get
            {
                // With a parameter id set, the text comes from the unit system's parameter entry.
                // It may be null when the unit system or the entry is missing.
                if (ParameterIdYaxis == null)
                {
                    return NorrorelTranslateToken.Empty;
                }

                return NorrorelTranslateToken.FromText(
                    UnitSystem?
                        .GetParameterDecimalValue(ParameterIdYaxis)?.ParameterUnit?.DescriptionOrNoDescription);
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken NutrientUnitPostfixYaxis
        {
            get
            {
                // Uses the formatter's weight-base unit, matching the weight-base decimals that
                // FromTillStepYaxisNrOfDecimals reads from the same formatter.
                if (NutrientIdYaxis == null)
                {
                    return NorrorelTranslateToken.Empty;
                }

                return NorrorelTranslateToken.FromText(UnitSystem?.GetFormatter(NutrientIdYaxis)?.WeightBaseUnit?.DescriptionOrNoDescription);
            }
        }

        /// <summary>
        /// Parameterisation Xaxis
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [EnumNameField("ParametricsByDomainTypeXaxis")]
        public string ParametricsByDomainTypeNameXaxis
        {
            // Same role as the Y axis domain type name: it chooses between ingredient and
            // parameter mode for X.
            get { return _parametricsbydomaintypenamexaxis; }
            set
            {
                if (string.Equals(_parametricsbydomaintypenamexaxis, value, StringComparison.Ordinal)) return;
                _parametricsbydomaintypenamexaxis = value;
                NotifyOfPropertyChange("ParametricsByDomainTypeXaxis");
                NotifyOfPropertyChange("ShowParametricsByIngredientXaxis");
                NotifyOfPropertyChange("ShowParametricsByParameterXaxis");
                NotifyOfPropertyChange("ParametricsByDomainTypeNameXaxis");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType ParametricsByDomainTypeXaxis => NorrorelDomainType.GetByName(ParametricsByDomainTypeNameXaxis);

        [ProtectedField]
        [DatabaseField]
        [EnumNameField("ParametricsIngredientByXaxis")]
        public string ParametricsIngredientByNameXaxis
        {
            get { return _parametricsingredientbynamexaxis; }
            set
            {
                // Drives the same set of X axis properties as its Y counterpart does for Y.
                if (string.Equals(_parametricsingredientbynamexaxis, value, StringComparison.Ordinal)) return;
                _parametricsingredientbynamexaxis = value;
                NotifyOfPropertyChange("ParametricsIngredientByXaxis");
                NotifyOfPropertyChange("NutrientXaxisIsRequired");
                NotifyOfPropertyChange("FromTillStepXaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepXaxisIsReadOnly");
                NotifyOfPropertyChange("FromTillStepXaxisNrOfDecimals");
                NotifyOfPropertyChange("IngredientPricePostfixXaxis");
                NotifyOfPropertyChange("ParametricsIngredientByNameXaxis");
            }
        }

        [JsonIgnore]
        public BestmixParametricsIngredientBy ParametricsIngredientByXaxis => BestmixParametricsIngredientBy.GetByName(ParametricsIngredientByNameXaxis);

        [DatabaseField]
        [FieldToken("Field_Ingredient")]
        public int? IngredientIdXaxis
        {
            get { return _ingredientidxaxis; }
            set
            {
                // As on Y, this id does not feed editability. IngredientWithCustomerOverlayXaxis
                // does.
                if (_ingredientidxaxis.Equals(value)) return;
                _ingredientidxaxis = value;
                NotifyOfPropertyChange("IngredientXaxis");
                NotifyOfPropertyChange("ReportIngredientXaxis");
                NotifyOfPropertyChange("IngredientIdXaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_IngredientCustomer")]
        public IngredientWithCustomerOverlay IngredientWithCustomerOverlayXaxis
        {
            get { return _ingredientwithcustomeroverlayxaxis; }
            set
            {
                // The X overlay is set independently of IngredientIdXaxis and is not part of the
                // JSON.
                if (Equals(_ingredientwithcustomeroverlayxaxis, value)) return;
                _ingredientwithcustomeroverlayxaxis = value;
                NotifyOfPropertyChange("IngredientXaxisIsEmpty");
                NotifyOfPropertyChange("NutrientXaxisIsRequired");
                NotifyOfPropertyChange("FromTillStepXaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepXaxisIsReadOnly");
                NotifyOfPropertyChange("IngredientPricePostfixXaxis");
                NotifyOfPropertyChange("IngredientWithCustomerOverlayXaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Ingredient")]
        public ListIngredient IngredientXaxis => GetListObject<ListIngredient>(IngredientIdXaxis, true);

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int? NutrientIdXaxis
        {
            get { return _nutrientidxaxis; }
            set
            {
                if (_nutrientidxaxis.Equals(value)) return;
                _nutrientidxaxis = value;
                NotifyOfPropertyChange("NutrientXaxis");
                NotifyOfPropertyChange("FromTillStepXaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepXaxisIsReadOnly");
                NotifyOfPropertyChange("FromTillStepXaxisNrOfDecimals");
                NotifyOfPropertyChange("NutrientUnitPostfixXaxis");
                NotifyOfPropertyChange("NutrientIdXaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Nutrient")]
        public ListNutrient NutrientXaxis => GetListObject<ListNutrient>(NutrientIdXaxis, true);

        [ProtectedField]
        [DatabaseField]
        [EnumNameField("AnalysisBaseXaxis")]
        [FieldToken("Field_AnalysisBase")]
        public string AnalysisBaseNameXaxis
        {
            get { return _analysisbasenamexaxis; }
            set
            {
                if (string.Equals(_analysisbasenamexaxis, value, StringComparison.Ordinal)) return;
                _analysisbasenamexaxis = value;
                NotifyOfPropertyChange("AnalysisBaseXaxis");
                NotifyOfPropertyChange("AnalysisBaseNameXaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_AnalysisBase")]
        public BestmixAnalysisBase AnalysisBaseXaxis => BestmixAnalysisBase.GetByName(AnalysisBaseNameXaxis);
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public int? ParameterIdXaxis
        {
            get { return _parameteridxaxis; }
            set
            {
                if (_parameteridxaxis.Equals(value)) return;
                _parameteridxaxis = value;
                NotifyOfPropertyChange("ParameterXaxis");
                NotifyOfPropertyChange("FromTillStepXaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepXaxisIsReadOnly");
                NotifyOfPropertyChange("FromTillStepXaxisNrOfDecimals");
                NotifyOfPropertyChange("ParameterUnitPostfixXaxis");
                NotifyOfPropertyChange("ParameterIdXaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Parameter")]
        public ListParameter ParameterXaxis => GetListObject<ListParameter>(ParameterIdXaxis, true);

        public double? VisualFromXaxis
        {
            get { return _visualfromxaxis; }
            set
            {
                if (_visualfromxaxis.Equals(value)) return;
                _visualfromxaxis = value;
                // Only the visual X values refresh NrOfStepsXaxis.
                NotifyOfPropertyChange("NrOfStepsXaxis");
                NotifyOfPropertyChange("VisualFromXaxis");
            }
        }

        [FieldToken("Field_From")]
        [DatabaseField]
        public double? FromXaxis
        {
            get { return _fromxaxis; }
            set
            {
                if (_fromxaxis.Equals(value)) return;
                _fromxaxis = value;
                NotifyOfPropertyChange("FromXaxis");
            }
        }


        public double? VisualTillXaxis
        {
            get { return _visualtillxaxis; }
            set
            {
                if (_visualtillxaxis.Equals(value)) return;
                _visualtillxaxis = value;
                NotifyOfPropertyChange("NrOfStepsXaxis");
                NotifyOfPropertyChange("VisualTillXaxis");
            }
        }

        [FieldToken("Field_Till")]
        [DatabaseField]
        public double? TillXaxis
        {
            get { return _tillxaxis; }
            set
            {
                if (_tillxaxis.Equals(value)) return;
                _tillxaxis = value;
                NotifyOfPropertyChange("TillXaxis");
            }
        }


        public double? VisualStepXaxis
        {
            get { return _visualstepxaxis; }
            set
            {
                if (_visualstepxaxis.Equals(value)) return;
                _visualstepxaxis = value;
                NotifyOfPropertyChange("NrOfStepsXaxis");
                NotifyOfPropertyChange("VisualStepXaxis");
            }
        }

        [FieldToken("Field_Step")]
        [DatabaseField]
        public double? StepXaxis
        {
            get { return _stepxaxis; }
            set
            {
                if (_stepxaxis.Equals(value)) return;
                _stepxaxis = value;
                NotifyOfPropertyChange("StepXaxis");
            }
        }

        [JsonIgnore]
        public double NrOfStepsXaxis
        {
            get
            {
                if (VisualFromXaxis == null ||
                    VisualTillXaxis == null ||
                    VisualStepXaxis == null)
                {
                    return 0;
                }

                // Same formula as on Y. For example, -5 to 5 step 2.5 gives 10 / 2.5 + 1 = 5.
                return (Math.Abs(VisualTillXaxis.Value - VisualFromXaxis.Value) / VisualStepXaxis.Value) + 1;
            }
        }

        [JsonIgnore]
        public bool ShowParametricsByIngredientXaxis => ParametricsByDomainTypeNameXaxis == ((NorrorelEnum)BestmixDomainType.Ingredient).Name;

        [JsonIgnore]
        public bool ShowParametricsByParameterXaxis => !ShowParametricsByIngredientXaxis;

        [JsonIgnore]
        public bool IngredientXaxisIsEmpty => IngredientWithCustomerOverlayXaxis == null;

        [JsonIgnore]
        public bool NutrientXaxisIsRequired
            =>
                !IngredientXaxisIsEmpty &&
                ParametricsIngredientByNameXaxis == BestmixParametricsIngredientBy.Nutrient.Name;

        [JsonIgnore]
        public bool FromTillStepXaxisIsEditable
        {
            get
            {
                // Same precedence as on Y: (Price and overlay) or nutrient set or parameter set.
                if (
                    ParametricsIngredientByNameXaxis == BestmixParametricsIngredientBy.Price.Name &&
                    IngredientWithCustomerOverlayXaxis != null || NutrientIdXaxis != null || ParameterIdXaxis != null)
                {
                    return true;
                }

                return false;
            }
        }

        [JsonIgnore]
        public bool FromTillStepXaxisIsReadOnly => !FromTillStepXaxisIsEditable;

        [JsonIgnore]
        public int? FromTillStepXaxisNrOfDecimals
        {
            get
            {
                // Price mode wins, then nutrient, then parameter, and with none set the result is
                // null.
                if (ParametricsIngredientByNameXaxis == BestmixParametricsIngredientBy.Price.Name)
                {
                    return PriceValuesDecimals;
                }

                if (NutrientIdXaxis == null)
                {
                    if (ParameterIdXaxis == null)
                    {
                        return null;
                    }
                    return UnitSystem?
                        .GetParameterDecimalValue(ParameterIdXaxis)?
                        .NumberOfDecimals;
                }
                return UnitSystem?.GetFormatter(NutrientIdXaxis)?.WeightBaseNumberOfDecimals;
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken IngredientPricePostfixXaxis
        {
            get
            {
                if (
                    IngredientWithCustomerOverlayXaxis != null &&
                    ParametricsIngredientByNameXaxis == BestmixParametricsIngredientBy.Price.Name)
                {
                    return NorrorelTranslateToken.FromText($"{Currency?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription}");
                }

                // The X axis returns NullToken where Y and Z return Empty. Callers that compare
                // these tokens see different values for an unset X postfix.
                return NorrorelTranslateToken.NullToken;
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken ParameterUnitPostfixXaxis
        {
            get
            {
                if (ParameterIdXaxis == null)
                {
                    // NullToken for an unset X parameter, where Y and Z return Empty.
                    return NorrorelTranslateToken.NullToken;
                }

                return NorrorelTranslateToken.FromText(
                    UnitSystem?
                        .GetParameterDecimalValue(ParameterIdXaxis)?.ParameterUnit?.DescriptionOrNoDescription);
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken NutrientUnitPostfixXaxis
        {
            get
            {
                if (NutrientIdXaxis == null)
                {
                    // NullToken for an unset X nutrient, where Y and Z return Empty.
                    return NorrorelTranslateToken.NullToken;
                }

                return NorrorelTranslateToken.FromText(UnitSystem?.GetFormatter(NutrientIdXaxis)?.WeightBaseUnit?.DescriptionOrNoDescription);
            }
        }

        /// <summary>
        /// Parameterisation Zaxis
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [EnumNameField("ParametricsByDomainTypeZaxis")]
        public string ParametricsByDomainTypeNameZaxis
        {
            // Same role as on Y and X: it chooses between ingredient and parameter mode for Z.
            get { return _parametricsbydomaintypenamezaxis; }
            set
            {
                if (string.Equals(_parametricsbydomaintypenamezaxis, value, StringComparison.Ordinal)) return;
                _parametricsbydomaintypenamezaxis = value;
                NotifyOfPropertyChange("ParametricsByDomainTypeZaxis");
                NotifyOfPropertyChange("ShowParametricsByIngredientZaxis");
                NotifyOfPropertyChange("ShowParametricsByParameterZaxis");
                NotifyOfPropertyChange("ParametricsByDomainTypeNameZaxis");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType ParametricsByDomainTypeZaxis => NorrorelDomainType.GetByName(ParametricsByDomainTypeNameZaxis);

        [ProtectedField]
        [DatabaseField]
        [EnumNameField("ParametricsIngredientByZaxis")]
        public string ParametricsIngredientByNameZaxis
        {
            get { return _parametricsingredientbynamezaxis; }
            set
            {
                // Drives the same set of Z axis properties as on the other two axes.
                if (string.Equals(_parametricsingredientbynamezaxis, value, StringComparison.Ordinal)) return;
                _parametricsingredientbynamezaxis = value;
                NotifyOfPropertyChange("ParametricsIngredientByZaxis");
                NotifyOfPropertyChange("NutrientZaxisIsRequired");
                NotifyOfPropertyChange("FromTillStepZaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepZaxisIsReadOnly");
                NotifyOfPropertyChange("FromTillStepZaxisNrOfDecimals");
                NotifyOfPropertyChange("IngredientPricePostfixZaxis");
                NotifyOfPropertyChange("ParametricsIngredientByNameZaxis");
            }
        }
        [JsonIgnore]
        public BestmixParametricsIngredientBy ParametricsIngredientByZaxis => BestmixParametricsIngredientBy.GetByName(ParametricsIngredientByNameZaxis);

        [DatabaseField]
        [FieldToken("Field_Ingredient")]
        public int? IngredientIdZaxis
        {
            get { return _ingredientidzaxis; }
            set
            {
                if (_ingredientidzaxis.Equals(value)) return;
                _ingredientidzaxis = value;
                NotifyOfPropertyChange("IngredientZaxis");
                NotifyOfPropertyChange("ReportIngredientZaxis");
                NotifyOfPropertyChange("IngredientIdZaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Ingredient")]
        public ListIngredient IngredientZaxis => GetListObject<ListIngredient>(IngredientIdZaxis, true);

        [JsonIgnore]
        [FieldToken("Field_IngredientCustomer")]
        public IngredientWithCustomerOverlay IngredientWithCustomerOverlayZaxis
        {
            get { return _ingredientwithcustomeroverlayzaxis; }
            set
            {
                // The Z overlay is set independently of IngredientIdZaxis and is not part of the
                // JSON.
                if (Equals(_ingredientwithcustomeroverlayzaxis, value)) return;
                _ingredientwithcustomeroverlayzaxis = value;
                NotifyOfPropertyChange("IngredientZaxisIsEmpty");
                NotifyOfPropertyChange("NutrientZaxisIsRequired");
                NotifyOfPropertyChange("FromTillStepZaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepZaxisIsReadOnly");
                NotifyOfPropertyChange("IngredientPricePostfixZaxis");
                NotifyOfPropertyChange("IngredientWithCustomerOverlayZaxis");
            }
        }

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int? NutrientIdZaxis
        {
            get { return _nutrientidzaxis; }
            set
            {
                if (_nutrientidzaxis.Equals(value)) return;
                _nutrientidzaxis = value;
                NotifyOfPropertyChange("NutrientZaxis");
                NotifyOfPropertyChange("FromTillStepZaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepZaxisIsReadOnly");
                NotifyOfPropertyChange("FromTillStepZaxisNrOfDecimals");
                NotifyOfPropertyChange("NutrientUnitPostfixZaxis");
                NotifyOfPropertyChange("NutrientIdZaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Nutrient")]
        public ListNutrient NutrientZaxis => GetListObject<ListNutrient>(NutrientIdZaxis, true);

        [ProtectedField]
        [DatabaseField]
        [EnumNameField("AnalysisBaseZaxis")]
        [FieldToken("Field_AnalysisBase")]
        public string AnalysisBaseNameZaxis
        {
            get { return _analysisbasenamezaxis; }
            set
            {
                if (string.Equals(_analysisbasenamezaxis, value, StringComparison.Ordinal)) return;
                _analysisbasenamezaxis = value;
                NotifyOfPropertyChange("AnalysisBaseZaxis");
                NotifyOfPropertyChange("AnalysisBaseNameZaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_AnalysisBase")]
        public BestmixAnalysisBase AnalysisBaseZaxis => BestmixAnalysisBase.GetByName(AnalysisBaseNameZaxis);

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public int? ParameterIdZaxis
        {
            get { return _parameteridzaxis; }
            set
            {
                if (_parameteridzaxis.Equals(value)) return;
                _parameteridzaxis = value;
                NotifyOfPropertyChange("ParameterZaxis");
                NotifyOfPropertyChange("FromTillStepZaxisIsEditable");
                NotifyOfPropertyChange("FromTillStepZaxisIsReadOnly");
                NotifyOfPropertyChange("FromTillStepZaxisNrOfDecimals");
                NotifyOfPropertyChange("ParameterUnitPostfixZaxis");
                NotifyOfPropertyChange("ParameterIdZaxis");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Parameter")]
        public ListParameter ParameterZaxis => GetListObject<ListParameter>(ParameterIdZaxis, true);

        public double? VisualFromZaxis
        {
            get { return _visualfromzaxis; }
            set
            {
                if (_visualfromzaxis.Equals(value)) return;
                _visualfromzaxis = value;
                // Only the visual Z values refresh NrOfStepsZaxis. The stored FromZaxis, TillZaxis
                // and StepZaxis do not.
                NotifyOfPropertyChange("NrOfStepsZaxis");
                NotifyOfPropertyChange("VisualFromZaxis");
            }
        }

        [FieldToken("Field_From")]
        [DatabaseField]
        public double? FromZaxis
        {
            get { return _fromzaxis; }
            set
            {
                if (_fromzaxis.Equals(value)) return;
                _fromzaxis = value;
                NotifyOfPropertyChange("FromZaxis");
            }
        }

        public double? VisualTillZaxis
        {
            get { return _visualtillzaxis; }
            set
            {
                if (_visualtillzaxis.Equals(value)) return;
                _visualtillzaxis = value;
                NotifyOfPropertyChange("NrOfStepsZaxis");
                NotifyOfPropertyChange("VisualTillZaxis");
            }
        }

        [FieldToken("Field_Till")]
        [DatabaseField]
        public double? TillZaxis
        {
            get { return _tillzaxis; }
            set
            {
                if (_tillzaxis.Equals(value)) return;
                _tillzaxis = value;
                NotifyOfPropertyChange("TillZaxis");
            }
        }


        public double? VisualStepZaxis
        {
            get { return _visualstepzaxis; }
            set
            {
                if (_visualstepzaxis.Equals(value)) return;
                _visualstepzaxis = value;
                NotifyOfPropertyChange("NrOfStepsZaxis");
                NotifyOfPropertyChange("VisualStepZaxis");
            }
        }

        [FieldToken("Field_Step")]
        [DatabaseField]
        public double? StepZaxis
        {
            get { return _stepzaxis; }
            set
            {
                if (_stepzaxis.Equals(value)) return;
                _stepzaxis = value;
                NotifyOfPropertyChange("StepZaxis");
            }
        }

        [JsonIgnore]
        public double NrOfStepsZaxis
        {
            get
            {
                if (VisualFromZaxis == null ||
                    VisualTillZaxis == null ||
                    VisualStepZaxis == null)
                {
                    return 0;
                }

                // Same formula as on Y and X. For example, 1 to 2 step 0.25 gives 5.
                return (Math.Abs(VisualTillZaxis.Value - VisualFromZaxis.Value) / VisualStepZaxis.Value) + 1;
            }
        }

        [JsonIgnore]
        public bool ShowParametricsByIngredientZaxis => ParametricsByDomainTypeNameZaxis == ((NorrorelEnum)BestmixDomainType.Ingredient).Name;

        [JsonIgnore]
        public bool ShowParametricsByParameterZaxis => !ShowParametricsByIngredientZaxis;

        [JsonIgnore]
        public bool IngredientZaxisIsEmpty => IngredientWithCustomerOverlayZaxis == null;

        [JsonIgnore]
        public bool NutrientZaxisIsRequired
            =>
                !IngredientZaxisIsEmpty &&
                ParametricsIngredientByNameZaxis == BestmixParametricsIngredientBy.Nutrient.Name;

        [JsonIgnore]
        public bool FromTillStepZaxisIsEditable
        {
            get
            {
                // Same precedence as on Y: (Price and overlay) or nutrient set or parameter set.
                if (
                    ParametricsIngredientByNameZaxis == BestmixParametricsIngredientBy.Price.Name &&
                    IngredientWithCustomerOverlayZaxis != null || NutrientIdZaxis != null || ParameterIdZaxis != null)
                {
                    return true;
                }

                return false;
            }
        }

        [JsonIgnore]
        public bool FromTillStepZaxisIsReadOnly => !FromTillStepZaxisIsEditable;

        [JsonIgnore]
        public int? FromTillStepZaxisNrOfDecimals
        {
            get
            {
                // Price mode wins, then nutrient, then parameter, and with none set the result is
                // null.
                if (ParametricsIngredientByNameZaxis == BestmixParametricsIngredientBy.Price.Name)
                {
                    return PriceValuesDecimals;
                }

                if (NutrientIdZaxis == null)
                {
                    if (ParameterIdZaxis == null)
                    {
                        return null;
                    }
                    return UnitSystem?
                        .GetParameterDecimalValue(ParameterIdZaxis)?
                        .NumberOfDecimals;
                }
                return UnitSystem?.GetFormatter(NutrientIdZaxis)?.WeightBaseNumberOfDecimals;
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken IngredientPricePostfixZaxis
        {
            get
            {
                if (
                    IngredientWithCustomerOverlayZaxis != null &&
                    ParametricsIngredientByNameZaxis == BestmixParametricsIngredientBy.Price.Name)
                {
                    return NorrorelTranslateToken.FromText($"{Currency?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription}");
                }

                // Empty, as on Y, when there is no overlay or the axis is not in Price mode.
                return NorrorelTranslateToken.Empty;
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken ParameterUnitPostfixZaxis
        {
            get
            {
                if (ParameterIdZaxis == null)
                {
                    return NorrorelTranslateToken.Empty;
                }

                return NorrorelTranslateToken.FromText(
                    UnitSystem?
                        .GetParameterDecimalValue(ParameterIdZaxis)?.ParameterUnit?.DescriptionOrNoDescription);
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken NutrientUnitPostfixZaxis
        {
            get
            {
                if (NutrientIdZaxis == null)
                {
                    return NorrorelTranslateToken.Empty;
                }

                return NorrorelTranslateToken.FromText(UnitSystem?.GetFormatter(NutrientIdZaxis)?.WeightBaseUnit?.DescriptionOrNoDescription);
            }
        }

        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public int ResultParameterId
        {
            get { return _resultparameterid; }
            set
            {
                // The result parameter's unit postfix is read through UnitSystem, so both this id
                // and UnitSystemId refresh it.
                if (_resultparameterid.Equals(value)) return;
                _resultparameterid = value;
                NotifyOfPropertyChange("ResultParameter");
                NotifyOfPropertyChange("ResultParameterUnitPostfix");
                NotifyOfPropertyChange("ResultParameterId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Parameter")]
        public ListParameter ResultParameter => GetListObject<ListParameter>(ResultParameterId, true);

        [JsonIgnore]
        public NorrorelTranslateToken ResultParameterUnitPostfix
        {
            get
            {
                // 0 is the unset value of this non-nullable id, and it yields NullToken.
                if (ResultParameterId == 0)
                {
                    return NorrorelTranslateToken.NullToken;
                }

                return NorrorelTranslateToken.FromText(
                    UnitSystem?.GetParameterDecimalValue(ResultParameterId)?.ParameterUnit
                        ?.DescriptionOrNoDescription);
            }
        }

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_ReportConfiguration")]
        public int? ReportConfigurationId
        {
            get { return _reportconfigurationid; }
            set
            {
                // Only the resolved configuration and the id itself are notified. Nothing else in
                // this class reads it.
                if (_reportconfigurationid.Equals(value)) return;
                _reportconfigurationid = value;
                NotifyOfPropertyChange("ReportConfiguration");
                NotifyOfPropertyChange("ReportConfigurationId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_ReportConfiguration")]
        public ListConfiguration ReportConfiguration => GetListObject<ListConfiguration>(ReportConfigurationId, true);

        /// <summary>
        /// A new wrapper on every read, holding whatever IngredientYaxis returns. Two reads never
        /// give the same instance.
        /// </summary>
        [JsonIgnore]
        public ReportMaterial ReportIngredientYaxis => new ReportMaterial {Material = IngredientYaxis};

        [JsonIgnore]
        public ReportMaterial ReportIngredientXaxis => new ReportMaterial {Material = IngredientXaxis};

        [JsonIgnore]
        public ReportMaterial ReportIngredientZaxis => new ReportMaterial { Material = IngredientZaxis };

        public ReportParametricsData ReportData
        {
            get { return _report; }
            set
            {
                // Raises the interface-qualified name as well, so bindings made through
                // IHasReportData.ReportData refresh too, along with ReportParametricsResult.
                if (Equals(_report, value)) return;

                _report = value;

                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasReportData.ReportData");
                NotifyOfPropertyChange("ReportParametricsResult");
                NotifyOfPropertyChange("ReportData");
            }
        }

        IReportData IHasReportData.ReportData
        {
            get { return ReportData; }
            set
            {
                // Compares against the current report data through the interface view before
                // converting.
                if (Equals(((IHasReportData)this).ReportData, value)) return;

                // The as-cast stores null for any IReportData that is not a ReportParametricsData.
                // Assigning through ReportData also raises that setter's own notifications.
                ReportData = value as ReportParametricsData;

                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasReportData.ReportData");
            }
        }

        /// <summary>
        /// Reads through ReportData without a null check, so ReportData must be non-null. The
        /// constructor guarantees this until null is assigned.
        /// </summary>
        [JsonIgnore]
        public List<ParametricsEquationResult> ReportParametricsResult => ReportData.ReportParametricsResult;

        /// <summary>
        /// Null when the X axis values may be used, else the message that blocks them.
        /// </summary>
        public NorrorelTranslateToken CheckXaxisValidity()
            => CheckAxisValidity(FromTillStepXaxisIsEditable, VisualFromXaxis, VisualTillXaxis, VisualStepXaxis);

        /// <summary>
        /// Null when the Y axis values may be used, else the message that blocks them.
        /// </summary>
        public NorrorelTranslateToken CheckYaxisValidity()
            => CheckAxisValidity(FromTillStepYaxisIsEditable, VisualFromYaxis, VisualTillYaxis, VisualStepYaxis);

        /// <summary>
        /// Null when the Z axis values may be used, else the message that blocks them.
        /// </summary>
        public NorrorelTranslateToken CheckZaxisValidity()
            => CheckAxisValidity(FromTillStepZaxisIsEditable, VisualFromZaxis, VisualTillZaxis, VisualStepZaxis);

        /// <summary>
        /// The from, till and step rules of the optimization parametrics input: all three filled, a step
        /// other than 0, at most 100 steps, from not above till and no negative step. An axis with nothing
        /// chosen (no from, till and step to edit) has nothing to check.
        /// </summary>
        private static NorrorelTranslateToken CheckAxisValidity(bool fromTillStepIsEditable, double? from, double? till, double? step)
        {
            // An axis that is not editable passes whatever its visual values hold. No rule below
            // is applied to it.
            if (!fromTillStepIsEditable)
                return null;

            // A missing from, till or step on an editable axis gives the generic save-failed
            // token, not an axis-specific message.
            if (from == null || till == null || step == null)
                return NorrorelTranslateToken.MsgBox_SaveFailedNoValidState;

            // Anything below 0.00001 in magnitude counts as zero. For example, 0.000005 fails
            // here, while 0.00002 passes this check. This runs before the step count is
            // calculated.
            if (Math.Abs(step.Value) < 0.00001)
                return Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_StepIs0;

            // A null count is treated as 0 and passes. Exactly 100 steps is allowed. The checks
            // run in order and return the first failure, so input that breaks several rules
            // reports only the earliest one.
            if ((FromTillStep.CalculateNumberOfSteps(from.Value, till.Value, step) ?? 0) > 100)
                return Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_StepExceeds100;

            // from and till are known to be non-null here. Equal values pass, so a single-point
            // range is allowed.
            if (from > till)
                return Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_FromValueGreaterThanTill;

            // Only reached when from is not above till, so a negative step is rejected even for a
            // valid range.
            if (step < 0)
                return Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_StepIsNegative;

            // Null means every rule passed, which matches the not-editable result above.
            return null;
        }

    }
}
