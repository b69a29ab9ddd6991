using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.DomainObjects.Dtos
{
    /// <summary>
    /// Argument for setting the data permission mode of a domain type.
    /// </summary>
    public class SetDomainTypeDataPermissionModeArg : CustomFunctionArgument
    {
        /// <summary>
        /// Both values are fixed at construction; neither property has a setter.
        /// </summary>
        public SetDomainTypeDataPermissionModeArg(SecurityDataPermissionMode permissionMode, string domainTypeName)
        {
            PermissionMode = permissionMode;
            DomainTypeName = domainTypeName;
        }

        /// <summary>
        ///     The domainType for which the datapermission mode is set.
        /// </summary>
        public string DomainTypeName { get; }

        /// <summary>
        ///     The data permission mode that is active.
        /// </summary>
        public SecurityDataPermissionMode PermissionMode { get; }

    }
}
