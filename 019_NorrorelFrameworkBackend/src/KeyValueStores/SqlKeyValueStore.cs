/*
 * Implements IKeyValueStore over one SQL Server table with Id, Value and creation-time columns.
 * Every method opens its own SqlConnection and disposes it when done; no connection is shared
 * between calls. Keys and values go in as parameters, and only the table name is spliced into the
 * SQL text, in the bracket-quoted form built by the constructor. Entries never expire on their
 * own: rows older than two days are purged only as a side effect of Delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.KeyValueStore;
using JetBrains.Annotations;
using Microsoft.Data.SqlClient;

namespace Norrorel.Framework.Backend.KeyValueStores;

public class SqlKeyValueStore : IKeyValueStore
{
	private readonly string _connectionString;
	private readonly string _tablename;

	public SqlKeyValueStore([NotNull] string connectionString, [NotNull] string tablename)
	{
		_connectionString = connectionString;
		_tablename = QuoteTableName(tablename);
	}

	/// <summary>
	/// Quotes each dot-separated part separately. For example "dbo.Sess]ion" becomes
	/// "[dbo].[Sess]]ion]": outer brackets are trimmed, inner "]" is doubled, and the part is
	/// re-wrapped. A null or empty name is returned unchanged.
	/// </summary>
	private static string QuoteTableName(string tablename)
	{
		if (string.IsNullOrEmpty(tablename))
		{
			return tablename;
		}

		return string.Join(".", tablename.Split('.').Select(part => "[" + part.Trim('[', ']').Replace("]", "]]") + "]"));
	}

	public async Task<bool> Exists(string key)
	{
		await using var connection = new SqlConnection(_connectionString);

		await connection.OpenAsync();

		var command = new SqlCommand("SELECT Count(Id) FROM " + _tablename + " WHERE Id = @Id", connection);

		command.Parameters.Add("@Id", SqlDbType.NVarChar, 255).Value = key;

		var count = 0;
		// ExecuteScalar runs synchronously, even though the connection was opened asynchronously.
		count = Convert.ToInt32(command.ExecuteScalar());
		return count > 0;
	}

	public async Task<string> Get(string key)
	{
		await using var connection = new SqlConnection(_connectionString);

		await connection.OpenAsync();

		var command = new SqlCommand("SELECT Value FROM " + _tablename + " WHERE Id = @Id", connection);

		command.Parameters.Add("@Id", SqlDbType.NVarChar, 255).Value = key;

		// An empty string is returned when no row matches; if several rows match, the last one
		// read wins.
		var value = "";
		// SequentialAccess plus GetTextReader streams the Value column instead of buffering it in
		// one read.
		await using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess))
		{
			while (await reader.ReadAsync())
			{
				value = await reader.GetTextReader(0).ReadToEndAsync();
			}
		}

		return value;
	}

	/// <summary>
	/// No defensive coding ; if this method cannot retrieve exactly the correct number of working copy objects, exceptions are thrown
	/// </summary>
	public async Task<IEnumerable<string>> Get(IEnumerable<string> keys)
	{
		var result = new List<string>();
		// Keys are fetched one at a time, each on a fresh connection. A missing key adds an empty
		// string to the list rather than throwing.
		foreach (var key in keys)
		{
			result.Add((await Get(key)));
		}

		return result;
	}

	public async Task<IList<string>> GetAllKeys()
	{
		await using var connection = new SqlConnection(_connectionString);

		await connection.OpenAsync();

		var command = new SqlCommand("SELECT Id FROM " + _tablename, connection);

		var result = new List<string>();

		await using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess))
		{
			while (await reader.ReadAsync())
			{
				result.Add(await reader.GetTextReader(0).ReadToEndAsync());
			}
		}

		return result;
	}

	public async Task Insert(string key, string value)
	{
		await using var connection = new SqlConnection(_connectionString);

		await connection.OpenAsync();

		// With no column list, the three values fill the table's columns in their declared order,
		// so @Now must land in the creation-time column that Delete compares.
		var command = new SqlCommand("INSERT INTO " + _tablename + " VALUES(@Id, @Value, @Now)", connection);

		command.Parameters.Add("@Id", SqlDbType.NVarChar, 255).Value = key;
		command.Parameters.Add("@Value", SqlDbType.Text).Value = value;
		command.Parameters.Add("@Now", SqlDbType.DateTime).Value = DateTime.UtcNow;

		command.ExecuteNonQuery();
	}

	public async Task Update(string key, string value)
	{
		await using var connection = new SqlConnection(_connectionString);
		await connection.OpenAsync();

		// Leaves the creation time untouched, so an updated row is still purged two days after its
		// insert. A missing key updates zero rows without raising an error.
		var command = new SqlCommand("UPDATE " + _tablename + " SET Value=@Value WHERE Id = @Id", connection);

		command.Parameters.Add("@Id", SqlDbType.NVarChar, 255).Value = key;
		command.Parameters.Add("@Value", SqlDbType.Text).Value = value;

		command.ExecuteNonQuery();
	}

	public async Task Delete(string key)
	{
		// Besides the requested key, the command removes every row created more than two days
		// before now in UTC. For example, a call at noon on day 5 also deletes rows created before
		// noon on day 3.
		var sessionExpirationDate = DateTime.UtcNow.AddDays(-2d);
		await using var connection = new SqlConnection(_connectionString);
		await connection.OpenAsync();

		var command = new SqlCommand("DELETE FROM " + _tablename + " WHERE Id = @Id Or CreatedOn < @ExpirationDate", connection);

		command.Parameters.Add("@Id", SqlDbType.NVarChar, 255).Value = key;
		command.Parameters.Add("@ExpirationDate", SqlDbType.DateTime).Value = sessionExpirationDate;

		command.ExecuteNonQuery();
	}

	public async Task DeleteAll()
	{
		await using var connection = new SqlConnection(_connectionString);
		await connection.OpenAsync();

		var command = new SqlCommand("DELETE FROM " + _tablename + " ", connection);

		command.ExecuteNonQuery();
	}
}
