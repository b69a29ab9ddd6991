/*
 * Carries customer and site origins as pairs of ints, both read-only after construction. The
 * constructor takes customers first, then sites.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Sustell
{
    public class GetSustellInputDataArg : CustomFunctionArgument
    {
        public GetSustellInputDataArg(List<Tuple<int, int>> customerOrigins, List<Tuple<int, int>> siteOrigins)
        {
            SiteOrigins = siteOrigins;
            CustomerOrigins = customerOrigins;
        }

        public List<Tuple<int, int>> CustomerOrigins { get; }
        public List<Tuple<int, int>> SiteOrigins { get; }
    }
}
