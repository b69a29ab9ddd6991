/*
 * Works out the order and quantities in which lots leave a storage bin, split into a funnel part
 * (0) and a non-funnel part (1), and renders that plan as text. DetermineLotParts lists funnel
 * parts first, ordered by FunnelOrder, then non-funnel parts in reverse lot order. Each quantity
 * comes from DetermineAvailableQuantityPart, which may write an initial FunnelQuantity back onto
 * the lot. For flat-base bins the flat base quantity is then taken off the last non-funnel parts.
 * VisualizeStorageBin draws a lot legend, a bin picture and the outloading list from that result.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.Helpers.Procision.Lots
{
    public class UnloadingHelper
    {
        public class LotPart
        {
            public Lot Lot { get; set; }
            public int Part { get; set; }
            public double AvailableQuantity { get; set; }

            public LotPart(Lot lot, int part, double availableQuantity)
            {
                Lot = lot;
                Part = part;
                AvailableQuantity = availableQuantity;
            }
        }

        public const int NstorageBinOutloadingParts = 2; // Outloading of storage bins: part 0 = funnel part, part 1 = non-funnel part
        /// <summary>
        /// Quantities at or below this count as zero when filtering parts and consuming the flat
        /// base.
        /// </summary>
        private const double _tol = 0.001;

        public static List<LotPart> DetermineLotParts(StorageBin storageBin, List<Lot> lots)
        {
            var result = new List<LotPart>();

            for (var part = 0; part < NstorageBinOutloadingParts; part++)
            {
                // Copied so sorting or reversing leaves the caller's list order unchanged; lots
                // without a FunnelOrder sort after all numbered ones.
                var sortedLots = (lots).ToList();

                if (part == 0)
                    sortedLots.Sort(new FunnelLotComparer());
                else
                    sortedLots.Reverse();

                foreach (var lot in sortedLots)
                {
                    var quantity = DetermineAvailableQuantityPart(storageBin, lot, part);

                    if (quantity > _tol) // there has to be some available quantity for that specific part, otherwise skip over this lot
                    {
                        result.Add(new LotPart(lot, part, quantity));
                    }
                }
            }

            if (storageBin.TypeName == StorageBinType.FlatBase.Name)
            {
                /*
                 * The flat base quantity stays behind in the bin.
                 * Therefore, it is subtracted from the non-funnel part, starting with the last lot part to be unloaded.
                 */
                var quantity = storageBin.FlatBaseQuantity ?? 0;
                // Walks backwards only while entries are non-funnel parts: a flat base of 5 over
                // last parts of 4 and then 3 leaves 2 and 0.
                for (var i = result.Count - 1; i >= 0 && quantity > _tol && result[i].Part == 1; i--)
                {
                    var moveOutFunnelPart = Math.Min(quantity, result[i].AvailableQuantity);
                    result[i].AvailableQuantity -= moveOutFunnelPart;
                    quantity -= moveOutFunnelPart;
                }
            }

            return result;
        }

        private class FunnelLotComparer : IComparer<Lot>
        {
            public int Compare(Lot emp1, Lot emp2)
            {
                return (emp1.FunnelOrder ?? Int32.MaxValue).CompareTo(emp2.FunnelOrder ?? Int32.MaxValue);
            }
        }

        public static double DetermineAvailableQuantityPart(StorageBin storageBin, Lot lot, int part)
        {
            var quantity = lot.Quantity ?? 0;

            // Only a lot with no allocated and no funnel quantity gets a funnel quantity, written
            // onto the lot itself: Quantity 10 with StartOutlet 0.3 gives 3, and a StartOutlet
            // above 1 caps it at 10.
            if ((lot.AllocatedQuantity ?? 0) < _tol && (lot.FunnelQuantity ?? 0) < _tol)
            {
                lot.FunnelQuantity = quantity * Math.Min(1, storageBin.StartOutlet ?? 0);
            }

            var funnelQuantity = lot.FunnelQuantity ?? 0;

            if (part == 0) // funnel part
            {
                return funnelQuantity;
            }
            else // non-funnel part
            {
                // Available 8 with funnel 3 gives 5; the result is never negative.
                return Math.Max(0, (lot.AvailableQuantity ?? 0) - funnelQuantity);
            }
        }

        public static string VisualizeStorageBin(StorageBin storageBin, List<Lot> lots)
        {
            var result1 = new List<string>();
            var lotParts = DetermineLotParts(storageBin, lots);
            var funnel = lotParts.Where(x => x.Part == 0).ToList();
            var nonFunnel = lotParts.Where(x => x.Part == 1).ToList();
            nonFunnel.Reverse();

            var x = 'A';
            var lotChar = new Dictionary<Lot, char>();
            // Only lots whose Quantity is above the tolerance get a letter, A, B, C and so on in
            // list order.
            lots.Where(x => x.Quantity > _tol).ForEach(lot =>
            {
                result1.Add($"{x}: lot = {lot.Code}, id = {lot.Id}, Quantity = {lot.Quantity}, Allocated = {lot.AllocatedQuantity}, Available = {lot.AvailableQuantity}, Funnel = {lot.FunnelQuantity}");
                lotChar.Add(lot, x++);
            });
            // Reversed so the legend lists the last lettered lot first.
            result1.Reverse();
            result1.Add("\r\n");

            var result2 = new List<string>();
            result2.Add("  \\  / ");
            result2.Add(" \\    /");

            // Repeats funnel entries until the funnel column is as tall as the non-funnel column.
            // Each pass doubles the largest funnel entry whose letter is not earlier than the next
            // non-funnel row's letter, and stops if none qualifies.
            while (funnel.Count < nonFunnel.Count)
            {
                // find lot with largest available quantity
                int i = -1;
                for (int j = 0; j < funnel.Count; j++)
                {
                    if (i < 0 || funnel[j].AvailableQuantity > funnel[i].AvailableQuantity)
                    {
                        if (lotChar[funnel[j].Lot] >= lotChar[nonFunnel[j + 1].Lot]) // ensure the funnel strictly alternates between funnel and non-funnel part of same lot
                            i = j;
                    }
                }

                if (i < 0)
                    break;

                funnel.Insert(i, funnel[i]);
            }

            for (int row = 0; row < Math.Max(funnel.Count, nonFunnel.Count); row++)
            {
                var lot = ' ';
                if (row < nonFunnel.Count)
                    lot = lotChar[nonFunnel[row].Lot];

                var funnelLot = "  ";
                if (row < funnel.Count)
                {
                    var j = row;

                    funnelLot = $"{lotChar[funnel[j].Lot]}f";
                }

                result2.Add($"|{lot}!{funnelLot}!{lot}|");
            }

            // Rows were built bottom-up after the funnel outline, so reversing puts the outline at
            // the bottom with the first lots unloaded just above it.
            result2.Reverse();

            var result3 = new List<string>();
            result3.Add("\r\nOutloading:\r\n");
            foreach (var lotPart in lotParts)
            {
                var suffix = "";
                if (lotPart.Part == 0)
                    suffix = "f";

                // Listed in unloading order, with f marking funnel parts.
                result3.Add($"{lotChar[lotPart.Lot]}{suffix}: Quantity = {lotPart.AvailableQuantity}");
            }

            return string.Join("\r\n", result1.Concat(result2).Concat(result3));
        }
    }
}
