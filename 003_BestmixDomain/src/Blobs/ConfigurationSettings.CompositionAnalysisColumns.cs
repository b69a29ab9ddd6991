using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// A bag of settings that define how different parts of the Bestmix application
    /// should behave.
    /// </summary>
    public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
    {
        [JsonProperty("ValWi")]
        [DatabaseField]
        [FieldToken("UILabel_With")]
        public string ValidateWith
        {
            // The raw name is what gets stored and serialized. ValidateWithDisplayValue is derived
            // from it, so both change together.
            get => rwb;
            set
            {
                // The comparison ignores case, so assigning a value that differs only in letter
                // case is a no-op. The stored spelling stays as it was and no change is announced.
                if (string.Equals(rwb, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                rwb = value;
                // The display value is derived from this field, so its listeners are told as well.
                // Without this, a bound label would keep showing the old constraint.
                NotifyOfPropertyChange(() => ValidateWithDisplayValue);
                NotifyOfPropertyChange(() => ValidateWith);
            }
        }

        /// <summary>
        /// This value is derived and not persisted: the JSON key and database field belong to
        /// ValidateType, not to this property.
        /// </summary>
        [JsonIgnore]
        public string RecipeNutrientDeviationReportValidateTypeDisplayValue
        {
            // If GetByName finds no matching entry for ValidateType, the raw ValidateType text is
            // shown instead. Unknown or legacy names therefore still display rather than coming
            // out empty.
            get =>
                BestmixRecipeNutrientDeviationReportValidateType.GetByName(ValidateType)?.DisplayValue ??
                ValidateType;

            // Assigning here never stores anything; the getter always recomputes from
            // ValidateType. A differing value only raises a change notification, so the binding
            // re-reads the derived text.
            set
            {
                // The comparison is against the current derived text, not a backing field, and
                // ignores case. Assigning the value the getter already returns raises nothing.
                if (string.Equals(RecipeNutrientDeviationReportValidateTypeDisplayValue, value,
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                NotifyOfPropertyChange(() => RecipeNutrientDeviationReportValidateTypeDisplayValue);
            }
        }

        /// <summary>
        /// This value is derived from ValidateWith and not persisted. To change what is saved, set
        /// ValidateWith instead.
        /// </summary>
        [JsonIgnore]
        public string ValidateWithDisplayValue
        {
            // If BestmixValidateWithConstraints has no entry for the stored name, the raw
            // ValidateWith text is returned instead, so the value is never dropped.
            get =>
                BestmixValidateWithConstraints.GetByName(ValidateWith)?.DisplayValue ??
                ValidateWith;

            // This setter does not change ValidateWith. It only announces a change, so the
            // displayed text is reread from the getter.
            set
            {
                // The comparison ignores case and is made against the derived text. An equal
                // assignment is silent.
                if (string.Equals(ValidateWithDisplayValue, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                NotifyOfPropertyChange(() => ValidateWithDisplayValue);
            }
        }

        /// <summary>
        /// The short JSON key is the persisted name; renaming the C# property is harmless, but
        /// changing "UpReIS" would orphan previously saved settings.
        /// </summary>
        [JsonProperty("UpReIS")]
        [DatabaseField]
        [FieldToken("UILabel_UpdateRecipesWithExceedingDeviations")]
        public bool UpdateRecipesWithExceedingDeviations
        {
            get => rwc;
            set
            {
                // Every flag setter returns early on an unchanged value. Rebinding the same value
                // therefore raises no notification and cannot trigger change-driven work
                // downstream.
                if (rwc == value)
                {
                    return;
                }

                rwc = value;
                NotifyOfPropertyChange(() => UpdateRecipesWithExceedingDeviations);
            }
        }

        /// <summary>
        /// The key "ShowNED" must stay stable for the same reason as the other short keys: existing
        /// serialized blobs are read by it.
        /// </summary>
        [JsonProperty("ShowNED")]
        [DatabaseField]
        [FieldToken("Field_OnlyShowNutrientsExceedingDeviations")]
        public bool OnlyShowNutrientsExceedingDeviations
        {
            get => rwd;
            set
            {
                if (rwd == value)
                {
                    return;
                }

                rwd = value;
                NotifyOfPropertyChange(() => OnlyShowNutrientsExceedingDeviations);
            }
        }

        [JsonProperty("Comp")]
        [DatabaseField]
        [FieldToken("Field_Composition")]
        public bool Composition
        {
            get => rwe;
            set
            {
                if (rwe == value)
                {
                    return;
                }

                rwe = value;
                NotifyOfPropertyChange(() => Composition);
            }
        }

        [JsonProperty("ConsComp")]
        [DatabaseField]
        [FieldToken("UiLabel_ConsolidatedComposition")]
        public bool ConsolidatedComposition
        {
            get => rwf;
            set
            {
                if (rwf == value)
                {
                    return;
                }

                rwf = value;
                NotifyOfPropertyChange(() => ConsolidatedComposition);
            }
        }

        [JsonProperty("Anal")]
        [DatabaseField]
        [FieldToken("Field_Analysis")]
        public bool Analysis
        {
            get => rwg;
            set
            {
                if (rwg == value)
                {
                    return;
                }

                rwg = value;
                NotifyOfPropertyChange(() => Analysis);
            }
        }

        /// <summary>
        /// This flag has no FieldToken, unlike most others here, so it carries no label token of
        /// its own.
        /// </summary>
        [JsonProperty("ComValType")]
        [DatabaseField]
        public bool CompositionValueType
        {
            get => rwh;
            set
            {
                if (rwh == value)
                {
                    return;
                }

                rwh = value;
                NotifyOfPropertyChange(() => CompositionValueType);
            }
        }

        /// <summary>
        /// This flag also has no FieldToken.
        /// </summary>
        [JsonProperty("ComType")]
        [DatabaseField]
        public bool CompositionType
        {
            get => rwi;
            set
            {
                if (rwi == value)
                {
                    return;
                }

                rwi = value;
                NotifyOfPropertyChange(() => CompositionType);
            }
        }

        /// <summary>
        /// The label token is the same one used by ConsolidatedCompositionIngoingWeight. Only the
        /// JSON key and property distinguish the two.
        /// </summary>
        [JsonProperty("CoIW")]
        [DatabaseField]
        [FieldToken("Field_IngoingWeight_Unit")]
        public bool CompositionIngoingWeight
        {
            get => rwj;
            set
            {
                if (rwj == value)
                {
                    return;
                }

                rwj = value;
                NotifyOfPropertyChange(() => CompositionIngoingWeight);
            }
        }

        [JsonProperty("CoRndBatch")]
        [DatabaseField]
        [FieldToken("Field_RoundedBatch")]
        public bool CompositionRoundedBatch
        {
            get => rwk;
            set
            {
                if (rwk == value)
                {
                    return;
                }

                rwk = value;
                NotifyOfPropertyChange(() => CompositionRoundedBatch);
            }
        }

        /// <summary>
        /// The JSON key mentions a composition type in a sub-recipe, while the label token refers
        /// to a percentage in the sub-recipe. The stored key is the part that must not change.
        /// </summary>
        [JsonProperty("CoCompTypeSubRec")]
        [DatabaseField]
        [FieldToken("Field_PercentageInSubRecipe")]
        public bool CompositionTypeInSubRecipe
        {
            get => rwl;
            set
            {
                if (rwl == value)
                {
                    return;
                }

                rwl = value;
                NotifyOfPropertyChange(() => CompositionTypeInSubRecipe);
            }
        }

        /// <summary>
        /// The key "ConsComType" is stored for ConsolidatedCompositionValueType, while
        /// ConsolidatedCompositionType uses "ConsComTp". Keep the two distinct; swapping them would
        /// swap saved values.
        /// </summary>
        [JsonProperty("ConsComType")]
        [DatabaseField]
        public bool ConsolidatedCompositionValueType
        {
            get => rwm;
            set
            {
                if (rwm == value)
                {
                    return;
                }

                rwm = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionValueType);
            }
        }

        [JsonProperty("ConsComIW")]
        [DatabaseField]
        [FieldToken("Field_IngoingWeight_Unit")]
        public bool ConsolidatedCompositionIngoingWeight
        {
            get => rwn;
            set
            {
                if (rwn == value)
                {
                    return;
                }

                rwn = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionIngoingWeight);
            }
        }

        [JsonProperty("ConsComTp")]
        [DatabaseField]
        [FieldToken("Field_Type")]
        public bool ConsolidatedCompositionType
        {
            get => rwo;
            set
            {
                if (rwo == value)
                {
                    return;
                }

                rwo = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionType);
            }
        }

        [JsonProperty("CoMinMax")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool CompositionMinMax
        {
            get => rwp;
            set
            {
                if (rwp == value)
                {
                    return;
                }

                rwp = value;
                NotifyOfPropertyChange(() => CompositionMinMax);
            }
        }

        [JsonProperty("LoUp")]
        [DatabaseField]
        [FieldToken("UiLabel_LowerLimitUpperLimit")]
        public bool CompositionLowerLimitUpperLimit
        {
            get => rwq;
            set
            {
                if (rwq == value)
                {
                    return;
                }

                rwq = value;
                NotifyOfPropertyChange(() => CompositionLowerLimitUpperLimit);
            }
        }

        [JsonProperty("SwMiSwMa")]
        [DatabaseField]
        [FieldToken("UiLabel_SwingMinSwingMax")]
        public bool CompositionSwingMinSwingMax
        {
            get => rwr;
            set
            {
                if (rwr == value)
                {
                    return;
                }

                rwr = value;
                NotifyOfPropertyChange(() => CompositionSwingMinSwingMax);
            }
        }

        [JsonProperty("CoFr")]
        [DatabaseField]
        [FieldToken("Navigation_Framework")]
        public bool CompositionFramework
        {
            get => rws;
            set
            {
                if (rws == value)
                {
                    return;
                }

                rws = value;
                NotifyOfPropertyChange(() => CompositionFramework);
            }
        }

        /// <summary>
        /// Several limit and swing flags for consolidated composition and analysis share the
        /// Field_MinMax label token. Each still has its own JSON key and backing field.
        /// </summary>
        [JsonProperty("ConCoMinMax")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool ConsolidatedCompositionMinMax
        {
            get => rwt;
            set
            {
                if (rwt == value)
                {
                    return;
                }

                rwt = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionMinMax);
            }
        }

        [JsonProperty("AnMinMax")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool AnalysisMinMax
        {
            get => rwu;
            set
            {
                if (rwu == value)
                {
                    return;
                }

                rwu = value;
                NotifyOfPropertyChange(() => AnalysisMinMax);
            }
        }

        /// <summary>
        /// This is stored under "ConCoLoMiLoMa". Its label token is Field_MinMax, not a
        /// lower/upper-limit token.
        /// </summary>
        [JsonProperty("ConCoLoMiLoMa")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool ConsolidatedCompositionLowerLimitUpperLimit
        {
            get => rwv;
            set
            {
                if (rwv == value)
                {
                    return;
                }

                rwv = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionLowerLimitUpperLimit);
            }
        }

        [JsonProperty("AnLoMiLoMa")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool AnalysisLowerLimitUpperLimit
        {
            get => rww;
            set
            {
                if (rww == value)
                {
                    return;
                }

                rww = value;
                NotifyOfPropertyChange(() => AnalysisLowerLimitUpperLimit);
            }
        }

        /// <summary>
        /// This is stored under "AnLoSwMiSwMa". Its label token is also Field_MinMax.
        /// </summary>
        [JsonProperty("AnLoSwMiSwMa")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool AnalysisSwingMinSwingMax
        {
            get => rwx;
            set
            {
                if (rwx == value)
                {
                    return;
                }

                rwx = value;
                NotifyOfPropertyChange(() => AnalysisSwingMinSwingMax);
            }
        }

        /// <summary>
        /// The JSON key "DeMaOnCo" does not follow the property name. Keep it as is when renaming,
        /// or saved choices will be lost.
        /// </summary>
        [JsonProperty("DeMaOnCo")]
        [DatabaseField]
        [FieldToken("UiLabel_MatchOnCode")]
        public bool MatchOnCode
        {
            get => rwy;
            set
            {
                if (rwy == value)
                {
                    return;
                }

                rwy = value;
                NotifyOfPropertyChange(() => MatchOnCode);
            }
        }

        [JsonProperty("RPA")]
        [DatabaseField]
        [FieldToken("Field_RecalculateProductAnalysis")]
        public bool RecalculateProductAnalysis
        {
            get => rwz;
            set
            {
                if (rwz == value)
                {
                    return;
                }

                rwz = value;
                NotifyOfPropertyChange(() => RecalculateProductAnalysis);
            }
        }

        /// <summary>
        /// when true, export the composition minimum values
        /// </summary>
        [JsonProperty("ComMin")]
        [DatabaseField]
        [FieldToken("Field_Minimum")]
        public bool CompositionMinimum
        {
            get => rxa;
            set
            {
                if (rxa == value)
                {
                    return;
                }

                rxa = value;
                NotifyOfPropertyChange(() => CompositionMinimum);
            }
        }

        /// <summary>
        /// when true, export the composition maximum values
        /// </summary>
        [JsonProperty("ComMax")]
        [DatabaseField]
        [FieldToken("Field_Maximum")]
        public bool CompositionMaximum
        {
            get => rxb;
            set
            {
                if (rxb == value)
                {
                    return;
                }

                rxb = value;
                NotifyOfPropertyChange(() => CompositionMaximum);
            }
        }

        /// <summary>
        /// when true, export the composition lower values
        /// </summary>
        [JsonProperty("ComLo")]
        [DatabaseField]
        [FieldToken("Field_LowerLimit")]
        public bool CompositionLower
        {
            get => rxc;
            set
            {
                if (rxc == value)
                {
                    return;
                }

                rxc = value;
                NotifyOfPropertyChange(() => CompositionLower);
            }
        }

        /// <summary>
        /// when true, export the composition upper values
        /// </summary>
        [JsonProperty("ComUp")]
        [DatabaseField]
        [FieldToken("Field_UpperLimit")]
        public bool CompositionUpper
        {
            get => rxd;
            set
            {
                if (rxd == value)
                {
                    return;
                }

                rxd = value;
                NotifyOfPropertyChange(() => CompositionUpper);
            }
        }

        /// <summary>
        /// The composition swing minimum and maximum are separate flags from
        /// CompositionSwingMinSwingMax ("SwMiSwMa"), each with its own key and backing field.
        /// </summary>
        [JsonProperty("ComSwMn")]
        [DatabaseField]
        [FieldToken("Field_SwingMin")]
        public bool CompositionSwingMinimum
        {
            get => rxe;
            set
            {
                if (rxe == value)
                {
                    return;
                }

                rxe = value;
                NotifyOfPropertyChange(() => CompositionSwingMinimum);
            }
        }

        [JsonProperty("ComSwMx")]
        [DatabaseField]
        [FieldToken("Field_SwingMax")]
        public bool CompositionSwingMaximum
        {
            get => rxf;
            set
            {
                if (rxf == value)
                {
                    return;
                }

                rxf = value;
                NotifyOfPropertyChange(() => CompositionSwingMaximum);
            }
        }

        /// <summary>
        /// The consolidated composition column flags use keys prefixed "CoCom", while the plain
        /// composition ones use "Com". Mixing up the prefixes would cross-load saved values.
        /// </summary>
        [JsonProperty("CoComMin")]
        [DatabaseField]
        [FieldToken("Field_Minimum")]
        public bool ConsolidatedCompositionMinimum
        {
            get => rxg;
            set
            {
                if (rxg == value)
                {
                    return;
                }

                rxg = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionMinimum);
            }
        }

        [JsonProperty("CoComMax")]
        [DatabaseField]
        [FieldToken("Field_Maximum")]
        public bool ConsolidatedCompositionMaximum
        {
            get => rxh;
            set
            {
                if (rxh == value)
                {
                    return;
                }

                rxh = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionMaximum);
            }
        }

        [JsonProperty("CoComLo")]
        [DatabaseField]
        [FieldToken("Field_LowerLimit")]
        public bool ConsolidatedCompositionLower
        {
            get => rxi;
            set
            {
                if (rxi == value)
                {
                    return;
                }

                rxi = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionLower);
            }
        }

        [JsonProperty("CoComUp")]
        [DatabaseField]
        [FieldToken("Field_UpperLimit")]
        public bool ConsolidatedCompositionUpper
        {
            get => rxj;
            set
            {
                if (rxj == value)
                {
                    return;
                }

                rxj = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionUpper);
            }
        }

        /// <summary>
        /// The analysis column flags use the "Ana" prefix, while the analysis MinMax and framework
        /// flags use "An". Both spellings are persisted as they stand.
        /// </summary>
        [JsonProperty("AnaMin")]
        [DatabaseField]
        [FieldToken("Field_Minimum")]
        public bool AnalysisMinimum
        {
            get => rxk;
            set
            {
                if (rxk == value)
                {
                    return;
                }

                rxk = value;
                NotifyOfPropertyChange(() => AnalysisMinimum);
            }
        }

        [JsonProperty("AnaMax")]
        [DatabaseField]
        [FieldToken("Field_Maximum")]
        public bool AnalysisMaximum
        {
            get => rxl;
            set
            {
                if (rxl == value)
                {
                    return;
                }

                rxl = value;
                NotifyOfPropertyChange(() => AnalysisMaximum);
            }
        }

        [JsonProperty("AnaLo")]
        [DatabaseField]
        [FieldToken("Field_LowerLimit")]
        public bool AnalysisLower
        {
            get => rxm;
            set
            {
                if (rxm == value)
                {
                    return;
                }

                rxm = value;
                NotifyOfPropertyChange(() => AnalysisLower);
            }
        }

        [JsonProperty("AnaUp")]
        [DatabaseField]
        [FieldToken("Field_UpperLimit")]
        public bool AnalysisUpper
        {
            get => rxn;
            set
            {
                if (rxn == value)
                {
                    return;
                }

                rxn = value;
                NotifyOfPropertyChange(() => AnalysisUpper);
            }
        }

        [JsonProperty("AnaSwMn")]
        [DatabaseField]
        [FieldToken("Field_SwingMin")]
        public bool AnalysisSwingMinimum
        {
            get => rxo;
            set
            {
                if (rxo == value)
                {
                    return;
                }

                rxo = value;
                NotifyOfPropertyChange(() => AnalysisSwingMinimum);
            }
        }

        [JsonProperty("AnaSwMx")]
        [DatabaseField]
        [FieldToken("Field_SwingMax")]
        public bool AnalysisSwingMaximum
        {
            get => rxp;
            set
            {
                if (rxp == value)
                {
                    return;
                }

                rxp = value;
                NotifyOfPropertyChange(() => AnalysisSwingMaximum);
            }
        }

        [JsonProperty("AnFr")]
        [DatabaseField]
        [FieldToken("Navigation_Framework")]
        public bool AnalysisFramework
        {
            get => rxq;
            set
            {
                if (rxq == value)
                {
                    return;
                }

                rxq = value;
                NotifyOfPropertyChange(() => AnalysisFramework);
            }
        }

        [JsonProperty("AnVal")]
        [DatabaseField]
        [FieldToken("Field_Value")]
        public bool AnalysisValue
        {
            get => rxr;
            set
            {
                if (rxr == value)
                {
                    return;
                }

                rxr = value;
                NotifyOfPropertyChange(() => AnalysisValue);
            }
        }

        [JsonProperty("AnTar")]
        [DatabaseField]
        [FieldToken("Field_Target")]
        public bool AnalysisTarget
        {
            get => rxs;
            set
            {
                if (rxs == value)
                {
                    return;
                }

                rxs = value;
                NotifyOfPropertyChange(() => AnalysisTarget);
            }
        }

        /// <summary>
        /// InputParameters is its own flag. The value, target, minimum and maximum flags that
        /// follow are stored separately, and setting this one leaves them unchanged.
        /// </summary>
        [JsonProperty("InPa")]
        [DatabaseField]
        [FieldToken("UiLabel_InputParameters")]
        public bool InputParameters
        {
            get => rxt;
            set
            {
                if (rxt == value)
                {
                    return;
                }

                rxt = value;
                NotifyOfPropertyChange(() => InputParameters);
            }
        }

        [JsonProperty("InPaVal")]
        [DatabaseField]
        [FieldToken("Field_Value")]
        public bool InputParameterValue
        {
            get => rxu;
            set
            {
                if (rxu == value)
                {
                    return;
                }

                rxu = value;
                NotifyOfPropertyChange(() => InputParameterValue);
            }
        }

        [JsonProperty("InPaTar")]
        [DatabaseField]
        [FieldToken("Field_Target")]
        public bool InputParameterTarget
        {
            get => rxv;
            set
            {
                if (rxv == value)
                {
                    return;
                }

                rxv = value;
                NotifyOfPropertyChange(() => InputParameterTarget);
            }
        }

        [JsonProperty("InPaMin")]
        [DatabaseField]
        [FieldToken("Field_Minimum")]
        public bool InputParameterMinimum
        {
            get => rxw;
            set
            {
                if (rxw == value)
                {
                    return;
                }

                rxw = value;
                NotifyOfPropertyChange(() => InputParameterMinimum);
            }
        }

        [JsonProperty("InPaMax")]
        [DatabaseField]
        [FieldToken("Field_Maximum")]
        public bool InputParameterMaximum
        {
            get => rxx;
            set
            {
                if (rxx == value)
                {
                    return;
                }

                rxx = value;
                NotifyOfPropertyChange(() => InputParameterMaximum);
            }
        }
    }
}
