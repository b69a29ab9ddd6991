/*
 * Holds one alternative set row. ReadData fills the id, the code and the audit pairs from columns
 * 0 to 5 in order, leaving GroupCode and DomainKey for other code.
 */
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
	public class BX3AlternativeSet : IDataMigrationItem, IDataMigrationMappingMaster
	{
		public long Id { get; set; }
		public string Code { get; set; }
		public string CreatedBy { get; set; }
		public DateTime CreatedOn { get; set; }
		public string ModifiedBy { get; set; }
		public DateTime ModifiedOn { get; set; }
		public string GroupCode { get; set; }

		public string DomainKey { get; set; }

		/// <summary>
		/// Starts empty, so code that adds descriptions needs no null check first.
		/// </summary>
		public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();

		public void ReadData(IDataReader reader)
		{
			Id = Convert.ToInt64(reader[0]);
			Code = reader.GetCode(1);
			CreatedBy = reader.GetStringWithNullCheck(2);
			CreatedOn = (DateTime)reader.GetDateTime(3);
			ModifiedBy = reader.GetStringWithNullCheck(4);
			ModifiedOn = (DateTime)reader.GetDateTime(5);
		}
	}
}
