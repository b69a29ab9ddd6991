/*
 * Describes how one recipe is produced at one site. The recipe id and site id together form the
 * domain key, and the site id alone forms the security key. The display text combines the resolved
 * recipe's code and description with the translated site caption and the site description. The
 * setters for these two ids raise notifications for every derived key and display property that
 * reads them, while the other production settings (thresholds, capacities, rounding factors,
 * scale, dosing order and bin) are stored values that notify only themselves. Creator and modifier
 * names resolve to user names and fall back to the raw stored value. The class is marked as never
 * cached.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    [Serializable]
    public sealed class ListRecipeProductionProperty : ListObject<RecipeProductionProperty>, INeverCache
   {
        /// <summary>
        /// Code is not part of the key or display text here, so its setter notifies only itself;
        /// String.Equals compares ordinally and treats two nulls as equal.
        /// </summary>
        public string Code
        {
            get => _code;
            set
            {
                if (String.Equals(_code, value))
                {
                    return;
                }
                _code = value;
                NotifyOfPropertyChange(() => Code);
            }
        }

        private string _code;

        #region DisplayValue / DomainKey / SecurityKey

        /// <inheritdoc />
        [JsonIgnore]
        public override string DisplayValue => $"{Recipe?.Code} - {Recipe?.DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}";

        /// <inheritdoc />
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(RecipeId, SiteId);

        /// <inheritdoc />
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(SiteId);

        #endregion

        #region RecipeId

        public int RecipeId
        {
            get => _recipeId;
            set
            {
                if (_recipeId == value)
                {
                    return;
                }

                // RecipeId does not feed SecurityKey, so unlike SiteId it does not notify it.
                _recipeId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Recipe);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => DisplayValueAsRelation);
                NotifyOfPropertyChange(() =>RecipeId);
            }
        }

        private int _recipeId;

        /// <inheritdoc />
        [JsonIgnore]
        public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId);

        #endregion

        #region SiteId

        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                {
                    return;
                }

                _siteId = value;
                NotifyOfPropertyChange(() => DomainKey);
                // SecurityKey is built from SiteId, so a site change must notify it in addition to
                // DomainKey, Site and both display texts.
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => Site);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => DisplayValueAsRelation);
                NotifyOfPropertyChange(() => SiteId);
            }
        }

        private int _siteId;

        /// <inheritdoc />
        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        #endregion

        #region IsAvailable

        public bool IsAvailable
        {
            get => _isAvailable;
            set
            {
                // Same guard as the other setters, so assigning the current value raises no
                // notification.
                if (_isAvailable == value) return;
                _isAvailable = value;
                NotifyOfPropertyChange(() => IsAvailable);
            }
        }

        private bool _isAvailable;

        #endregion

        #region Threshold

        public double? Threshold
        {
            get => _threshold;
            set
            {
                // Nullable.Equals keeps null distinct from 0, and setting null over null does
                // nothing.
                if (Nullable.Equals(_threshold,value))
                {
                    return;
                }
                _threshold = value;
                NotifyOfPropertyChange(() => Threshold);
            }
        }

        private double? _threshold;

        #endregion

        #region VisualThreshold

        public double? VisualThreshold
        {
            get => _visualThreshold;
            set
            {
                if (Nullable.Equals(_visualThreshold, value))
                {
                    return;
                }
                _visualThreshold = value;
                NotifyOfPropertyChange(() => VisualThreshold);
            }
        }

        private double? _visualThreshold;

        #endregion

        #region Capacity

        public double? Capacity
        {
            get => _capacity;
            set
            {
                if (Nullable.Equals(_capacity, value))
                {
                    return;
                }
                _capacity = value;
                NotifyOfPropertyChange(() => Capacity);
            }
        }

        private double? _capacity;

        #endregion

        #region VisualCapacity

        /// <summary>
        /// Unlike Capacity, this value is a non-nullable double, so it starts at 0 and is compared
        /// with ==.
        /// </summary>
        public double VisualCapacity
        {
            get => _visualCapacity;
            set
            {
                if (_visualCapacity == value) { return; }
                _visualCapacity = value;
                NotifyOfPropertyChange(() => VisualCapacity);
            }
        }

        private double _visualCapacity;

        #endregion

        #region RoundingFactor

        /// <summary>
        /// The rounding factors and Scale are stored as text, not numbers, and are compared
        /// ordinally with null-safe String.Equals.
        /// </summary>
        private string _roundingFactor;

        public string RoundingFactor
        {
            get => _roundingFactor;
            set
            {
                if (String.Equals(_roundingFactor, value))
                {
                    return;
                }
                _roundingFactor = value;
                NotifyOfPropertyChange(() => RoundingFactor);
            }
        }


        #endregion

        #region VisualRoundingFactor

        private string _visualRoundingFactor;

        public string VisualRoundingFactor
        {
            get => _visualRoundingFactor;
            set
            {
                if (String.Equals(_visualRoundingFactor, value))
                {
                    return;
                }
                _visualRoundingFactor = value;
                NotifyOfPropertyChange(() => VisualRoundingFactor);
            }
        }


        #endregion

        #region Scale

        public string Scale
        {
            get => _scale;
            set
            {
                if(String.Equals(_scale, value))
                {
                    return;
                }
                _scale = value;
                NotifyOfPropertyChange(() => Scale);
            }
        }

        private string _scale;

        #endregion

        #region DosingOrder

        public int? DosingOrder
        {
            get => _dosingOrder;
            set
            {
                // DosingOrder and Bin are optional integers; null is kept distinct from 0.
                if(Nullable.Equals(_dosingOrder, value))
                {
                    return;
                }
                _dosingOrder = value;
                NotifyOfPropertyChange(() => DosingOrder);
            }
        }

        private int? _dosingOrder;



        #endregion

        #region Bin

        public int? Bin
        {
            get => _bin;
            set
            {
                if (Nullable.Equals(_bin, value))
                {
                    return;
                }
                _bin = value;
                NotifyOfPropertyChange(() => Bin);
            }
        }

        private int? _bin;

        #endregion

        #region DisplayValueAsRelation

        /// <inheritdoc />
        [JsonIgnore]
        public override string DisplayValueAsRelation
        {
            get
            {
                // When the site resolves, the result is the site domain type's display value, " -
                // ", then the site's own display value. When it does not resolve, the result is an
                // empty string.
                return Site != null ? BestmixDomainType.Site.DisplayValue + " - " + Site.DisplayValue : string.Empty;
            }
        }

        #endregion

        #region ICanBeModifiedByPerson

        /// <inheritdoc />
        [JsonIgnore]
        public override string CreatedByUserName => base.GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        /// <inheritdoc />
        [JsonIgnore]
        public override string ModifiedByUserName => base.GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;

        #endregion
    }
}
