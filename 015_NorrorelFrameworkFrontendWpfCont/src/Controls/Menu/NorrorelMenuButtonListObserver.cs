/*
 * Mirrors the items of a NorrorelMenuButtonList into a list of bar controls, making one
 * BarButtonItem per item that passes the list's optional filter. The constructor fills the list
 * from the current items and, when Itemlist is an INorrorelObservableCollection, subscribes to its
 * changes. Add and Remove notifications append or delete single buttons. Any other action removes
 * the generated buttons and rebuilds them. Generated buttons carry their item in both Tag and
 * CommandParameter, and the rebuild depends on that pair to recognise them. Dispose detaches the
 * change handler.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Bars;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Menu
{
    public class NorrorelMenuButtonListObserver : IDisposable
    {
        private readonly NorrorelMenuButtonList _buttonList;
        private readonly IList _controlCollection; 
        public NorrorelMenuButtonListObserver(IList controlCollection, NorrorelMenuButtonList buttonList)
        {
            _buttonList = buttonList;
            _controlCollection = controlCollection;
            // Updates arrive only from an INorrorelObservableCollection; other item lists are read
            // once and not followed afterwards.
            if (_buttonList.Itemlist is INorrorelObservableCollection aoc)
            {
                aoc.CollectionChanged += ItemlistOnCollectionChanged;
            }

            // Add the already existing elements
            var itemList = _buttonList.HasFilter ? _buttonList.Filter.Apply(_buttonList.Itemlist) :_buttonList.Itemlist; 
            foreach (var item in itemList)
            {
                CreateButton(item);
            }
        }

        private void ItemlistOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                // The filter is applied to the whole current list. New items that the filter lets
                // through are appended at the end, whatever their position in the source list.
                var filteredList = _buttonList.HasFilter ? _buttonList.Filter.Apply(_buttonList.Itemlist) : _buttonList.Itemlist;
                // handle new items only, old remain untouched
                foreach (var item in args.NewItems)
                {
                    if (!_buttonList.HasFilter || filteredList.Contains(item))
                    {
                        CreateButton(item);
                    }
                }
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                // handle removed items only, old remain untouched
                foreach (var item in args.OldItems)
                {
                    foreach (BarItem button in _controlCollection)
                    {
                        // Tag is compared by reference as object. Only the first matching button
                        // is removed, and the immediate break keeps the enumeration from running
                        // over the changed collection.
                        if (button.Tag == item)
                        {
                            _controlCollection.Remove(button);
                            break;
                        }
                    }
                }
            }
            else // Reset most likely
            {
                // Most likely a Refresh from the Model
                var filteredList = _buttonList.HasFilter ? _buttonList.Filter.Apply(_buttonList.Itemlist) : _buttonList.Itemlist;
                // Handle the seperators we could already have
                Dictionary<int, BarItemSeparator> noItemSeperators = new Dictionary<int, BarItemSeparator>();
                // easier to remove all and then rebuild
                foreach (BarItem button in _controlCollection.Cast<BarItem>().ToList())
                {
                    if (button is BarButtonItem barButtonItem)
                    {
                        // Buttons from CreateButton have Tag and CommandParameter set to the same
                        // item. Only buttons matching on that pair are removed.
                        if (barButtonItem.Tag == barButtonItem.CommandParameter)
                        {
                            _controlCollection.Remove(barButtonItem);
                        }
                    }
                    else if (button is BarItemSeparator seperatorButton)
                    {
                        // The index is read from the collection as it stands at this point in the
                        // loop, after earlier buttons have already been removed.
                        var indexOfSeperator = _controlCollection.IndexOf(seperatorButton);
                        noItemSeperators[indexOfSeperator] = seperatorButton;

                        if (seperatorButton.Tag == seperatorButton.CommandParameter)
                        {
                            _controlCollection.Remove(seperatorButton);
                        }
                    }
                    else
                    {
                        // Any bar item other than a button or separator stops the rebuild with an
                        // exception.
                        throw new NotImplementedException($"{button.GetType()} is not supported yet as part of refreshing the menubuttonlist from {nameof(NorrorelMenuButtonListObserver)}!");
                    }
                }
                foreach (var item in filteredList)
                {
                    CreateButton(item);
                }
                if (noItemSeperators.Any())
                {
                    foreach (var noItemSeperator in noItemSeperators)
                    {
                        // Separators are put back at their recorded indices after the rebuilt
                        // buttons have been appended.
                        _controlCollection.Insert(noItemSeperator.Key, noItemSeperator.Value);
                    }
                }
            }
        }

        private void CreateButton(object item)
        {
            var newButton = new BarButtonItem();
            if (_buttonList.Image == null)
            {
                // With no list image, glyphs are hidden when the button is shown in popup menus.
                BarManager.SetShowGlyphsInPopupMenus(newButton, false);
            }
            newButton.Tag = item;
            newButton.Glyph = _buttonList.Image.ToImageSource(NorrorelImageSize.Image_16x16);
            newButton.LargeGlyph = _buttonList.Image.ToImageSource(NorrorelImageSize.Image_32x32);
            // The caption binds to the item itself through DisplayMemberPath. The lambda captures
            // this item, not the list.
            newButton.BindTo(BarButtonItem.ContentProperty, () => item, _buttonList.DisplayMemberPath);
            newButton.Command = _buttonList.Command;
            newButton.CommandParameter = item;
            _controlCollection.Add(newButton);
        }

        public void Dispose()
        {
            // Itemlist is read again here, so the handler is detached from the collection the
            // property holds at the time of disposal.
            if (_buttonList.Itemlist is INorrorelObservableCollection aoc)
            {
                aoc.CollectionChanged -= ItemlistOnCollectionChanged;
            }
        }
    }
}
