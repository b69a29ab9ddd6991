using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public static class RowCellValueExtensions
    {
        /// <summary>
        /// Wraps a handler of one edited cell into a handler of several, called for each cell in turn; null stays null.
        /// </summary>
        public static Func<List<RowCellValue>, Task> ToListHandler(this Func<RowCellValue, Task> handler)
        {
            if (handler == null)
                return null;
            return async rowCellValues =>
            {
                foreach (var rowCellValue in rowCellValues)
                    await handler(rowCellValue);
            };
        }
    }
}
