/*
 * Carries the inputs for preparing product communications for dispatch: the job id, the main
 * recipe ids, whether main and sub products may be sent, and the Windows user name.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.ImportExport;


namespace Bestmix.Domain.FunctionArguments.PostProcessing
{
    public class PrepareProductCommunicationsForDispatchArg 
        : CustomFunctionArgument
    {
        public PrepareProductCommunicationsForDispatchArg(Guid jobId, List<int> mainRecipeIds,
            bool mainCanSendProducts, bool subCanSendProducts, string windowsUser)
        {
            JobId = jobId;
            MainRecipeIds = mainRecipeIds;
            MainCanSendProducts = mainCanSendProducts;
            SubCanSendProducts = subCanSendProducts;
            WindowsUser = windowsUser;
        }
        
        /// <summary>
        /// The job id and recipe ids are fixed at construction, while the send flags and user stay
        /// settable.
        /// </summary>
        public Guid JobId { get; }
        
        public List<int> MainRecipeIds { get; }

        public bool SubCanSendProducts { get; set; }
        public bool MainCanSendProducts { get; set; }
        public string WindowsUser { get; set; }
    }
}
