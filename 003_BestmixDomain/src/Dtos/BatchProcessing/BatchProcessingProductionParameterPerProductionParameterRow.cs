/*
 * Holds one row of production parameter values in batch processing for a single material-like
 * entity named by a typed id. The entity's object is looked up on read and checked for site,
 * folder, customer, status and version through capability interfaces. Each of those gives null
 * when the interface is absent. The parameter token name selects the input pattern that RegEx
 * exposes.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingProductionParameterPerProductionParameterRow : OverwritableObjectWithListObjects
    {
        private NorrorelTypedId materialTypedId;
        public NorrorelTypedId EntityTypedId
        {
            get => materialTypedId;
            set
            {
                // Every Material-derived property is computed from this id, so all of them are
                // notified along with it.
                if (materialTypedId == value) return;
                materialTypedId = value;
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(MaterialSite));
                NotifyOfPropertyChange(nameof(MaterialFolder));
                NotifyOfPropertyChange(nameof(MaterialCustomer));
                NotifyOfPropertyChange(nameof(MaterialStatus));
                NotifyOfPropertyChange(nameof(MaterialVersion));
                NotifyOfPropertyChange(nameof(EntityTypedId));
            }
        }

        private string productionParameterTokenName;
        public string ProductionParameterTokenName
        {
            get => productionParameterTokenName;
            set
            {
                // The comparison is ordinal, so a change in letter case counts as a new name and
                // notifies RegEx.
                if (string.Equals(productionParameterTokenName, value, StringComparison.Ordinal)) return;
                productionParameterTokenName = value;
                NotifyOfPropertyChange(nameof(RegEx));
                NotifyOfPropertyChange(nameof(ProductionParameterTokenName));
            }
        }

        /// <summary>
        /// The as cast gives null when the looked-up object is not an IMaterial, and the Material
        /// properties below then return null too.
        /// </summary>
        [JsonIgnore] public IMaterial Material => GetListObject(EntityTypedId.DomainType, EntityTypedId.Id) as IMaterial;

        [JsonIgnore] public ListSite MaterialSite => (Material as IHasSite)?.Site;

        [JsonIgnore] public ListFolder MaterialFolder => (Material as IHasFolder)?.Folder;

        [JsonIgnore] public ListCustomer MaterialCustomer => (Material as IHasCustomer)?.Customer;

        [JsonIgnore] public ListStatus MaterialStatus => (Material as IHasStatus)?.Status;

        [JsonIgnore] public int? MaterialVersion => (Material as IHasVersion)?.Version;

        private List<VariableType> _values = new List<VariableType>();

        public List<VariableType> Values
        {
            get => _values;
            set
            {
                // This is a reference check, so changing the list's contents in place raises no
                // notification.
                if (Equals(_values, value)) return;
                _values = value;
                NotifyOfPropertyChange(nameof(Values));
            }
        }

        /// <summary>
        /// For the rounding factor token, the pattern requires a sign or digit first, then digits,
        /// dots or commas, so "+0,5" or "-1.25" both fit. Every other token gets ".*". The pattern
        /// itself has no anchors.
        /// </summary>
        [JsonIgnore]
        public string RegEx => ProductionParameterTokenName == ConfigurationCustomDataProvider.RoundingFactor.TokenName
            ? @"[\+\-0-9][\.\,0-9]*"
            : ".*";
    }
}
