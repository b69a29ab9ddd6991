/*
 * Custom function argument naming an equation model type to open and whether its settings come
 * with it; the parameterless constructor leaves the name null and the flag false.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Equations
{
    public class OpenEquationModelArg : CustomFunctionArgument
    {
        public OpenEquationModelArg()
        {
        }

        public OpenEquationModelArg(string equationModelTypeName, bool withSettings)
        {
            EquationModelTypeName = equationModelTypeName;
            WithSettings = withSettings;
        }

        public string EquationModelTypeName { get; set; }
        public bool WithSettings { get; set; }
    }
}
