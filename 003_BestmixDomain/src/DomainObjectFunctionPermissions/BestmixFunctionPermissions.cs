using Norrorel.Framework.NorrorelEnums;
namespace Bestmix.Domain.DomainObjectFunctionPermissions
{
    /// <summary>
    /// Class specifies all functions within the bestmix system, and each user's access to those functions
    /// </summary>
    public partial class BestmixFunctionPermission : NorrorelFunctionPermission
    {
        #region Constructor
        /// <summary>
        /// Empty constructor
        /// </summary>
        public BestmixFunctionPermission() { }
        #endregion Constructor

    }//end of class
}//end of namespace
