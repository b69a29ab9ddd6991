/*
 * Holds one batch row keyed by a recipe, pairing it with an optional active product and deriving
 * its validity, status image and tooltip from that product. RecipeId and ProductId are the stored
 * state. The recipe, product, key, error flag, image and tooltip are computed on each read from
 * them through list-object lookups. Each setter raises change notifications for the values derived
 * from it, and HasChanges combines a changed flag with a comparison against an earlier JSON
 * snapshot.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingCopyActiveProductRow : BatchProcessingRowBase, INorrorelErrorInfo
    {
        
        /// <summary>
        /// True when the changed flag is set or a snapshot exists and the row's current JSON
        /// differs from it; with no snapshot only the flag counts.
        /// </summary>
        [JsonIgnore] public override bool HasChanges => _isChanged || (_originalSnapshot != null && _originalSnapshot != this.ToJson());
        [JsonIgnore] public override string Id => DomainKey;
        [JsonIgnore] public string DomainKey => CreateDomainKey(RecipeId);

        private int _recipeId;

        public int RecipeId
        {
            get => _recipeId;
            set
            {
                if (_recipeId == value)
                    return;
                _recipeId = value;
                // DomainKey, Id and Recipe are all computed from RecipeId, so each gets a
                // notification along with RecipeId itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Recipe));
                NotifyOfPropertyChange(nameof(RecipeId));
            }
        }

        [JsonIgnore] public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId);

        private int? _productId;

        public int? ProductId
        {
            get => _productId;
            set
            {
                if (Equals(_productId, value))
                    return;
                _productId = value;
                // Product, HasErrors, Image and ToolTip all read ProductId, so each must be
                // re-announced whenever it changes.
                NotifyOfPropertyChange(nameof(Product));
                NotifyOfPropertyChange(nameof(HasErrors));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(ProductId));
            }
        }

        [JsonIgnore] public ListProduct Product => GetListObject<ListProduct>(ProductId);

        private string _error;

        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value)) return;
                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// For validation
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the token's translated text as the row error, which raises the Error notification
        /// through its setter.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message) => Error = message.TokenTranslatedValue;

        public BatchProcessingCopyActiveProductRow()
        {
            
        }

        /// <summary>
        /// Has entity error
        /// </summary>
        [JsonIgnore] public bool HasErrors => !ProductId.HasValue || !Product.HasReadPermission;

        /// <summary>
        /// Image
        /// </summary>
        [JsonIgnore] public NorrorelImage Image => HasErrors ? NorrorelImage.Cancel : NorrorelImage.Ok;

        /// <summary>
        /// Tooltip describing the row status
        /// </summary>
        [JsonIgnore]
        public string ToolTip
        {
            get
            {
                // Three outcomes: no product id gives the no-active-product label, a product the
                // user may read gives the available tooltip, and otherwise the
                // insufficient-permissions message. Product is looked up only once ProductId has a
                // value.
                if (ProductId.HasValue)
                    return Product.HasReadPermission
                        ? BestmixToken.Tooltip_Available.TokenTranslatedValue
                        : BestmixToken.ErrMsg_InsufficientPermissions.TokenTranslatedValue;
                return BestmixToken.UILabel_NoActiveProduct.TokenTranslatedValue;
            }
        }
    }
}
