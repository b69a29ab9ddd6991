using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

// ReSharper disable once CheckNamespace
namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    /// <summary>
    /// Row for the parameters-in-rows grid: one parameter id with the list of its values.
    /// </summary>
    public class FormulaProjectParametersInRowsRow : OverwritableObjectWithListObjects
    {
        #region ParameterId

        private int _parameterId;

        /// <summary>   Gets or sets the parameter id. </summary>
        ///
        /// <value> The parameter id. </value>
        public int ParameterId
        {
            get => _parameterId;
            set
            {
                // Skipping equal values keeps bindings from being told of changes that did not
                // happen.
                if (_parameterId == value)
                {
                    return;
                }

                _parameterId = value; //set new value
                // Parameter is looked up from ParameterId, so it has to be re-announced whenever
                // the id changes.
                NotifyOfPropertyChange(nameof(Parameter));
                NotifyOfPropertyChange(nameof(ParameterId));
            }
        }
        #endregion ParameterId

        #region ListObjects
        /// <summary>   Gets the parameter. </summary>
        ///
        /// <value> The parameter. </value>
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);
        #endregion ListObjects

        #region ParameterValues
        private List<ParameterValue> _parameterValue;

        /// <summary>   Gets or sets the parameter value. </summary>
        ///
        /// <value> The parameter value. </value>
        public List<ParameterValue> ParameterValues
        {
            get => _parameterValue;
            set
            {
                // List equality here is by reference, so adding to or editing the same list raises
                // no change; only assigning another list does.
                if (Equals(_parameterValue, value))
                {
                    return;
                }

                _parameterValue = value; //set new value
                NotifyOfPropertyChange(nameof(ParameterValues));
            }
        }

        #endregion ParameterValues
    }

    /// <summary>
    /// Observable collection of parameter rows; the second constructor fills it from any sequence.
    /// </summary>
    public class FormulaProjectParametersInRowsRowCollection : NorrorelObservableCollection<FormulaProjectParametersInRowsRow>
    {
        public FormulaProjectParametersInRowsRowCollection()
        {

        }

        public FormulaProjectParametersInRowsRowCollection(IEnumerable<FormulaProjectParametersInRowsRow> items)
        {
            this.AddRange(items);
        }
    }
}
