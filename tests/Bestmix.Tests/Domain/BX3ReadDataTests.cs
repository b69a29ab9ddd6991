/*
 * Builds one-row DataTables whose column types follow the reader's positions, opens a
 * DataTableReader on them and passes it to each BX3 row's ReadData, then checks which properties
 * came out null.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.BX3;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// The BX3 readers map each legacy row by column position; a NULL in a nullable column stays null.
/// </summary>
public class BX3ReadDataTests
{
    [Fact]
    public void NullColumnsOfNutrientAndCompositionRowsStayNull()
    {
        var nutrients = Table(typeof(long), typeof(string), typeof(string), typeof(DateTime), typeof(string), typeof(string), typeof(DateTime),
            typeof(short), typeof(bool), typeof(byte), typeof(string), typeof(double), typeof(string), typeof(string), typeof(short),
            typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(int));
        // Both null and DBNull.Value are stored as DBNull; the last column, 3, is read into
        // Sequence.
        nutrients.Rows.Add(5L, "CP", "me", DateTime.Today, "G", "me", DateTime.Today,
            (short)1, true, (byte)0, null, 1.0, null, null, DBNull.Value, "g", null, false, false, 3);
        var nutrient = new BX3Nutrient();
        Read(nutrients, nutrient.ReadData);
        Assert.Null(nutrient.SystemNutrientType);
        Assert.Equal(3, nutrient.Sequence);

        var compositions = Table(typeof(long), typeof(string), typeof(string), typeof(double), typeof(string), typeof(string), typeof(string), typeof(byte));
        compositions.Rows.Add(1L, "ING", "C", 0.5, "CMP", "C", "P", DBNull.Value);
        var composition = new BX3CompoundComposition();
        Read(compositions, composition.ReadData);
        Assert.Null(composition.Fixed);
    }

    /// <summary>
    /// Column names are placeholders; only order and type matter.
    /// </summary>
    private static DataTable Table(params Type[] columnTypes)
    {
        var table = new DataTable();
        for (var i = 0; i < columnTypes.Length; i++)
            table.Columns.Add("c" + i, columnTypes[i]);
        return table;
    }

    private static void Read(DataTable table, Action<IDataReader> readData)
    {
        using var reader = table.CreateDataReader();
        // ReadData gets a reader already on the row, so an empty table would fail here rather than
        // inside ReadData.
        Assert.True(reader.Read());
        readData(reader);
    }
}
