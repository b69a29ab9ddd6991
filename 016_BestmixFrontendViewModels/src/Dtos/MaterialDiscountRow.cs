/*
 * Shows one ingredient in a discount grid. Descriptive and security members read from the
 * ingredient, and the discount is the only editable value. VisualDiscount raises PropertyChanged
 * itself through OnPropertyChanged. With no ingredient, the defaults are Id 0, null texts, no
 * permissions and blocked by security. The security setters accept only the current value and
 * throw for any other.
 */
using System.ComponentModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos
{
    public class MaterialDiscountRow : ISecurityItem, INotifyPropertyChanged
    {
        private readonly ListIngredient _ingredient;
        private readonly ListUnit _currencyUnit;
        private readonly ListUnit _priceWeightUnit;
        private readonly string _ingredientOverlayDescription;
        private double? _visualDiscount;

        public MaterialDiscountRow(ListIngredient ingredient, string ingredientOverlayDescription,  ListUnit currencyUnit,
            ListUnit priceWeightUnit)
        {
            _ingredient = ingredient;
            _currencyUnit = currencyUnit;
            _priceWeightUnit = priceWeightUnit;
            _ingredientOverlayDescription = ingredientOverlayDescription;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id => _ingredient?.Id ?? 0;

        public string Code => _ingredient?.Code;

        public string Description
        {
            get
            {
                // A non-blank overlay description takes priority over the ingredient's own
                // description text.
                if(!string.IsNullOrWhiteSpace(_ingredientOverlayDescription))
                    return _ingredientOverlayDescription;
                return _ingredient?.DescriptionText;
            }
        }
        
        public string ExtendedDescription => _ingredient?.ExtendedDescriptionText;
        
        public string CustomerDescription => _ingredient?.CustomerDescription;
        
        public string StatusDescription => _ingredient?.StatusDescriptionOrNoDescription;

        public string DisplayUnit =>
            $"{_currencyUnit?.DescriptionOrNoDescription} / {_priceWeightUnit?.DescriptionOrNoDescription} {_ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";

        public double? VisualDiscount
        {
            get => _visualDiscount;
            set
            {
                if (Equals(_visualDiscount, value)) return;
                _visualDiscount = value;
                OnPropertyChanged(nameof(VisualDiscount));
            }
        }

        public EntityPermission Permission
        {
            get => _ingredient?.Permission ?? default;
            set
            {
                if (Permission == value) return;
                // Assigning the current value is a no-op; any different value throws
                // NotSupportedException.
                throw new System.NotSupportedException();
            }
        }

        public bool HasReadPermission => _ingredient?.HasReadPermission ?? false;
        
        public bool HasUpdatePermission => _ingredient?.HasUpdatePermission ?? false;
        
        public bool HasDeletePermission => _ingredient?.HasDeletePermission ?? false;

        public bool BlockedBySecurity
        {
            // Defaults to blocked when there is no ingredient, so such a row is not treated as
            // accessible.
            get => _ingredient?.BlockedBySecurity ?? true;
            set
            {
                if (BlockedBySecurity == value) return;
                throw new System.NotSupportedException();
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
