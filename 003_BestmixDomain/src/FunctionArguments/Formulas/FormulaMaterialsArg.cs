/*
 * Wraps a list of FormulaMaterialArg entries so a group of materials travels as one argument. The
 * list is kept by reference.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaMaterialsArg : CustomFunctionArgument
    {
        public FormulaMaterialsArg(List<FormulaMaterialArg> materials)
        {
            Materials = materials;
        }

        public List<FormulaMaterialArg> Materials { get; set; }
    }
}
