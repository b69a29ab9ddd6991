namespace Bestmix.Domain.Dtos.Labeling
{
    using System.Collections.Generic;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Utilities;

    /// <summary>
    /// Collection of <c>LabelParameterValue</c>.
    /// </summary>
    public class LabelParameterValueCollection : OverwritableCollection<LabelParameterValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LabelParameterValueCollection" /> class.
        /// </summary>
        public LabelParameterValueCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelParameterValueCollection" /> class.
        /// </summary>
        /// <param name="parameterValues">The parameter values.</param>
        public LabelParameterValueCollection(IEnumerable<LabelParameterValue> parameterValues)
        {
            // Adding the items through AddRange goes through the collection's own add logic, so
            // the supplied values become part of this overwritable collection rather than a
            // separate list.
            this.AddRange(parameterValues);
        }
    }
}
