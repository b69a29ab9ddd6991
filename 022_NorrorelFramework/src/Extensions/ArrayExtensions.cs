/*
 * Reads one row or one column out of a 2-D array. It also parses delimited text, tab-separated by
 * default, into a string matrix whose width is set by the first non-blank line.
 */
using System;
using System.Linq;

namespace Norrorel.Framework.Extensions
{
    public static class ArrayExtensions
    {
        public static T[] GetRow<T>(this T[,] matrix, int rowNumber)
        {
            return Enumerable.Range(0, matrix.GetLength(1))
                .Select(x => matrix[rowNumber, x])
                .ToArray();
        }

        public static T[] GetColumn<T>(this T[,] matrix, int columnNumber)
        {
            return Enumerable.Range(0, matrix.GetLength(0))
                .Select(x => matrix[x, columnNumber])
                .ToArray();
        }

        public static string[,] ConvertToMatrix(this string text, char splitChar = '\t')
        {
            if (string.IsNullOrEmpty(text))
                return null;

            // Blank lines are dropped, such as the one after a trailing newline. The column count
            // comes from the first row, so later rows must not have more cells, and shorter rows
            // leave their trailing cells null.
            var rows = text.Split('\n').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            var firstRow = rows[0].Split(splitChar);
            var matrix = new string[rows.Length, firstRow.Length];

            for (int i = 0; i < rows.Length; i++)
            {
                var cells = rows[i].Split(splitChar);
                for (int j = 0; j < cells.Length; ++j)
                {
                    // Only '\n' was split on, so a carriage return left by CRLF line endings is
                    // stripped from each cell here.
                    matrix[i, j] = cells[j].Replace("\r", "");
                }
            }

            return matrix;
        }
    }
}
