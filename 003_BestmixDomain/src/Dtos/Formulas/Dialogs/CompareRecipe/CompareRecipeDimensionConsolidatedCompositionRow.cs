/*
 * Holds one ingredient's row in a recipe comparison. The row carries identifying text copied from
 * a ListIngredient, one source composition value, and a dictionary of target composition values
 * keyed by int. Computed flags scan the target values, and for the two limit flags also the source
 * value, to report whether any entry has a given value or difference set. Every setter returns
 * early on an equal value; otherwise it raises change notifications for itself and for the
 * computed properties that read it, so bound views refresh the derived flags. The parameterless
 * constructor leaves both composition fields null until they are assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe {
    public class CompareRecipeDimensionConsolidatedCompositionRow : OverwritableObject {
        private int _id;
        private string _materialTypeName;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _customer;
        private string _status;
        private string _translatedEnumKey;
        private CompareRecipeDimensionConsolidatedCompositionValue _sourceConsolidatedCompositionValue;
        /// <summary>
        /// The int keys are chosen by callers, and the HasAny flags read only the values, never the
        /// keys.
        /// </summary>
        private Dictionary<int, CompareRecipeDimensionConsolidatedCompositionValue> _targetConsolidatedCompositionValues;

        [JsonConstructor]
        public CompareRecipeDimensionConsolidatedCompositionRow() {
        }

        /// <summary>
        /// Fills the row from the ingredient and fixes the material type to the ingredient domain
        /// type. It starts with an empty target dictionary, so every target-based flag is false
        /// until entries are added.
        /// </summary>
        public CompareRecipeDimensionConsolidatedCompositionRow(ListIngredient ingredient, string translatedEnumKey) {
            Id                   = ingredient.Id;
            MaterialTypeName     = BestmixDomainType.Ingredient.Name;
            SetMaterial(ingredient);
            TranslatedEnumKey    = translatedEnumKey;

            // Depends on TranslatedEnumKey being assigned on the line above; swapping the order
            // would build the source value from a null key.
            SourceConsolidatedCompositionValue = new CompareRecipeDimensionConsolidatedCompositionValue(TranslatedEnumKey);
            TargetConsolidatedCompositionValues = new Dictionary<int, CompareRecipeDimensionConsolidatedCompositionValue>();
        }

        /// <summary>
        /// Each HasAnyDifference flag is true once at least one target has that difference set, and
        /// false for an empty dictionary. The dictionary must already be assigned, which is not yet
        /// the case right after the parameterless constructor.
        /// </summary>
        [JsonIgnore]
        public bool HasAnyDifferenceAbsoluteMain => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualAmountAbsoluteMainDifference.HasValue);

        [JsonIgnore]
        public bool HasAnyDifferencePercentageMain => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualAmountPercentageMainDifference.HasValue);

        [JsonIgnore]
        public bool HasAnyDifferenceMinimum => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualMinimumDifference.HasValue);

        [JsonIgnore]
        public bool HasAnyDifferenceMaximum => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualMaximumDifference.HasValue);

        [JsonIgnore]
        public bool HasAnyDifferenceLowerLimit => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualLowerLimitDifference.HasValue);

        [JsonIgnore]
        public bool HasAnyDifferenceUpperLimit => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualUpperLimitDifference.HasValue);

        /// <summary>
        /// The HasAnyTarget flags follow the same rule as the difference flags, but test the
        /// target's own visual value rather than its difference.
        /// </summary>
        [JsonIgnore]
        public bool HasAnyTargetAbsoluteMain => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualAmountAbsoluteMain.HasValue);

        [JsonIgnore]
        public bool HasAnyTargetPercentageMain => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualAmountPercentageMain.HasValue);

        [JsonIgnore]
        public bool HasAnyTargetMinimum => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualMinimum.HasValue);

        [JsonIgnore]
        public bool HasAnyTargetMaximum => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualMaximum.HasValue);

        [JsonIgnore]
        public bool HasAnyTargetLowerLimit => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualLowerLimit.HasValue);

        [JsonIgnore]
        public bool HasAnyTargetUpperLimit => TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualUpperLimit.HasValue);

        /// <summary>
        /// The source counts only when its limit is nonzero, with a missing source or limit read as
        /// 0, while a target counts whenever its limit has a value, even 0. Example: a source limit
        /// of 0 and one target limit of 0 gives true through the target; a source limit of 5 with
        /// no targets also gives true.
        /// </summary>
        [JsonIgnore]
        public bool HasAnyLowerLimit => (SourceConsolidatedCompositionValue?.VisualLowerLimit ?? 0d) != 0d
                                        || TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualLowerLimit.HasValue);
        [JsonIgnore]
        public bool HasAnyUpperLimit => (SourceConsolidatedCompositionValue?.VisualUpperLimit ?? 0d) != 0d
                                        || TargetConsolidatedCompositionValues.Values.Any(cver => cver.VisualUpperLimit.HasValue);

        /// <summary>
        /// Id is key field 1 and MaterialTypeName is key field 2. The setter also notifies
        /// MaterialTypedId because that value is built from Id.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id {
            get => _id;
            set {
                if (_id == value) {
                    return;
                }
                _id = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName {
            get => _materialTypeName;
            set {
                if (String.Equals(_materialTypeName, value, StringComparison.Ordinal)) {
                    return;
                }
                _materialTypeName = value;
                // MaterialType and MaterialTypedId are both derived from the name, so both are
                // announced before the name itself.
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// The type is looked up by name on every read and is not stored.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// The id is rebuilt from the name and Id on every read; ToString relies on it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Copies only display text. Customer and Status stay null when the ingredient has none,
        /// and otherwise take their DescriptionOrNoDescription text.
        /// </summary>
        private void SetMaterial(ListIngredient ingredient) {
            Code = ingredient.Code;
            Description = ingredient.DescriptionText;
            ExtendedDescription = ingredient.ExtendedDescriptionText;
            Customer = ingredient.Customer?.DescriptionOrNoDescription;
            Status = ingredient.Status?.DescriptionOrNoDescription;
        }

        public string Code {
            get => _code;
            set {
                if (String.Equals(_code, value, StringComparison.Ordinal)) {
                    return;
                }
                _code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string Description {
            get => _description;
            set {
                if (String.Equals(_description, value, StringComparison.Ordinal)) {
                    return;
                }
                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string ExtendedDescription {
            get => _extendedDescription;
            set {
                if (String.Equals(_extendedDescription, value, StringComparison.Ordinal)) {
                    return;
                }
                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string Customer {
            get => _customer;
            set {
                if (String.Equals(_customer, value, StringComparison.Ordinal)) {
                    return;
                }
                _customer = value;
                NotifyOfPropertyChange(nameof(Customer));
            }
        }

        public string Status {
            get => _status;
            set {
                if (String.Equals(_status, value, StringComparison.Ordinal)) {
                    return;
                }
                _status = value;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        public string TranslatedEnumKey {
            get => _translatedEnumKey;
            set {
                if (String.Equals(_translatedEnumKey, value, StringComparison.Ordinal)) {
                    return;
                }
                _translatedEnumKey = value;
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        /// <summary>
        /// Gives the typed id followed by the code, for example "&lt;typed id&gt; - ABC" for the
        /// code ABC.
        /// </summary>
        public override string ToString() {
            return $"{MaterialTypedId} - {Code}";
        }

        public CompareRecipeDimensionConsolidatedCompositionValue SourceConsolidatedCompositionValue {
            get => _sourceConsolidatedCompositionValue;
            set {
                // Replacing the source changes what the two limit flags read, so both are notified
                // along with the property.
                if (Equals(_sourceConsolidatedCompositionValue, value)) {
                    return;
                }
                _sourceConsolidatedCompositionValue = value;
                NotifyOfPropertyChange(nameof(HasAnyLowerLimit));
                NotifyOfPropertyChange(nameof(HasAnyUpperLimit));
                NotifyOfPropertyChange(nameof(SourceConsolidatedCompositionValue));
            }
        }

        public Dictionary<int, CompareRecipeDimensionConsolidatedCompositionValue> TargetConsolidatedCompositionValues {
            get => _targetConsolidatedCompositionValues;
            set {
                // Dictionary does not override Equals, so this is a reference check. Adding or
                // removing entries in the existing dictionary raises no notification; the flags
                // refresh only when a different dictionary instance is assigned.
                if (Equals(_targetConsolidatedCompositionValues, value)) {
                    return;
                }
                _targetConsolidatedCompositionValues = value;
                // Announces every computed flag that scans the target values, because all of them
                // may change with a new dictionary.
                NotifyOfPropertyChange(nameof(HasAnyDifferenceAbsoluteMain));
                NotifyOfPropertyChange(nameof(HasAnyDifferencePercentageMain));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceMinimum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceMaximum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceLowerLimit));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceUpperLimit));
                NotifyOfPropertyChange(nameof(HasAnyTargetAbsoluteMain));
                NotifyOfPropertyChange(nameof(HasAnyTargetPercentageMain));
                NotifyOfPropertyChange(nameof(HasAnyTargetMinimum));
                NotifyOfPropertyChange(nameof(HasAnyTargetMaximum));
                NotifyOfPropertyChange(nameof(HasAnyTargetLowerLimit));
                NotifyOfPropertyChange(nameof(HasAnyTargetUpperLimit));
                NotifyOfPropertyChange(nameof(HasAnyLowerLimit));
                NotifyOfPropertyChange(nameof(HasAnyUpperLimit));
                NotifyOfPropertyChange(nameof(TargetConsolidatedCompositionValues));
            }
        }
    }
}
