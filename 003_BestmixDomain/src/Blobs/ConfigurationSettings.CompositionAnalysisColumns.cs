/*
 * Holds the part of the settings bag that controls deviation validation and which composition,
 * consolidated composition, analysis and input parameter columns are used. Each setting is a
 * property whose attributes give a short JSON key for the serialized blob, mark it as a database
 * field and, for most, name a label token for the user interface. Setters compare the incoming
 * value with the stored backing field and return early when nothing changed. Otherwise they store
 * the value and raise a change notification, so bound views refresh only on real changes. Two
 * display properties are not serialized; they turn a stored name into display text through lookup
 * types and fall back to the raw name.
 */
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
        /// <summary>
        /// Name of what deviations are validated with. Its display text is derived in
        /// ValidateWithDisplayValue, so the setter notifies both properties. Stored data carries
        /// the key "ValWi", so renaming that key would leave values saved earlier unread on
        /// deserialization.
        /// </summary>
        [JsonProperty("ValWi")]
        [DatabaseField]
        [FieldToken("UILabel_With")]
        public string ValidateWith
        {
            get => _validateWith;
            set
            {
                // The comparison ignores case, so assigning "abc" while "ABC" is stored keeps the
                // stored casing and raises no notification.
                if (string.Equals(_validateWith, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                // Assigned before notifying, so listeners that re-read either property during the
                // notification see the new name.
                _validateWith = value;
                // The display property is notified because its getter re-reads ValidateWith.
                // Without this line a bound label would keep showing the old display text after
                // the name changed.
                NotifyOfPropertyChange(() => ValidateWithDisplayValue);
                NotifyOfPropertyChange(() => ValidateWith);
            }
        }

        /// <summary>
        /// Excluded from JSON and computed from ValidateType on every read, so there is no backing
        /// field for it and nothing of it is stored.
        /// </summary>
        [JsonIgnore]
        public string RecipeNutrientDeviationReportValidateTypeDisplayValue
        {
            // GetByName resolves the ValidateType name to a known entry and its DisplayValue is
            // shown. When the lookup or its DisplayValue yields null, the null-coalescing fallback
            // returns the raw ValidateType text, so an unrecognised name still appears as typed.
            get =>
                BestmixRecipeNutrientDeviationReportValidateType.GetByName(ValidateType)?.DisplayValue ??
                ValidateType;

            set
            {
                // The incoming text is compared, ignoring case, with what the getter currently
                // computes, which means each assignment performs one lookup. An equal value
                // returns without notifying.
                if (string.Equals(RecipeNutrientDeviationReportValidateTypeDisplayValue, value,
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                // Only a notification is raised here and nothing is assigned, so the value read
                // afterwards still comes from ValidateType through the lookup in the getter.
                NotifyOfPropertyChange(() => RecipeNutrientDeviationReportValidateTypeDisplayValue);
            }
        }

        /// <summary>
        /// Excluded from JSON and recomputed from ValidateWith on each read. The ValidateWith
        /// setter raises this property's notification, which is how bound views learn that it
        /// changed.
        /// </summary>
        [JsonIgnore]
        public string ValidateWithDisplayValue
        {
            // Looks ValidateWith up by name in BestmixValidateWithConstraints and returns the
            // entry's DisplayValue. When that yields null, the stored name itself is returned.
            get =>
                BestmixValidateWithConstraints.GetByName(ValidateWith)?.DisplayValue ??
                ValidateWith;

            set
            {
                // Compared case-insensitively against the computed display text, so an assignment
                // differing only in casing returns here.
                if (string.Equals(ValidateWithDisplayValue, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                // As with the validate type display above, the setter stores nothing and only asks
                // bound views to read the getter again.
                NotifyOfPropertyChange(() => ValidateWithDisplayValue);
            }
        }

        /// <summary>
        /// Flag stored under "UpReIS". Like every flag below, its JSON key is what saved blobs
        /// contain, so keys must stay stable and unique within the class for existing data to load
        /// back into the right property.
        /// </summary>
        [JsonProperty("UpReIS")]
        [DatabaseField]
        [FieldToken("UILabel_UpdateRecipesWithExceedingDeviations")]
        public bool UpdateRecipesWithExceedingDeviations
        {
            get => _updateRecipesWithExceedingDeviations;
            set
            {
                // Plain equality on a bool. An unchanged value returns here, so repeated
                // assignments, for example during loading, send no redundant notifications.
                if (_updateRecipesWithExceedingDeviations == value)
                {
                    return;
                }

                _updateRecipesWithExceedingDeviations = value;
                // Notified under its own name only, because no computed property in this file
                // reads this flag.
                NotifyOfPropertyChange(() => UpdateRecipesWithExceedingDeviations);
            }
        }

        /// <summary>
        /// Flag stored under "ShowNED". Its label token comes from the Field_ group, while the one
        /// above uses UILabel_.
        /// </summary>
        [JsonProperty("ShowNED")]
        [DatabaseField]
        [FieldToken("Field_OnlyShowNutrientsExceedingDeviations")]
        public bool OnlyShowNutrientsExceedingDeviations
        {
            get => _onlyShowNutrientsExceedingDeviations;
            set
            {
                if (_onlyShowNutrientsExceedingDeviations == value)
                {
                    return;
                }

                _onlyShowNutrientsExceedingDeviations = value;
                NotifyOfPropertyChange(() => OnlyShowNutrientsExceedingDeviations);
            }
        }

        /// <summary>
        /// Main flag for the composition group, stored as "Comp". The detail flags further down,
        /// such as the minimum, maximum, limit, swing and framework flags, have their own keys and
        /// setters. Changing this flag does not change any of them in this code.
        /// </summary>
        [JsonProperty("Comp")]
        [DatabaseField]
        [FieldToken("Field_Composition")]
        public bool Composition
        {
            get => _composition;
            set
            {
                if (_composition == value)
                {
                    return;
                }

                _composition = value;
                NotifyOfPropertyChange(() => Composition);
            }
        }

        /// <summary>
        /// Flag for the consolidated composition group, stored as "ConsComp". It is a separate
        /// setting from Composition, and the two setters do not touch each other.
        /// </summary>
        [JsonProperty("ConsComp")]
        [DatabaseField]
        [FieldToken("UiLabel_ConsolidatedComposition")]
        public bool ConsolidatedComposition
        {
            get => _consolidatedComposition;
            set
            {
                if (_consolidatedComposition == value)
                {
                    return;
                }

                _consolidatedComposition = value;
                NotifyOfPropertyChange(() => ConsolidatedComposition);
            }
        }

        /// <summary>
        /// Flag for the analysis group, stored as "Anal". Its detail flags are AnalysisMinMax and
        /// the Analysis-prefixed properties from AnalysisMinimum onward.
        /// </summary>
        [JsonProperty("Anal")]
        [DatabaseField]
        [FieldToken("Field_Analysis")]
        public bool Analysis
        {
            get => _analysis;
            set
            {
                if (_analysis == value)
                {
                    return;
                }

                _analysis = value;
                NotifyOfPropertyChange(() => Analysis);
            }
        }

        /// <summary>
        /// This flag has no FieldToken, so no label token is attached to it. It is still persisted
        /// through its JSON key and database field like the others.
        /// </summary>
        [JsonProperty("ComValType")]
        [DatabaseField]
        public bool CompositionValueType
        {
            get => _compositionValueType;
            set
            {
                if (_compositionValueType == value)
                {
                    return;
                }

                _compositionValueType = value;
                NotifyOfPropertyChange(() => CompositionValueType);
            }
        }

        /// <summary>
        /// Also without a FieldToken. Its key "ComType" is easy to confuse with "ConsComTp"
        /// (ConsolidatedCompositionType) and "ConsComType" (ConsolidatedCompositionValueType).
        /// </summary>
        [JsonProperty("ComType")]
        [DatabaseField]
        public bool CompositionType
        {
            get => _compositionType;
            set
            {
                if (_compositionType == value)
                {
                    return;
                }

                _compositionType = value;
                NotifyOfPropertyChange(() => CompositionType);
            }
        }

        /// <summary>
        /// Shares the label token Field_IngoingWeight_Unit with
        /// ConsolidatedCompositionIngoingWeight. The two remain separate settings because their
        /// keys, "CoIW" and "ConsComIW", differ.
        /// </summary>
        [JsonProperty("CoIW")]
        [DatabaseField]
        [FieldToken("Field_IngoingWeight_Unit")]
        public bool CompositionIngoingWeight
        {
            get => _compositionIngoingWeight;
            set
            {
                if (_compositionIngoingWeight == value)
                {
                    return;
                }

                _compositionIngoingWeight = value;
                NotifyOfPropertyChange(() => CompositionIngoingWeight);
            }
        }

        /// <summary>
        /// Flag labelled Field_RoundedBatch and stored as "CoRndBatch".
        /// </summary>
        [JsonProperty("CoRndBatch")]
        [DatabaseField]
        [FieldToken("Field_RoundedBatch")]
        public bool CompositionRoundedBatch
        {
            get => _compositionRoundedBatch;
            set
            {
                if (_compositionRoundedBatch == value)
                {
                    return;
                }

                _compositionRoundedBatch = value;
                NotifyOfPropertyChange(() => CompositionRoundedBatch);
            }
        }

        /// <summary>
        /// The label token is Field_PercentageInSubRecipe, while the stored key is
        /// "CoCompTypeSubRec". Search by either one when tracing where the flag is shown or read.
        /// </summary>
        [JsonProperty("CoCompTypeSubRec")]
        [DatabaseField]
        [FieldToken("Field_PercentageInSubRecipe")]
        public bool CompositionTypeInSubRecipe
        {
            get => _compositionTypeInSubRecipe;
            set
            {
                if (_compositionTypeInSubRecipe == value)
                {
                    return;
                }

                _compositionTypeInSubRecipe = value;
                NotifyOfPropertyChange(() => CompositionTypeInSubRecipe);
            }
        }

        /// <summary>
        /// No FieldToken here. The key "ConsComType" sits beside "ConsComTp" of the next property,
        /// so take care not to swap them, because each key maps to exactly one property on
        /// deserialization.
        /// </summary>
        [JsonProperty("ConsComType")]
        [DatabaseField]
        public bool ConsolidatedCompositionValueType
        {
            get => _consolidatedCompositionValueType;
            set
            {
                if (_consolidatedCompositionValueType == value)
                {
                    return;
                }

                _consolidatedCompositionValueType = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionValueType);
            }
        }

        /// <summary>
        /// Consolidated counterpart of CompositionIngoingWeight. It has the same label token but
        /// its own key and backing field.
        /// </summary>
        [JsonProperty("ConsComIW")]
        [DatabaseField]
        [FieldToken("Field_IngoingWeight_Unit")]
        public bool ConsolidatedCompositionIngoingWeight
        {
            get => _consolidatedCompositionIngoingWeight;
            set
            {
                if (_consolidatedCompositionIngoingWeight == value)
                {
                    return;
                }

                _consolidatedCompositionIngoingWeight = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionIngoingWeight);
            }
        }

        /// <summary>
        /// Labelled with the generic Field_Type token and stored as "ConsComTp".
        /// </summary>
        [JsonProperty("ConsComTp")]
        [DatabaseField]
        [FieldToken("Field_Type")]
        public bool ConsolidatedCompositionType
        {
            get => _consolidatedCompositionType;
            set
            {
                if (_consolidatedCompositionType == value)
                {
                    return;
                }

                _consolidatedCompositionType = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionType);
            }
        }

        /// <summary>
        /// Combined min/max flag of the composition group. CompositionMinimum and
        /// CompositionMaximum further down are independent flags, and nothing here derives either
        /// from this one.
        /// </summary>
        [JsonProperty("CoMinMax")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool CompositionMinMax
        {
            get => _compositionMinMax;
            set
            {
                if (_compositionMinMax == value)
                {
                    return;
                }

                _compositionMinMax = value;
                NotifyOfPropertyChange(() => CompositionMinMax);
            }
        }

        /// <summary>
        /// Combined lower/upper limit flag, stored as "LoUp". CompositionLower and CompositionUpper
        /// exist alongside it with their own keys.
        /// </summary>
        [JsonProperty("LoUp")]
        [DatabaseField]
        [FieldToken("UiLabel_LowerLimitUpperLimit")]
        public bool CompositionLowerLimitUpperLimit
        {
            get => _compositionLowerLimitUpperLimit;
            set
            {
                if (_compositionLowerLimitUpperLimit == value)
                {
                    return;
                }

                _compositionLowerLimitUpperLimit = value;
                NotifyOfPropertyChange(() => CompositionLowerLimitUpperLimit);
            }
        }

        /// <summary>
        /// Combined swing flag, stored as "SwMiSwMa". It is separate from CompositionSwingMinimum
        /// and CompositionSwingMaximum, so all three can hold different values.
        /// </summary>
        [JsonProperty("SwMiSwMa")]
        [DatabaseField]
        [FieldToken("UiLabel_SwingMinSwingMax")]
        public bool CompositionSwingMinSwingMax
        {
            get => _compositionSwingMinSwingMax;
            set
            {
                if (_compositionSwingMinSwingMax == value)
                {
                    return;
                }

                _compositionSwingMinSwingMax = value;
                NotifyOfPropertyChange(() => CompositionSwingMinSwingMax);
            }
        }

        /// <summary>
        /// Framework flag for the composition group. Its label token comes from the Navigation_
        /// group and is shared with AnalysisFramework.
        /// </summary>
        [JsonProperty("CoFr")]
        [DatabaseField]
        [FieldToken("Navigation_Framework")]
        public bool CompositionFramework
        {
            get => _compositionFramework;
            set
            {
                if (_compositionFramework == value)
                {
                    return;
                }

                _compositionFramework = value;
                NotifyOfPropertyChange(() => CompositionFramework);
            }
        }

        /// <summary>
        /// From here several properties share the label token Field_MinMax, including lower/upper
        /// and swing flags. Only their JSON keys, such as "ConCoMinMax", tell them apart in
        /// storage.
        /// </summary>
        [JsonProperty("ConCoMinMax")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool ConsolidatedCompositionMinMax
        {
            get => _consolidatedCompositionMinMax;
            set
            {
                if (_consolidatedCompositionMinMax == value)
                {
                    return;
                }

                _consolidatedCompositionMinMax = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionMinMax);
            }
        }

        /// <summary>
        /// Analysis min/max flag stored as "AnMinMax". The analysis minimum and maximum flags
        /// further down do not depend on it.
        /// </summary>
        [JsonProperty("AnMinMax")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool AnalysisMinMax
        {
            get => _analysisMinMax;
            set
            {
                if (_analysisMinMax == value)
                {
                    return;
                }

                _analysisMinMax = value;
                NotifyOfPropertyChange(() => AnalysisMinMax);
            }
        }

        /// <summary>
        /// Labelled Field_MinMax but persisted under "ConCoLoMiLoMa", the key that distinguishes it
        /// from ConsolidatedCompositionMinMax.
        /// </summary>
        [JsonProperty("ConCoLoMiLoMa")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool ConsolidatedCompositionLowerLimitUpperLimit
        {
            get => _consolidatedCompositionLowerLimitUpperLimit;
            set
            {
                if (_consolidatedCompositionLowerLimitUpperLimit == value)
                {
                    return;
                }

                _consolidatedCompositionLowerLimitUpperLimit = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionLowerLimitUpperLimit);
            }
        }

        /// <summary>
        /// Analysis lower/upper limit flag under "AnLoMiLoMa", again with the shared Field_MinMax
        /// label.
        /// </summary>
        [JsonProperty("AnLoMiLoMa")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool AnalysisLowerLimitUpperLimit
        {
            get => _analysisLowerLimitUpperLimit;
            set
            {
                if (_analysisLowerLimitUpperLimit == value)
                {
                    return;
                }

                _analysisLowerLimitUpperLimit = value;
                NotifyOfPropertyChange(() => AnalysisLowerLimitUpperLimit);
            }
        }

        /// <summary>
        /// Analysis swing flag. Its key "AnLoSwMiSwMa" differs from the composition swing key
        /// "SwMiSwMa", so the two groups persist separately.
        /// </summary>
        [JsonProperty("AnLoSwMiSwMa")]
        [DatabaseField]
        [FieldToken("Field_MinMax")]
        public bool AnalysisSwingMinSwingMax
        {
            get => _analysisSwingMinSwingMax;
            set
            {
                if (_analysisSwingMinSwingMax == value)
                {
                    return;
                }

                _analysisSwingMinSwingMax = value;
                NotifyOfPropertyChange(() => AnalysisSwingMinSwingMax);
            }
        }

        /// <summary>
        /// Flag labelled UiLabel_MatchOnCode and stored as "DeMaOnCo". Its key prefix differs from
        /// its property name, so match on the full key when reading stored data.
        /// </summary>
        [JsonProperty("DeMaOnCo")]
        [DatabaseField]
        [FieldToken("UiLabel_MatchOnCode")]
        public bool MatchOnCode
        {
            get => _matchOnCode;
            set
            {
                if (_matchOnCode == value)
                {
                    return;
                }

                _matchOnCode = value;
                NotifyOfPropertyChange(() => MatchOnCode);
            }
        }

        /// <summary>
        /// Flag labelled Field_RecalculateProductAnalysis and stored as "RPA". It has the same
        /// change guard as the other flags.
        /// </summary>
        [JsonProperty("RPA")]
        [DatabaseField]
        [FieldToken("Field_RecalculateProductAnalysis")]
        public bool RecalculateProductAnalysis
        {
            get => _recalculateProductAnalysis;
            set
            {
                if (_recalculateProductAnalysis == value)
                {
                    return;
                }

                _recalculateProductAnalysis = value;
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
            get => _compositionMinimum;
            set
            {
                // Guard against assigning the value already held. Because of it, loading a blob
                // whose value matches the current one produces no notification.
                if (_compositionMinimum == value)
                {
                    return;
                }

                _compositionMinimum = value;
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
            get => _compositionMaximum;
            set
            {
                if (_compositionMaximum == value)
                {
                    return;
                }

                _compositionMaximum = value;
                // Stored as "ComMax", independent of the combined CompositionMinMax flag under
                // "CoMinMax".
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
            get => _compositionLower;
            set
            {
                if (_compositionLower == value)
                {
                    return;
                }

                _compositionLower = value;
                // Stored as "ComLo". It and CompositionUpper are separate from the combined "LoUp"
                // flag.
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
            get => _compositionUpper;
            set
            {
                if (_compositionUpper == value)
                {
                    return;
                }

                _compositionUpper = value;
                NotifyOfPropertyChange(() => CompositionUpper);
            }
        }

        /// <summary>
        /// Swing minimum flag, stored as "ComSwMn" and labelled Field_SwingMin. Nothing in this
        /// code ties it to CompositionSwingMinSwingMax.
        /// </summary>
        [JsonProperty("ComSwMn")]
        [DatabaseField]
        [FieldToken("Field_SwingMin")]
        public bool CompositionSwingMinimum
        {
            get => _compositionSwingMinimum;
            set
            {
                if (_compositionSwingMinimum == value)
                {
                    return;
                }

                _compositionSwingMinimum = value;
                NotifyOfPropertyChange(() => CompositionSwingMinimum);
            }
        }

        /// <summary>
        /// Swing maximum counterpart, stored as "ComSwMx" and labelled Field_SwingMax.
        /// </summary>
        [JsonProperty("ComSwMx")]
        [DatabaseField]
        [FieldToken("Field_SwingMax")]
        public bool CompositionSwingMaximum
        {
            get => _compositionSwingMaximum;
            set
            {
                if (_compositionSwingMaximum == value)
                {
                    return;
                }

                _compositionSwingMaximum = value;
                NotifyOfPropertyChange(() => CompositionSwingMaximum);
            }
        }

        /// <summary>
        /// The consolidated group's separate minimum flag. Its key "CoComMin" starts like the
        /// composition keys "CoIW" and "CoMinMax", so compare full keys, not prefixes.
        /// </summary>
        [JsonProperty("CoComMin")]
        [DatabaseField]
        [FieldToken("Field_Minimum")]
        public bool ConsolidatedCompositionMinimum
        {
            get => _consolidatedCompositionMinimum;
            set
            {
                if (_consolidatedCompositionMinimum == value)
                {
                    return;
                }

                _consolidatedCompositionMinimum = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionMinimum);
            }
        }

        /// <summary>
        /// Consolidated maximum flag under "CoComMax", with the same Field_Maximum label as
        /// CompositionMaximum.
        /// </summary>
        [JsonProperty("CoComMax")]
        [DatabaseField]
        [FieldToken("Field_Maximum")]
        public bool ConsolidatedCompositionMaximum
        {
            get => _consolidatedCompositionMaximum;
            set
            {
                if (_consolidatedCompositionMaximum == value)
                {
                    return;
                }

                _consolidatedCompositionMaximum = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionMaximum);
            }
        }

        /// <summary>
        /// Consolidated lower limit flag under "CoComLo". It is not linked to the combined
        /// "ConCoLoMiLoMa" flag.
        /// </summary>
        [JsonProperty("CoComLo")]
        [DatabaseField]
        [FieldToken("Field_LowerLimit")]
        public bool ConsolidatedCompositionLower
        {
            get => _consolidatedCompositionLower;
            set
            {
                if (_consolidatedCompositionLower == value)
                {
                    return;
                }

                _consolidatedCompositionLower = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionLower);
            }
        }

        /// <summary>
        /// Consolidated upper limit flag under "CoComUp", labelled Field_UpperLimit.
        /// </summary>
        [JsonProperty("CoComUp")]
        [DatabaseField]
        [FieldToken("Field_UpperLimit")]
        public bool ConsolidatedCompositionUpper
        {
            get => _consolidatedCompositionUpper;
            set
            {
                if (_consolidatedCompositionUpper == value)
                {
                    return;
                }

                _consolidatedCompositionUpper = value;
                NotifyOfPropertyChange(() => ConsolidatedCompositionUpper);
            }
        }

        /// <summary>
        /// The analysis detail flags begin here, each with a key prefixed "Ana". AnalysisMinimum
        /// and AnalysisMaximum are independent of AnalysisMinMax.
        /// </summary>
        [JsonProperty("AnaMin")]
        [DatabaseField]
        [FieldToken("Field_Minimum")]
        public bool AnalysisMinimum
        {
            get => _analysisMinimum;
            set
            {
                if (_analysisMinimum == value)
                {
                    return;
                }

                _analysisMinimum = value;
                NotifyOfPropertyChange(() => AnalysisMinimum);
            }
        }

        [JsonProperty("AnaMax")]
        [DatabaseField]
        [FieldToken("Field_Maximum")]
        public bool AnalysisMaximum
        {
            get => _analysisMaximum;
            set
            {
                if (_analysisMaximum == value)
                {
                    return;
                }

                _analysisMaximum = value;
                NotifyOfPropertyChange(() => AnalysisMaximum);
            }
        }

        /// <summary>
        /// Analysis lower limit flag under "AnaLo". The label token is shared with the composition
        /// and consolidated lower flags.
        /// </summary>
        [JsonProperty("AnaLo")]
        [DatabaseField]
        [FieldToken("Field_LowerLimit")]
        public bool AnalysisLower
        {
            get => _analysisLower;
            set
            {
                if (_analysisLower == value)
                {
                    return;
                }

                _analysisLower = value;
                NotifyOfPropertyChange(() => AnalysisLower);
            }
        }

        [JsonProperty("AnaUp")]
        [DatabaseField]
        [FieldToken("Field_UpperLimit")]
        public bool AnalysisUpper
        {
            get => _analysisUpper;
            set
            {
                if (_analysisUpper == value)
                {
                    return;
                }

                _analysisUpper = value;
                NotifyOfPropertyChange(() => AnalysisUpper);
            }
        }

        /// <summary>
        /// Analysis swing minimum flag under "AnaSwMn", separate from the combined "AnLoSwMiSwMa"
        /// flag.
        /// </summary>
        [JsonProperty("AnaSwMn")]
        [DatabaseField]
        [FieldToken("Field_SwingMin")]
        public bool AnalysisSwingMinimum
        {
            get => _analysisSwingMinimum;
            set
            {
                if (_analysisSwingMinimum == value)
                {
                    return;
                }

                _analysisSwingMinimum = value;
                NotifyOfPropertyChange(() => AnalysisSwingMinimum);
            }
        }

        [JsonProperty("AnaSwMx")]
        [DatabaseField]
        [FieldToken("Field_SwingMax")]
        public bool AnalysisSwingMaximum
        {
            get => _analysisSwingMaximum;
            set
            {
                if (_analysisSwingMaximum == value)
                {
                    return;
                }

                _analysisSwingMaximum = value;
                NotifyOfPropertyChange(() => AnalysisSwingMaximum);
            }
        }

        /// <summary>
        /// Analysis framework flag. Its key "AnFr" mirrors "CoFr" of the composition group, and
        /// both use the Navigation_Framework token.
        /// </summary>
        [JsonProperty("AnFr")]
        [DatabaseField]
        [FieldToken("Navigation_Framework")]
        public bool AnalysisFramework
        {
            get => _analysisFramework;
            set
            {
                if (_analysisFramework == value)
                {
                    return;
                }

                _analysisFramework = value;
                NotifyOfPropertyChange(() => AnalysisFramework);
            }
        }

        /// <summary>
        /// Analysis value flag, sharing the Field_Value label with InputParameterValue.
        /// </summary>
        [JsonProperty("AnVal")]
        [DatabaseField]
        [FieldToken("Field_Value")]
        public bool AnalysisValue
        {
            get => _analysisValue;
            set
            {
                if (_analysisValue == value)
                {
                    return;
                }

                _analysisValue = value;
                NotifyOfPropertyChange(() => AnalysisValue);
            }
        }

        /// <summary>
        /// Analysis target flag under "AnTar", sharing the Field_Target label with
        /// InputParameterTarget.
        /// </summary>
        [JsonProperty("AnTar")]
        [DatabaseField]
        [FieldToken("Field_Target")]
        public bool AnalysisTarget
        {
            get => _analysisTarget;
            set
            {
                if (_analysisTarget == value)
                {
                    return;
                }

                _analysisTarget = value;
                NotifyOfPropertyChange(() => AnalysisTarget);
            }
        }

        /// <summary>
        /// Flag for the input parameter group, followed by its value, target, minimum and maximum
        /// flags, each stored under a key prefixed "InPa".
        /// </summary>
        [JsonProperty("InPa")]
        [DatabaseField]
        [FieldToken("UiLabel_InputParameters")]
        public bool InputParameters
        {
            get => _inputParameters;
            set
            {
                if (_inputParameters == value)
                {
                    return;
                }

                _inputParameters = value;
                NotifyOfPropertyChange(() => InputParameters);
            }
        }

        /// <summary>
        /// Input parameter value flag, stored as "InPaVal".
        /// </summary>
        [JsonProperty("InPaVal")]
        [DatabaseField]
        [FieldToken("Field_Value")]
        public bool InputParameterValue
        {
            get => _inputParameterValue;
            set
            {
                if (_inputParameterValue == value)
                {
                    return;
                }

                _inputParameterValue = value;
                NotifyOfPropertyChange(() => InputParameterValue);
            }
        }

        /// <summary>
        /// Input parameter target flag, stored as "InPaTar".
        /// </summary>
        [JsonProperty("InPaTar")]
        [DatabaseField]
        [FieldToken("Field_Target")]
        public bool InputParameterTarget
        {
            get => _inputParameterTarget;
            set
            {
                if (_inputParameterTarget == value)
                {
                    return;
                }

                _inputParameterTarget = value;
                NotifyOfPropertyChange(() => InputParameterTarget);
            }
        }

        /// <summary>
        /// Input parameter minimum flag, stored as "InPaMin".
        /// </summary>
        [JsonProperty("InPaMin")]
        [DatabaseField]
        [FieldToken("Field_Minimum")]
        public bool InputParameterMinimum
        {
            get => _inputParameterMinimum;
            set
            {
                if (_inputParameterMinimum == value)
                {
                    return;
                }

                _inputParameterMinimum = value;
                NotifyOfPropertyChange(() => InputParameterMinimum);
            }
        }

        /// <summary>
        /// Last flag of the group. Like the others, its setter stores the new value before
        /// notifying, so listeners read the updated state.
        /// </summary>
        [JsonProperty("InPaMax")]
        [DatabaseField]
        [FieldToken("Field_Maximum")]
        public bool InputParameterMaximum
        {
            get => _inputParameterMaximum;
            set
            {
                if (_inputParameterMaximum == value)
                {
                    return;
                }

                _inputParameterMaximum = value;
                NotifyOfPropertyChange(() => InputParameterMaximum);
            }
        }
    }
}
