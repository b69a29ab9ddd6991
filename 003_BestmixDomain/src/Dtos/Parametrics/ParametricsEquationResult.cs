/*
 * Holds one Z-axis layer of a parametric result grid, keyed by StepZaxis and owning a collection
 * of rows, each keyed by a Y step and holding X-keyed cells. Setters return early when the value
 * is unchanged and otherwise raise property-change notifications.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Parametrics
{
    public class ParametricsEquationResult : BlobValue
    {
        private NorrorelObservableCollection<ParametricsEquationResultRow> _parametricsEquationResultRowCollection = new NorrorelObservableCollection<ParametricsEquationResultRow>();
        private double? _stepZaxis;

        public ParametricsEquationResult()
        {
        }

        public ParametricsEquationResult(double? stepZaxis)
        {
            StepZaxis = stepZaxis;
        }

        public NorrorelObservableCollection<ParametricsEquationResultRow> ParametricsEquationResultRowCollection
        {
            get => _parametricsEquationResultRowCollection;
            set
            {
                // Equals on the collection decides whether a replacement counts as a change; an
                // unchanged value raises no notification.
                if (Equals(_parametricsEquationResultRowCollection, value))
                {
                    return;
                }

                _parametricsEquationResultRowCollection = value;
                NotifyOfPropertyChange(nameof(ParametricsEquationResultRowCollection));
            }
        }

        [DomainKeyField(1)]
        public double? StepZaxis
        {
            get => _stepZaxis;
            set
            {
                if (_stepZaxis == value)
                {
                    return;
                }

                _stepZaxis = value;
                // DomainKey is built from StepZaxis, so its change is announced along with the
                // property itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(StepZaxis));
            }
        }

        public override string DomainKey => CreateDomainKey(StepZaxis);
    }
}
