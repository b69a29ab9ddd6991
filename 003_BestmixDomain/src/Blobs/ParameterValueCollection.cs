/*
 * Holds the parameter values that belong to a formula, and can be built empty or from a sequence
 * of values. Lookup by parameter id builds a throwaway ParameterValue only to get the domain key
 * that the base collection searches by. WithoutEmpty first removes empty rows, in place, from
 * table-valued parameters and from their reference values. It then copies the remaining non-empty
 * items into a new collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ParameterValueCollection : BlobValueCollection<ParameterValue>
    {
        private int? _formulaId;

        /// <summary>
        /// JsonIgnore keeps the formula id out of the serialized content, so after deserialization
        /// it stays null until an owner sets it.
        /// </summary>
        [JsonIgnore]
        public int? FormulaId
        {
            get
            {
                return _formulaId;
            }
            set
            {
                // Nullable Equals treats two nulls as equal, so assigning null again raises no
                // notification.
                if (_formulaId.Equals(value)) return;
                _formulaId = value;
                OnPropertyChanged(nameof(this.FormulaId));
            }
        }

        #region Constructor

        public ParameterValueCollection(IEnumerable<ParameterValue> parameterValues)
        {
            base.AddRange(parameterValues);
        }

        public ParameterValueCollection()
        {
            
        }

        #endregion

        public ParameterValue GetParameterValue(int parameterId)
        {
            //Opretter en instans - foretager ingen lookups i databasen...
            ParameterValue parameterValue = new ParameterValue() { ParameterId = parameterId };
            // The match is made on the domain key alone, so a missing id gives whatever the base
            // lookup returns for an unknown key.
            return base.GetByDomainKey(parameterValue.DomainKey);
        }

        public override BlobValueCollection<ParameterValue> WithoutEmpty()
        {
            try
            {
                // ToArray takes a snapshot of the table parameters before any of their row
                // collections are changed.
                foreach (ParameterValue parameterValueWithInstances in
                    this.Where(x => x.IsTableParameter).ToArray())
                {
                    TableParameterValue parameterValue = parameterValueWithInstances.Value as TableParameterValue;
                    if (parameterValue != null)
                    {
                        int collectionCount = parameterValue.TableParameterRowCollection.Count;
                        // Rows are removed from the shared item itself, so this collection's items
                        // change too, not only the returned copy.
                        parameterValue.TableParameterRowCollection.RemoveEmptyValues();
                        TableParameterValue referenceValue = parameterValueWithInstances.ReferenceValue as TableParameterValue;

                        if (referenceValue != null)
                        {
                            int collectionCount2 = referenceValue.TableParameterRowCollection.Count;
                            referenceValue.TableParameterRowCollection.RemoveEmptyValues();
                        }
                    }
                }
            }
            catch { }

            // This runs after the pruning, so the IsEmpty check sees only the rows that remain.
            // The new collection receives only the items, so its FormulaId is null.
            return new ParameterValueCollection(
                   this.Where(x => x.IsEmpty == false));
        }
    }
}
