/*
 * One row of a Z-axis result layer, keyed by StepYaxis and holding a list of cells keyed by X
 * steps. Setters skip unchanged values and otherwise notify; StepYaxis changes also notify
 * DomainKey.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Parametrics
{
    public class ParametricsEquationResultRow : BlobValue
    {
        private double? _stepYaxis;
        private List<ParametricsEquationResultCell> _cellValues = new List<ParametricsEquationResultCell>();

        public ParametricsEquationResultRow()
        {
        }

        public ParametricsEquationResultRow(double? stepYaxis)
        {
            StepYaxis = stepYaxis;
        }

        /// <summary>
        /// The key is derived from StepYaxis on each read, so it is left out of JSON and rebuilt
        /// after loading.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(StepYaxis);

        [DomainKeyField(1)]
        public double? StepYaxis
        {
            get => _stepYaxis;
            set
            {
                if (_stepYaxis == value)
                {
                    return;
                }

                _stepYaxis = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(StepYaxis));
            }
        }

        public List<ParametricsEquationResultCell> CellValues
        {
            get => _cellValues;
            set
            {
                // Setting the same list instance raises nothing, and adding cells to the existing
                // list raises no notification from this setter.
                if (Equals(_cellValues, value))
                {
                    return;
                }

                _cellValues = value;
                NotifyOfPropertyChange(nameof(CellValues));
            }
        }
    }
}
