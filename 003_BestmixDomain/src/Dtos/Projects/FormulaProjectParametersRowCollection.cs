/*
 * Observable collection of parameter rows. It can be created empty or filled from an existing
 * sequence of rows.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Projects
{
    public class FormulaProjectParametersRowCollection
        : NorrorelObservableCollection<FormulaProjectParametersRow>
    {
        public FormulaProjectParametersRowCollection()
        {
        }

        /// <summary>
        /// The rows are passed to the base collection, which supplies the initial contents.
        /// </summary>
        public FormulaProjectParametersRowCollection(IEnumerable<FormulaProjectParametersRow> rows)
            : base(rows)
        {
        }
    }
}
