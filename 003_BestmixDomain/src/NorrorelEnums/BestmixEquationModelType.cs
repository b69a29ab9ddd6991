using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Represents a bestmix equation model type.
    /// </summary>
    public class BestmixEquationModelType : NorrorelDomainSubType
    {
        /// <summary>
        /// CNCPSEquationModel is the only model type so far; GetAll returns a list with this one
        /// entry.
        /// </summary>
        [DefaultTranslation("CNCPS")]
        public static BestmixEquationModelType CNCPSEquationModel;

        /// <summary>
        /// Gets the <see cref="BestmixEquationModelType"/> instance by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public static BestmixEquationModelType GetByName(string name) => GetByName<BestmixEquationModelType>(name);

        /// <summary>
        /// Gets all <see cref="BestmixEquationModelType"/> instances.
        /// </summary>
        public static List<BestmixEquationModelType> GetAll() => GetAll<BestmixEquationModelType>();
    }
}
