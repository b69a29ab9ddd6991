using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Common.TableParameter
{
    /// <summary>
    /// This object contains all the info necessary to display the values of a TableParameter on screen.
    /// It's root always acts as a storage object for the dialog in which it is used. See table designer for an example
    /// It will be send to the server and retrieved from the server, so make sure that no unneccesary links to entites are present and what you send can be processed by the server
    /// It's main reason for existing is to store the current value, next to it's reference value
    /// Wherever possible, make sure there are no dependencies to this object in frontend. But if there really is a need to link stuff in frontend, you can.
    /// </summary>
    public class TableParameterVisualValuesRow : OverwritableObject, IHasDomainKey
    {
        private int _index;

        /// <summary>
        /// Index of the row of the table. If inside TableParameterTable the Rows property is a list: This is the index of the item in that list.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                // Index and DomainKey are the same state, so DomainKey is notified on every Index
                // change.
                if (_index == value) return;
                _index = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Index);
            }
        }

        /// <summary>
        /// See TableParameterVisualValues for more info. Contains only values though. No links to entity objects
        /// </summary>
        private Dictionary<string, TableParameterVisualValues> _visualValuesByParameter;
        public Dictionary<string, TableParameterVisualValues> VisualValuesByParameter
        {
            get { return _visualValuesByParameter; }
            set
            {
                if (Equals(_visualValuesByParameter, value)) return;
                _visualValuesByParameter = value;
                NotifyOfPropertyChange(() => VisualValuesByParameter);
            }
        }

        public string DomainKey
        {
            // The key is the row index as text, for example row 3 gives "3". It stays valid only
            // while Index matches the position in the rows list.
            get => Index.ToString();
            set
            {
                // An ordinal comparison means a value like "03" is not equal to "3". It still
                // parses to the same index and leaves Index unchanged.
                if (string.Equals(DomainKey, value, StringComparison.Ordinal)) return;
                // int.Parse throws on text that is not an integer, so only keys produced by the
                // getter should be assigned back.
                Index = int.Parse(value);
                NotifyOfPropertyChange(() => DomainKey);
            }
        }
    }
}
