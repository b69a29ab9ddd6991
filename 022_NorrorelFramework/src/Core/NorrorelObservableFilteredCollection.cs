/*
 * A live, filtered copy of a source NorrorelObservableCollection. On construction, and again
 * whenever the source raises CollectionChanged, Filter is turned into a Dynamic LINQ string and
 * run over the source, and the result replaces this collection's items. Subscribers get one Reset
 * after each refilter. Setting Filter only raises PropertyChanged: the items change at the next
 * source change. Dispose removes the handler from the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Dynamic.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Core
{
    public class NorrorelObservableFilteredCollection<T> : NorrorelObservableCollection<T>, IDisposable
    {
        private NorrorelFilter<T> _filter;
        private NorrorelObservableCollection<T> _sourceCollection;

        public NorrorelFilter<T> Filter
        {
            get => _filter;
            set
            {
                // Assigning the same filter again raises no PropertyChanged.
                if (Equals(_filter, value))
                {
                    return;
                }

                _filter = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Filter)));
            }
        }

        public NorrorelObservableFilteredCollection(NorrorelFilter<T> filter, IList<T> sourceCollection)
        {
            var source = sourceCollection as NorrorelObservableCollection<T>;
            // Only a NorrorelObservableCollection works, because its change events drive
            // refiltering.
            Ensure.That(source != null, "Passed collection has to be NorrorelObservableCollection<" + typeof(T).Name + ">");

            // Filter must be set before ApplyFiltering runs, because ApplyFiltering reads it.
            Filter = filter;

            _sourceCollection = source;
            _sourceCollection.CollectionChanged += SourceCollection_CollectionChanged;

            ApplyFiltering();
        }

        private void ApplyFiltering()
        {
            // System.Linq.Dynamic.Core parses the filter string at run time, so a string it cannot
            // parse throws here, in the constructor or in the source's change event.
            var filteredSourceEnumerable = _sourceCollection
                .AsQueryable()
                .Where(Filter.ToDynamicLinqString())
                .ToList();

            // Writes into Items directly, so clearing and refilling raise no events of their own.
            Items.Clear();
            Items.AddRange(filteredSourceEnumerable);
        }

        private void SourceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Events are off while the items are rebuilt, and EnableNotification(true) then sends
            // a single Reset.
            DisableNotification();

            OnCollectionChanged(e);
            ApplyFiltering();

            EnableNotification(true);
        }

        public void Dispose()
        {
            // Until this runs, the source holds a reference to this view through the event and
            // keeps refiltering it.
            _sourceCollection.CollectionChanged -= SourceCollection_CollectionChanged;
        }
    }
}
