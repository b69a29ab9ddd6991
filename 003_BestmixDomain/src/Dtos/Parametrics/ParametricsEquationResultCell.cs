/*
 * One cell of a parametric result row, pairing a ParameterValue with the X-axis step it belongs
 * to; StepXaxis alone forms its DomainKey. Both setters skip unchanged values and notify on
 * change.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Parametrics
{
    public class ParametricsEquationResultCell : BlobValue
    {
        private ParameterValue _parameterValue;
        private double? _stepXaxis;

        public ParametricsEquationResultCell()
        {
        }

        /// <summary>
        /// Assigning through the setters means construction raises the same notifications as later
        /// edits.
        /// </summary>
        public ParametricsEquationResultCell(ParameterValue parameterValue, double? stepXaxis)
        {
            ParameterValue = parameterValue;
            StepXaxis = stepXaxis;
        }

        public ParameterValue ParameterValue
        {
            get => _parameterValue;
            set
            {
                if (Equals(_parameterValue, value))
                {
                    return;
                }

                _parameterValue = value;
                NotifyOfPropertyChange(nameof(ParameterValue));
            }
        }

        [DomainKeyField(1)]
        public double? StepXaxis
        {
            get => _stepXaxis;
            set
            {
                if (_stepXaxis == value)
                {
                    return;
                }

                _stepXaxis = value;
                // Changing StepXaxis changes the derived DomainKey, so listeners are told about
                // both.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(StepXaxis));
            }
        }

        public override string DomainKey => CreateDomainKey(StepXaxis);
    }
}
