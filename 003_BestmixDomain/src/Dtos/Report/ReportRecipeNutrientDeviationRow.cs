/*
 * Holds one nutrient's deviation check for a recipe in a report, keyed by recipe id and nutrient
 * id. The full constructor copies the constraint's visual bounds. It then derives an allowed band,
 * LowerDeviation to UpperDeviation, from the tighter bound on each side widened by the deviation
 * settings. LimitExceeded compares ProductValue against that band. The parameterless constructor
 * serves JSON deserialization, where the band is read back rather than computed, and setters skip
 * equal values and announce the computed properties that read them.
 */
using System;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    public sealed class ReportRecipeNutrientDeviationRow : BlobValue
    {
        /// <summary>
        /// Type starts as an empty string rather than null. A value present in the JSON then
        /// replaces it.
        /// </summary>
        [JsonConstructor]
        public ReportRecipeNutrientDeviationRow()
        {
            Type = "";
            
        }

        public ReportRecipeNutrientDeviationRow(int recipeId, NutrientConstraint nutrientConstraint, NutrientDeviation nutrientDeviation, int unitId)
        {
            RecipeId = recipeId;
            NutrientId = nutrientConstraint.NutrientId;
            // The constraint type is kept only as its translate token cast to string, not as the
            // constraint object.
            Type = (string)nutrientConstraint.ConstraintType.TranslateToken;
            UnitId = unitId;
            Minimum = nutrientConstraint.VisualMinimum;
            Maximum = nutrientConstraint.VisualMaximum;
            LowerLimit = nutrientConstraint.VisualLowerLimit;
            UpperLimit = nutrientConstraint.VisualUpperLimit;
            // Must run after the four bounds are assigned, because the calculation reads Minimum,
            // Maximum, LowerLimit and UpperLimit back from the properties.
            CalculateLowerAndUpperDeviations(nutrientDeviation);
        }

        private void CalculateLowerAndUpperDeviations(NutrientDeviation nutrientDeviation)
        {
            // Takes the higher, tighter of Minimum and LowerLimit when both exist, otherwise
            // whichever is set. When neither is set the base is null, which makes LowerDeviation
            // null too. Example: Minimum 10 and LowerLimit 12 give a base of 12.
            var lowerLimitBase = Minimum != null && LowerLimit != null ? Math.Max(Minimum.Value, LowerLimit.Value) : Minimum ?? LowerLimit;
            // A percentual deviation scales the base, while any other type uses the absolute
            // visual amount. Example: base 12 with DeviationMinimum 0.1 gives an amount of 1.2, so
            // LowerDeviation becomes 10.8.
            var lowerDeviationAmount = nutrientDeviation.DeviationTypeName == BestmixNutrientDeviationType.Percentual.Name ? nutrientDeviation.DeviationMinimum * lowerLimitBase : nutrientDeviation.VisualDeviationMinimum;
            LowerDeviation = lowerLimitBase - lowerDeviationAmount;

            // Mirrors the lower side, so the lower of Maximum and UpperLimit wins. Example:
            // Maximum 50 and UpperLimit 45 give a base of 45, and an absolute
            // VisualDeviationMaximum of 5 then makes UpperDeviation 50.
            var upperLimitBase = Maximum != null && UpperLimit != null ? Math.Min(Maximum.Value, UpperLimit.Value) : Maximum ?? UpperLimit;
            var upperDeviationAmount = nutrientDeviation.DeviationTypeName == BestmixNutrientDeviationType.Percentual.Name ? nutrientDeviation.DeviationMaximum * upperLimitBase : nutrientDeviation.VisualDeviationMaximum;
            UpperDeviation = upperLimitBase + upperDeviationAmount;
            

        }

        /// <summary>
        /// First key part. Recipe and DomainKey are announced because both read it.
        /// </summary>
        [DomainKeyField(1)]
        public int RecipeId {
            get => _recipeId;
            set {
                if (_recipeId == value) {
                    return;
                }

                _recipeId = value;
                NotifyOfPropertyChange(nameof(Recipe));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(RecipeId));
                
            }
        }

        /// <summary>
        /// Looked up from RecipeId on each read rather than stored.
        /// </summary>
        [JsonIgnore()]
        public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId, true);

        
        /// <summary>
        /// Second key part alongside RecipeId. Nutrient and DomainKey read it.
        /// </summary>
        [DomainKeyField(2)]
        public int NutrientId {
            get => _nutrientId;
            set {
                if (_nutrientId == value) {
                    return;
                }

                _nutrientId = value;
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(NutrientId));
                
            }
        }


        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId, true);
        /// <summary>
        /// Not part of the key, so only Unit and UnitId are announced.
        /// </summary>
        public int UnitId {
            get => _unitId;
            set {
                if (_unitId == value) {
                    return;
                }

                _unitId = value;
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(UnitId));
                
                
            }
        }


        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

        public string Type
        {
            get => _type;
            set
            {
                // Plain == on strings compares ordinally, including null.
                if (_type == value) return;
                _type = value;
                NotifyOfPropertyChange(nameof(Type));
            }
        }

        /// <summary>
        /// LimitExceeded is announced too, because it compares this value against the band.
        /// </summary>
        public double? ProductValue {
            get => _productValue;
            set {
                if (Nullable.Equals(_productValue, value)) {
                    return;
                }

                _productValue = value;
                NotifyOfPropertyChange(nameof(LimitExceeded));
                NotifyOfPropertyChange(nameof(ProductValue));
                
            }
        }

        /// <summary>
        /// Neither the historical value nor the recipe value affects LimitExceeded, so each
        /// notifies only itself.
        /// </summary>
        public double? HistoricalProductValue {
            get => _historicalProductValue;
            set {
                if (Nullable.Equals(_historicalProductValue, value)) {
                    return;
                }

                _historicalProductValue = value;
                NotifyOfPropertyChange(nameof(HistoricalProductValue));
            }
        }

        
        public double? RecipeValue {
            get => _recipeValue;
            set {
                if (Nullable.Equals(_recipeValue, value)) {
                    return;
                }

                _recipeValue = value;
                NotifyOfPropertyChange(nameof(RecipeValue));
                
            }
        }

        
        /// <summary>
        /// Changing a bound after construction does not recompute LowerDeviation or UpperDeviation.
        /// Those are derived only in the full constructor.
        /// </summary>
        public double? Minimum {
            get => _minimum;
            set {
                if (Nullable.Equals(_minimum, value)) {
                    return;
                }

                _minimum = value;
                NotifyOfPropertyChange(nameof(Minimum));
                
            }
        }

        
        public double? Maximum {
            get => _maximum;
            set {
                if (Nullable.Equals(_maximum, value)) {
                    return;
                }

                _maximum = value;
                NotifyOfPropertyChange(nameof(Maximum));
                
            }
        }

        
        public double? LowerLimit {
            get => _lowerLimit;
            set {
                if (Nullable.Equals(_lowerLimit, value)) {
                    return;
                }

                _lowerLimit = value;
                NotifyOfPropertyChange(nameof(LowerLimit));
                
            }
        }

        
        public double? UpperLimit {
            get => _upperLimit;
            set {
                if (Nullable.Equals(_upperLimit, value)) {
                    return;
                }

                _upperLimit = value;
                NotifyOfPropertyChange(nameof(UpperLimit));
                
            }
        }

        /// <summary>
        /// Can also be set directly, as deserialization does. It announces LimitExceeded because
        /// the check reads it.
        /// </summary>
        public double? LowerDeviation {
            get => _lowerDeviation;
            set {
                if (Nullable.Equals(_lowerDeviation, value)) {
                    return;
                }

                _lowerDeviation = value;
                NotifyOfPropertyChange(nameof(LimitExceeded));
                NotifyOfPropertyChange(nameof(LowerDeviation));
                
            }
        }

        public double? UpperDeviation {
            get => _upperDeviation;
            set {
                if (Nullable.Equals(_upperDeviation, value)) {
                    return;
                }

                _upperDeviation = value;
                NotifyOfPropertyChange(nameof(LimitExceeded));
                NotifyOfPropertyChange(nameof(UpperDeviation));
                
            }
        }

        /// <summary>
        /// Lifted comparisons with a null operand are false. A null ProductValue therefore never
        /// counts as exceeded, and a null band edge is ignored. Example: the band 10.8 to 50 flags
        /// 9 and 51 but not 11.
        /// </summary>
        [JsonIgnore]
        public bool LimitExceeded =>
            ProductValue > UpperDeviation
                || ProductValue < LowerDeviation;

        
        /// <summary>
        /// Only recipe and nutrient form the key. Unit, type and values do not, so two rows for the
        /// same pair share a key.
        /// </summary>
        public override string DomainKey => CreateDomainKey(RecipeId, NutrientId);

        private int _recipeId;
        private int _nutrientId;
        private int _unitId;
        private string _type;
        private double? _productValue;
        private double? _historicalProductValue;
        private double? _recipeValue;
        private double? _minimum;
        private double? _maximum;
        private double? _lowerLimit;
        private double? _upperLimit;
        private double? _lowerDeviation;
        private double? _upperDeviation;
    }
}
