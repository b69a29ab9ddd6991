/*
 * Row tying an ingredient to an optional push-pull framework and to a framework ingredient id,
 * with selection and read-only flags for a bound view. The constructor assigns through the
 * property setters. Ingredient and PushPullFramework are resolved from their ids through
 * GetListObject and left out of JSON. Each id setter also notifies the resolved object and, for
 * the framework, its description, so dependent columns refresh together.
 */
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos
{
    public class PushFrameworkIngredientRow : OverwritableObjectWithListObjects
    {
        private bool _isSelected;
        private bool _isReadOnly;
        private int _ingredientId;
        private int? _pushPullFrameworkId;
        private int _frameworkIngredientId;

        public PushFrameworkIngredientRow(int ingredientId,
            bool isSelected,
            int? pushPullFrameworkId,
            int frameworkIngredientId)
        {
            // Assigning through the setters means an argument equal to the field default (0, false
            // or null) raises no notification, because each setter skips unchanged values.
            IngredientId = ingredientId;
            IsSelected = isSelected;
            PushPullFrameworkId = pushPullFrameworkId;
            FrameworkIngredientId = frameworkIngredientId;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyOfPropertyChange(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Not a constructor argument, so every new row starts with it set to false.
        /// </summary>
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    NotifyOfPropertyChange(nameof(IsReadOnly));
                }
            }
        }

        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId != value)
                {
                    _ingredientId = value;
                    // Ingredient is derived from the id, so it is notified before the id itself.
                    NotifyOfPropertyChange(nameof(Ingredient));
                    NotifyOfPropertyChange(nameof(IngredientId));
                }
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        public int? PushPullFrameworkId
        {
            get => _pushPullFrameworkId;
            set
            {
                if (_pushPullFrameworkId != value)
                {
                    _pushPullFrameworkId = value;
                    // Changing the framework id changes both the resolved framework and its
                    // description text, so both are notified.
                    NotifyOfPropertyChange(nameof(PushPullFramework));
                    NotifyOfPropertyChange(nameof(PushPullFrameworkDescriptionOrNoDescription));
                    NotifyOfPropertyChange(nameof(PushPullFrameworkId));
                }
            }
        }

        public int FrameworkIngredientId
        {
            get => _frameworkIngredientId;
            set
            {
                if (_frameworkIngredientId != value)
                {
                    _frameworkIngredientId = value;
                    NotifyOfPropertyChange(nameof(FrameworkIngredientId));
                }
            }
        }

        [JsonIgnore]
        public ListPushPullFramework PushPullFramework => GetListObject<ListPushPullFramework>(PushPullFrameworkId);

        /// <summary>
        /// Null when no framework resolves, because of the null-conditional access.
        /// </summary>
        public string PushPullFrameworkDescriptionOrNoDescription => 
            PushPullFramework?.DescriptionOrNoDescription;
    }
}
