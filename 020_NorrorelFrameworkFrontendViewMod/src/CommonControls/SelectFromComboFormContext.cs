/*
 * Backs a combo box paired with a form button. It holds the item list, the current item, and
 * callbacks for the button and for selection attempts. Callers push data in by Id. SetItems
 * replaces the list only when its content or the selected item actually changed, then raises
 * OnContentChanged with the selected index. SetEditedItem updates the matching item in place and
 * raises OnItemEdited. SetSelectedItem translates an Id into a list position for
 * OnSelectedItemChanged. Items are compared through their Id-ordered ToString forms, built by
 * ComboFormItemExtensions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls
{
    public class SelectFromComboFormContext : ViewModelBase
    {
        public const int SingleVersionItemCount = 0;

        private NorrorelTranslateToken _comboBoxTitle;
        private NorrorelTranslateToken _formButtonTitle;
        private NorrorelImage _formButtonImage;
        private Func<Task>? _onFormButtonPressed;
        private Func<bool>? _formButtonEnabled;

        private List<ComboFormItem> _items;
        private ComboFormItem? _currentItem;
        private Func<ComboFormItem, Task<bool>>? _itemSelectionAttempt;


        public SelectFromComboFormContext(Func<bool> formButtonEnabled)
        {
            Items = new List<ComboFormItem>();
            FormButtonEnabled = formButtonEnabled;
        }

        public NorrorelTranslateToken ComboBoxTitle
        {
            get => _comboBoxTitle;
            set
            {
                _comboBoxTitle = value;
                NotifyOfPropertyChange(nameof(ComboBoxTitle));
            }
        }


        public NorrorelTranslateToken FormButtonTitle
        {
            get => _formButtonTitle;
            set
            {
                _formButtonTitle = value;
                NotifyOfPropertyChange(nameof(FormButtonTitle));
            }
        }


        public NorrorelImage FormButtonImage
        {
            get => _formButtonImage;
            set
            {
                _formButtonImage = value;
                NotifyOfPropertyChange(nameof(FormButtonImage));
            }
        }

        public Func<Task>? OnFormButtonPressed
        {
            get => _onFormButtonPressed;
            set
            {
                _onFormButtonPressed = value;
                NotifyOfPropertyChange(nameof(OnFormButtonPressed));
            }
        }

        public Func<bool>? FormButtonEnabled
        {
            get => _formButtonEnabled;
            set
            {
                _formButtonEnabled = value;
                NotifyOfPropertyChange(nameof(FormButtonEnabled));
            }
        }

        public event Func<List<ComboFormItem>, int, Task>? OnContentChanged;
        public event Func<ComboFormItem,int,Task>? OnItemEdited;
        public event Action<int>? OnSelectedItemChanged;

        [NotNull]
        public List<ComboFormItem> Items
        {
            get => _items;
            private set
            {
                _items = value;
                NotifyOfPropertyChange(nameof(HasItems));
                NotifyOfPropertyChange(nameof(Items));
            }
        }

        public ComboFormItem? CurrentItem
        {
            get => _currentItem;
            set
            {
                _currentItem = value;
                NotifyOfPropertyChange(nameof(CurrentItem));
            }
        }

        public bool HasItems => Items.Count > 0;


        public Func<ComboFormItem, Task<bool>>? OnItemSelectionAttempt
        {
            get => _itemSelectionAttempt;
            set
            {
                _itemSelectionAttempt = value;
                NotifyOfPropertyChange(nameof(OnItemSelectionAttempt));
            }
        }


        public Task SetEditedItem(ComboFormItem item)
        {
            // Matches by Id only. An unknown Id gives a null item and index -1; OnItemEdited is
            // still raised with those values, while EditFrom is skipped.
            var itemToEdit = Items!.FirstOrDefault(x => x.Id == item.Id)!;
            var itemIndex = Items!.IndexOf(itemToEdit);
            itemToEdit?.EditFrom(item);
            return OnItemEdited?.Invoke(itemToEdit,itemIndex) ?? Task.CompletedTask;
        }

        public async Task SetItems(List<ComboFormItem> items, int selectedItemId)
        {

            // Returns before any state changes or events, so an empty input never clears the
            // existing items.
            if (items.IsNullOrEmpty())
            {
                return;
            }

            // Null when no item has selectedItemId. A change from a non-null current item then
            // sets CurrentItem to null and passes index -1.
            var newCurrentItem = items.FirstOrDefault(x => x.Id == selectedItemId)!;

            var haveNewItems = IsNewItemsCollection(items);
            // Example: current Id 1, items with Ids 1, 2 and 3 unchanged, selectedItemId 2. The
            // current item is new, so everything is reassigned and OnContentChanged gets index 1.
            // If Id 1 is passed again with the same items, nothing is raised.
            if (IsNewCurrentItem(newCurrentItem) || haveNewItems)
            {
                CurrentItem = newCurrentItem;
                NotifyOfPropertyChange("CurrentItem");
                Items = items;
                NotifyOfPropertyChange("HasItems");
                var intex = items.IndexOf(newCurrentItem);

                // With no subscribers, a completed task is awaited instead.
                await (OnContentChanged?.Invoke(Items,intex) ?? Task.CompletedTask);
            }
        }

        public void SetSelectedItem(int selectedItemId)
        {
            // int.MinValue is forwarded unchanged instead of being mapped to a position.
            if(selectedItemId == int.MinValue)
            {
                OnSelectedItemChanged?.Invoke(int.MinValue);
                return; 
            }

            // Converts an Id into a position: with Ids 5 and 9 and selectedItemId 9, subscribers
            // receive 1. Unknown Ids raise nothing.
            var realIndex = Items!.FindIndex(x=> x.Id == selectedItemId);
            if (realIndex != -1)
            {
                OnSelectedItemChanged?.Invoke(realIndex);
            }
        }

        private bool IsNewItemsCollection(List<ComboFormItem> newItems)
        {
            // Order-insensitive, because both lists are sorted by Id first. DisplayValue is not
            // part of ToString, so a change to DisplayValue alone does not count as a new
            // collection.
            return Items?.Count != newItems.Count || !Items.ToOrderedStrings().SequenceEqual(newItems.ToOrderedStrings());
        }

        private bool IsNewCurrentItem(ComboFormItem item)
        {
            return CurrentItem?.Id != item?.Id;
        }


        /// <summary>
        /// A single shared instance whose form button is always enabled.
        /// </summary>
        public static SelectFromComboFormContext Empty = new SelectFromComboFormContext(() => true);
    }

    public class ComboFormItem : Framework.DomainObjectInterfaces.IHasId
    {
        public ComboFormItem(int id, string description, string? displayValue = null, object? value = null)
        {
            Id = id;
            Description = description;
            // Falls back to the description when no display value is given.
            DisplayValue = displayValue ?? description;
            Value = value;
        }

        public int Id { get; set; }
        public string Description { get; set; }
        public string DisplayValue { get; set; }
        public object? Value { get; set; }

        public override string ToString()
        {
            // This string is what IsNewItemsCollection compares, so only Id, Description and Value
            // decide whether the content changed.
            return $"{Id}.{Description}.{Value}";
        }

        /// <summary>
        /// Copies every field except Id, so the item stays at its position and is still found by
        /// later Id lookups.
        /// </summary>
        public void EditFrom(ComboFormItem other)
        {
            Description = other.Description;
            DisplayValue = other.DisplayValue;
            Value = other.Value;
        }
    }

    public static class ComboFormItemExtensions
    {
        public static IList<string> ToOrderedStrings(this IList<ComboFormItem> items)
        {
            // Sorting by Id first makes the result independent of the list order.
            return items.OrderBy(x => x.Id).Select(x=>x.ToString()).ToList();
        }
    }
}
