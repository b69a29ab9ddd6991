/*
 * Describes a combo box placed in a menu. It holds the items to list, and where given the selected
 * item, as expressions, and a callback can receive selection changes. The four constructors cover
 * a fixed or expression-based token and image, combined with either a change callback or a
 * selected-item expression; whichever of the two is not chosen stays null. Each setter returns
 * early on an equal value and otherwise calls OnPropertyChanged. Disposal clears the callback and
 * both expressions after the base item is disposed.
 */
namespace Norrorel.Framework.Frontend.Classes.Menu
{
    using System;
    using System.Linq.Expressions;
    using NorrorelEnums;

    public class NorrorelMenuCombobox : NorrorelMenuItem
    {
        private Expression<Func<object>> _itemsSource;
        private Expression<Func<object>> _selectedItem;
        private Action<object> _selectedItemChanged;
        /// <summary>
        /// Set from the width argument of a constructor, which defaults to 200.
        /// </summary>
        private int _editWidth;
        private string _displayMember;

        public Expression<Func<object>> ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (Equals(_itemsSource, value))
                {
                    return;
                }
                
                _itemsSource = value;
                OnPropertyChanged(nameof(ItemsSource));
            }
        }        
        
        public Expression<Func<object>> SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }
                
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public Action<object> SelectedItemChanged
        {
            get => _selectedItemChanged;
            set
            {
                // Delegates compare by target and method, so assigning the same method on the same
                // object counts as unchanged.
                if (Equals(_selectedItemChanged, value))
                {
                    return;
                }
                
                _selectedItemChanged = value;
                OnPropertyChanged(nameof(SelectedItemChanged));
            }
        }

        public int EditWidth
        {
            get => _editWidth;
            set
            {
                if (_editWidth == value)
                {
                    return;
                }
                
                _editWidth = value;
                OnPropertyChanged(nameof(EditWidth));
            }
        }

        public string DisplayMember
        {
            get => _displayMember;
            set
            {
                // The comparison is ordinal, so a member name that differs only in letter case
                // counts as a change.
                if (string.Equals(_displayMember, value, StringComparison.Ordinal))
                {
                    return;
                }
                
                _displayMember = value;
                OnPropertyChanged(nameof(DisplayMember));
            }
        }

        /// <summary>
        /// Takes a fixed token and image with a callback for selection changes; SelectedItem stays
        /// null.
        /// </summary>
        public NorrorelMenuCombobox(
            NorrorelTranslateToken token,
            NorrorelImage image,
            Expression<Func<object>> itemsSource,
            string displayMember,
            Action<object> selectedItemChanged,
            Expression<Func<bool>> hasAccess,
            int width = 200)
            : base(token, image)
        {
            ItemsSource = itemsSource;
            DisplayMember = displayMember;
            SelectedItemChanged = selectedItemChanged;
            EditWidth = width;
            // A missing access rule becomes one that always grants access.
            HasAccess = hasAccess ?? (() => true);
        }
        
        /// <summary>
        /// Same as the callback constructor above, except that the token and image come from
        /// expressions and the name is handed to the base item.
        /// </summary>
        public NorrorelMenuCombobox(
            Expression<Func<NorrorelTranslateToken>> dynamicToken,
            Expression<Func<NorrorelImage>> dynamicImage,
            Expression<Func<object>> itemsSource,
            string displayMember,
            Action<object> selectedItemChanged,
            Expression<Func<bool>> hasAccess,
            string name,
            int width = 200)
            : base(dynamicToken, dynamicImage, name)
        {
            ItemsSource = itemsSource;
            DisplayMember = displayMember;
            SelectedItemChanged = selectedItemChanged;
            EditWidth = width;
            HasAccess = hasAccess ?? (() => true);
        }

        /// <summary>
        /// Takes a fixed token and image with a selected-item expression instead of a callback;
        /// SelectedItemChanged stays null.
        /// </summary>
        public NorrorelMenuCombobox(
            NorrorelTranslateToken token,
            NorrorelImage image,
            Expression<Func<object>> itemsSource,
            string displayMember,
            Expression<Func<object>> selectedItem,
            Expression<Func<bool>> hasAccess,
            int width = 200)
            : base(token, image)
        {
            ItemsSource = itemsSource;
            DisplayMember = displayMember;
            SelectedItem = selectedItem;
            EditWidth = width;
            HasAccess = hasAccess ?? (() => true);
        }
        
        public NorrorelMenuCombobox(
            Expression<Func<NorrorelTranslateToken>> dynamicToken,
            Expression<Func<NorrorelImage>> dynamicImage,
            Expression<Func<object>> itemsSource,
            string displayMember,
            Expression<Func<object>> selectedItem,
            Expression<Func<bool>> hasAccess,
            string name,
            int width = 200)
            : base(dynamicToken, dynamicImage, name)
        {
            ItemsSource = itemsSource;
            DisplayMember = displayMember;
            SelectedItem = selectedItem;
            EditWidth = width;
            HasAccess = hasAccess ?? (() => true);
        }

        /// <summary>
        /// Setting each property to null raises its notification unless it is already null, so
        /// bindings see the cleared values after the base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            SelectedItemChanged = null;
            SelectedItem = null;
            ItemsSource = null;
        }
    }
}
