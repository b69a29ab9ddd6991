/*
 * A bindable list form of a nutrient. It holds the nutrient's unit ids, expression, recalculation
 * flags and classification in plain fields behind change-notifying setters. Unit and
 * analysis-method objects are not kept. Their ids are stored and the objects are fetched through
 * GetListObject each time they are read. Derived members such as the sub-type checks,
 * CanBeReferenceNutrient and the unit display strings are computed on read. For that reason, each
 * setter notifies every property that reads its field before it notifies itself. Members marked
 * JsonIgnore are computed and are left out of JSON output.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using Norrorel.Framework;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.ListObjects
{
    [DebuggerDisplay("DomainKey:{DomainKey}, Description:{Description?.Text}, Created by: {CreatedByUserName}, {CreatedByUserName}")]
    public sealed class ListNutrient : ListObjectWithCodeDescFolder<Nutrient>, INutrient, IHasDisplayValueWithUnit
    {
        /// <summary>
        /// This holds the name that UnitType later looks up. Null means no unit type is set.
        /// </summary>
        string unitTypeName;
        string equationCode;
        NutrientExpression fixedExpression;
        /// <summary>
        /// This is the persisted expression object. It is kept apart from the editable
        /// userExpression string, and nothing in this class copies one into the other.
        /// </summary>
        NutrientExpression userExpressionStored;
        MultiLanguageText fixedText;
        string userExpression;
        bool isSystemNutrient;
        bool recalculateDryMatter;
        bool recalculateInEndProduct;
        bool isInverse;
        /// <summary>
        /// These nullable ids use null to mean that no unit or method is linked. The matching
        /// list-object properties then pass null to GetListObject.
        /// </summary>
        int? weightBaseUnitId;
        int? volumeBaseUnitId;
        int? absoluteUnitId;
        int? analysisMethodId;
        string memo;
        int? sequence;
        string domainSubTypeName;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        public string UnitTypeName
        {
            get { return this.unitTypeName; }
            set
            {
                // The static string.Equals is ordinal and null-safe. Reassigning an equal name, or
                // null over null, raises no notifications.
                if (string.Equals(unitTypeName, value)) return;
                unitTypeName = value;
                NotifyOfPropertyChange(() => UnitType);
                NotifyOfPropertyChange(() => UnitTypeName);
            }
        }

        [JsonIgnore]
        public BestmixUnitType UnitType
        {
            // This returns null without a lookup when no name is set. Otherwise it returns
            // whatever BestmixUnitType.GetByName finds for the name.
            get { return UnitTypeName != null ? BestmixUnitType.GetByName(UnitTypeName) : null; }
        }

        public string EquationCode
        {
            get { return this.equationCode; }
            set
            {
                if (string.Equals(equationCode, value)) return;
                equationCode = value;
                NotifyOfPropertyChange(() => EquationCode);
            }
        }

        public NutrientExpression FixedExpression
        {
            get { return this.fixedExpression; }
            set
            {
                // object.Equals uses NutrientExpression's own equality if that type defines one,
                // and reference identity otherwise. A new but equal instance may therefore still
                // raise a notification.
                if (Equals(fixedExpression, value)) return;
                fixedExpression = value;
                NotifyOfPropertyChange(() => FixedExpression);
            }
        }

        public NutrientExpression UserExpressionStored
        {
            get { return this.userExpressionStored; }
            set
            {
                if (Equals(userExpressionStored, value)) return;
                userExpressionStored = value;
                // HasExpression and UserExpressionInDb both read this object, so they are notified
                // along with it.
                NotifyOfPropertyChange(() => HasExpression);
                NotifyOfPropertyChange(() => UserExpressionInDb);
                NotifyOfPropertyChange(() => UserExpressionStored);
            }
        }

        public MultiLanguageText FixedText
        {
            get { return this.fixedText; }
            set
            {
                // The == here compares references unless MultiLanguageText overloads the operator.
                if (fixedText == value) return;
                fixedText = value;
                NotifyOfPropertyChange(() => FixedText);
            }
        }

        [JsonIgnore]
        public bool HasExpression
        {
            // This gives false when no stored expression exists, instead of throwing.
            get { return UserExpressionStored?.HasExpression ?? false; }
        }

        [JsonIgnore]
        public string UserExpressionInDb
        {
            get { return UserExpressionStored?.Expression; }
        }

        public string UserExpression
        {
            get { return this.userExpression; }
            set
            {
                if (string.Equals(userExpression, value)) return;
                userExpression = value;
                NotifyOfPropertyChange(() => UserExpression);
            }
        }


        public bool IsSystemNutrient
        {
            get { return this.isSystemNutrient; }
            set
            {
                if (isSystemNutrient == value) return;
                isSystemNutrient = value;
                NotifyOfPropertyChange(() => IsSystemNutrient);
            }
        }

        /// <summary>
        /// The three sub-type checks compare DomainSubTypeName with the enum value's Name using
        /// case-sensitive ordinal equality.
        /// </summary>
        [JsonIgnore]
        public bool IsQuantitative => DomainSubTypeName == ((NorrorelEnum)BestmixNutrientType.QuantitativeNutrient).Name;

        [JsonIgnore]
        public bool IsRatio => DomainSubTypeName == ((NorrorelEnum)BestmixNutrientType.RatioNutrient).Name;

        [JsonIgnore]
        public bool IsSum => DomainSubTypeName == ((NorrorelEnum)BestmixNutrientType.SumNutrient).Name;


        public bool RecalculateDryMatter
        {
            get { return this.recalculateDryMatter; }
            set
            {
                if (recalculateDryMatter == value) return;
                recalculateDryMatter = value;
                NotifyOfPropertyChange(() => RecalculateDryMatter);
            }
        }

        public bool RecalculateInEndProduct
        {
            get { return this.recalculateInEndProduct; }
            set
            {
                if (recalculateInEndProduct == value) return;
                recalculateInEndProduct = value;
                NotifyOfPropertyChange(() => RecalculateInEndProduct);
            }
        }

        public bool IsInverse
        {
            get { return this.isInverse; }
            set
            {
                if (isInverse == value) return;
                isInverse = value;
                // CanBeReferenceNutrient reads IsInverse, so it must be refreshed as well.
                NotifyOfPropertyChange(() => CanBeReferenceNutrient);
                NotifyOfPropertyChange(() => IsInverse);
            }
        }

        public int? WeightBaseUnitId
        {
            get { return this.weightBaseUnitId; }
            set
            {
                if (weightBaseUnitId == value) return;
                weightBaseUnitId = value;
                // Three properties derive from this id: the resolved unit and two display strings
                // built from that unit's description.
                NotifyOfPropertyChange(() => WeightBaseUnit);
                NotifyOfPropertyChange(() => DisplayValueWithWeightBaseUnit);        
                NotifyOfPropertyChange(() => UnitDescriptionOrNoDescription);
                NotifyOfPropertyChange(() => WeightBaseUnitId);
            }
        }

        public int? VolumeBaseUnitId
        {
            get { return this.volumeBaseUnitId; }
            set
            {
                if (volumeBaseUnitId == value) return;
                volumeBaseUnitId = value;
                NotifyOfPropertyChange(() => VolumeBaseUnit);
                NotifyOfPropertyChange(() => VolumeBaseUnitId);
            }
        }

        public int? AbsoluteUnitId
        {
            get { return this.absoluteUnitId; }
            set
            {
                if (absoluteUnitId == value) return;
                absoluteUnitId = value;
                NotifyOfPropertyChange(() => AbsoluteUnit);
                NotifyOfPropertyChange(() => AbsoluteUnitId);
            }
        }

        [JsonIgnore]
        public ListUnit WeightBaseUnit
        {
            // The unit is looked up on every get. Nothing is cached here, so the result follows
            // the current id.
            get { return GetListObject<ListUnit>(WeightBaseUnitId); }
        }

        [JsonIgnore]
        public ListUnit VolumeBaseUnit
        {
            get { return GetListObject<ListUnit>(VolumeBaseUnitId); }
        }

        [JsonIgnore]
        public ListUnit AbsoluteUnit
        {
            get { return GetListObject<ListUnit>(AbsoluteUnitId); }
        }

        public int? AnalysisMethodId
        {
            get
            { return this.analysisMethodId; }
            set
            {
                if (analysisMethodId == value) return;
                analysisMethodId = value;
                NotifyOfPropertyChange(() => AnalysisMethod);
                NotifyOfPropertyChange(() => AnalysisMethodId);
            }
        }

        [JsonIgnore]
        public ListAnalysisMethod AnalysisMethod
        {
            get { return GetListObject<ListAnalysisMethod>(AnalysisMethodId); }
        }

        [JsonIgnore]
        public string DisplayValueWithWeightBaseUnit => this.DisplayValue + " - " + WeightBaseUnit?.DescriptionOrNoDescription;

        [JsonIgnore]
        public string UnitDescriptionOrNoDescription => WeightBaseUnit?.DescriptionOrNoDescription;
        
        public string Memo
        {
            get { return this.memo; }
            set
            {
                if (string.Equals(memo, value)) return;
                memo = value;
                NotifyOfPropertyChange(() => Memo);
            }
        }

        [JsonIgnore]
        public bool CanBeReferenceNutrient => IsQuantitative && !IsInverse;

        public int? Sequence
        {
            get { return this.sequence; }
            set
            {
                if (sequence == value) return;
                sequence = value;
                NotifyOfPropertyChange(() => Sequence);
            }
        }

        public string DomainSubTypeName
        {
            get { return this.domainSubTypeName; }
            set
            {
                if (string.Equals(domainSubTypeName, value)) return;
                domainSubTypeName = value;
                // All three sub-type checks, CanBeReferenceNutrient and DomainSubType depend on
                // this name, so each is notified before the name itself.
                NotifyOfPropertyChange(() => IsQuantitative);
                NotifyOfPropertyChange(() => CanBeReferenceNutrient);
                NotifyOfPropertyChange(() => IsRatio);
                NotifyOfPropertyChange(() => IsSum);
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// NutrientCode, NutrientDescription and NutrientExtendedDescription are pass-through
        /// aliases of the inherited Code, Description and ExtendedDescription. They are ignored by
        /// JSON, so the values are not written a second time.
        /// </summary>
        [JsonIgnore]
        public string NutrientCode => Code;

        [JsonIgnore]
        public IMultiLanguageTextRead NutrientDescription => Description;

        [JsonIgnore]
        public IMultiLanguageTextRead NutrientExtendedDescription => ExtendedDescription;
    }
}
