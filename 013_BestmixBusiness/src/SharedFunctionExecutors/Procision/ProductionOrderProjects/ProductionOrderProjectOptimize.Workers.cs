/*
 * Holds the production-schedule settings read from the project's memo JSON: shared-bin line groups
 * with a material limit, a preferred order of meat-mix lot codes, and the meat-mix lot codes
 * unavailable per line.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
    public partial class ProductionOrderProjectOptimize : BestmixSharedFunctionExecutor<ProductionOrderProject>
    {
        public class ProductionScheduleData
        {

            public List<(HashSet<int>, int)> AllPossibleSharedBinLines { get; set; }
            public List<string> MeatMixLotsOrder { get; set; }
            public List<(int, List<string>)> UnavailableMeatMixLotsPerLine { get; set; }
        }

    }
}
