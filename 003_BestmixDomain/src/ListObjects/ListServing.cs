using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// The class which is used for Servings
    /// </summary>
    public class ListServing : ListObjectWithCodeDescFolder<Serving>
    {
        #region private fields

        /// <summary>
        /// The portion is required (not nullable); ListViewDisplayValue, IsLiquid and the portion
        /// texts all read it.
        /// </summary>
        private int mPortionId;
        private string mDilutorTypeName;
        private int? mDilutorId;
        private double? mWeightDilutor;
        private int? mUnitId;
        private int? mNutrientReferenceTableId;
        private int? mServingsPerDay;

        #endregion

        #region JsonProperties

        /// <summary>
        /// Unlike the other key properties here, these keys are not marked JsonIgnore.
        /// </summary>
        public override string DomainKey
            => CreateDomainKey(Code);

        public override string SecurityKey
            => CreateSecurityKey(FolderId);

        /// <summary>
        /// The value for list views
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue
            => Code ?? "";

        /// <summary>
        /// The portion of the serving
        /// </summary>
        public int PortionId
        {
            get => mPortionId;
            set
            {
                if (mPortionId == value)
                {
                    return;
                }

                mPortionId = value;

                // Every property derived from the portion, including the liquid check and the list
                // text, is notified here.
                NotifyOfPropertyChange(() => Portion);
                NotifyOfPropertyChange(() => PortionUnitTypeName);
                NotifyOfPropertyChange(() => PortionDescription);
                NotifyOfPropertyChange(() => ListViewDisplayValue);
                NotifyOfPropertyChange(() => IsLiquid);
                NotifyOfPropertyChange(() => PortionId);
            }
        }

        [JsonIgnore]
        public ListPortion Portion
            => GetListObject<ListPortion>(PortionId);

        [JsonIgnore]
        public string PortionUnitTypeName
            => Portion?.Unit?.UnitType.Name;

        [JsonIgnore]
        public string PortionDescription
            => Portion?.DescriptionOrNoDescription;

        /// <summary>
        /// The name of the type of the dilutor formula
        /// </summary>
        public string DilutorTypeName
        {
            get => mDilutorTypeName;
            set
            {
                // The type name decides whether DilutorId refers to a recipe or an ingredient, so
                // Dilutor and HasDilutor are refreshed with it.
                if (mDilutorTypeName.EqualsIgnoreCase(value))
                {
                    return;
                }

                mDilutorTypeName = value;

                NotifyOfPropertyChange(() => DilutorType);
                NotifyOfPropertyChange(() => Dilutor);
                NotifyOfPropertyChange(() => HasDilutor);
                NotifyOfPropertyChange(() => DilutorTypeName);
            }
        }

        /// <summary>
        /// The type of the dilutor formula
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DilutorType
            => NorrorelDomainType.GetByName(DilutorTypeName);

        /// <summary>
        /// The Id of the dilutor formula
        /// </summary>
        public int? DilutorId
        {
            get => mDilutorId;
            set
            {
                if (mDilutorId == value)
                {
                    return;
                }

                mDilutorId = value;

                // The same id is resolved as both a recipe and an ingredient; only the one chosen
                // by DilutorTypeName is meaningful.
                NotifyOfPropertyChange(() => Recipe);
                NotifyOfPropertyChange(() => Dilutor);
                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => DilutorId);
            }
        }

        /// <summary>
        /// The Dilutor
        /// </summary>
        [JsonIgnore]
        public IListObject Dilutor
        {
            set
            {
                if (Equals(Dilutor, value))
                {
                    return;
                }

                DilutorTypeName = value == null ? null : value is ListRecipe ? BestmixDomainType.Recipe.Name : BestmixDomainType.Ingredient.Name;
                DilutorId = value?.Id;
                NotifyOfPropertyChange(() => Dilutor);
            }
            // A type name that exactly matches the recipe type name gives the recipe; any other
            // name, empty or null included, is treated as an ingredient. This comparison is
            // case-sensitive, unlike the setter of DilutorTypeName.
            get => DilutorTypeName == BestmixDomainType.Recipe.Name ? Recipe : (IListObject)Ingredient;
        }

        /// <summary>
        /// The recipe of the serving
        /// </summary>
        [JsonIgnore]
        public ListRecipe Recipe
            => GetListObject<ListRecipe>(DilutorId);

        /// <summary>
        /// The Ingredient
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient
            => GetListObject<ListIngredient>(DilutorId);

        /// <summary>
        /// The value of the weight
        /// </summary>
        public double? WeightDilutor
        {
            get => mWeightDilutor;
            set
            {
                if (mWeightDilutor == value)
                {
                    return;
                }

                mWeightDilutor = value;

                NotifyOfPropertyChange(() => WeightDilutor);
            }
        }

        /// <summary>
        /// The id of the unit of the weight
        /// </summary>
        public int? UnitId
        {
            get => mUnitId;
            set
            {
                if (mUnitId == value)
                {
                    return;
                }

                mUnitId = value;

                NotifyOfPropertyChange(() => Unit);
                NotifyOfPropertyChange(() => UnitId);
            }
        }

        /// <summary>
        /// The unit
        /// </summary>
        [JsonIgnore]
        public ListUnit Unit
            => GetListObject<ListUnit>(UnitId);

        /// <summary>
        /// The Id of the reference table
        /// </summary>
        public int? NutrientReferenceTableId
        {
            get => mNutrientReferenceTableId;
            set
            {
                if (mNutrientReferenceTableId == value)
                {
                    return;
                }

                mNutrientReferenceTableId = value;

                NotifyOfPropertyChange(() => NutrientReferenceTable);
                NotifyOfPropertyChange(() => NutrientReferenceTableId);
            }
        }

        /// <summary>
        /// The reference table
        /// </summary>
        [JsonIgnore]
        public ListNutrientReferenceTable NutrientReferenceTable
            => GetListObject<ListNutrientReferenceTable>(NutrientReferenceTableId);

        /// <summary>
        /// The amount of servings which feed by day. Used to calculate relatives to nutrient references.
        /// </summary>
        public int? ServingsPerDay
        {
            get => mServingsPerDay;
            set
            {
                if (mServingsPerDay == value)
                {
                    return;
                }

                mServingsPerDay = value;

                NotifyOfPropertyChange(() => ServingsPerDay);
            }
        }

        #endregion

        #region JsonIgnoreProperties

        /// <summary>
        /// The name of the user who created 
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName
            => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        /// <summary>
        /// The name of the user who updated 
        /// </summary>
        [JsonIgnore]
        public override string ModifiedByUserName
            => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;

        /// <summary>
        /// Like there is a diluttor or not
        /// </summary>
        [JsonIgnore]
        public bool HasDilutor
            => !string.IsNullOrEmpty(DilutorTypeName);

        /// <summary>
        /// The value to display in the list view
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue
            => Code + " - " + PortionDescription;

        /// <summary>
        /// The value for memo av clipboard
        /// </summary>
        [JsonIgnore]
        public override string DescriptionOrNoDescription
            => string.Empty;

        /// <summary>
        /// if the portion is a liquid portion
        /// </summary>
        [JsonIgnore]
        public bool IsLiquid
            => Portion?.Unit?.UnitType.Name == BestmixUnitType.VolumeUnit.Name;

        #endregion
    }
}
