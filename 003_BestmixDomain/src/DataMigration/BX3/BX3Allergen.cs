/*
 * Holds one allergen row read from a data reader. ReadData fills the id, the code, the audit
 * fields and the unit code from columns 0 to 6 by position. GroupCode, DomainKey and both
 * description lists are left for other code to set.
 */
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
	public class BX3Allergen : IDataMigrationItem, IDataMigrationMappingMaster
	{
		public long Id { get; set; }
		public string Code { get; set; }

		public string CreatedBy { get; set; }
		public DateTime CreatedOn { get; set; }
		public string ModifiedBy { get; set; }
		public DateTime ModifiedOn { get; set; }
		public string GroupCode { get; set; }
		public string UnitCode { get; set; }

		public string DomainKey { get; set; }

		public List<BX3Description> Descriptions { get; set; }
		/// <summary>
		/// Starts as an empty list, whereas Descriptions stays null until something assigns it.
		/// </summary>
		public List<BX3DeclarationDescription> AllergenDescriptions { get; set; } = new List<BX3DeclarationDescription>();

		public void ReadData(IDataReader reader)
		{
			Id = Convert.ToInt64(reader[0]);
			Code = reader.GetCode(1);
			CreatedBy = reader.GetStringWithNullCheck(2);
			// Both dates are read without a null check, unlike the string columns around them.
			CreatedOn = (DateTime)reader.GetDateTime(3);
			ModifiedBy = reader.GetStringWithNullCheck(4);
			ModifiedOn = (DateTime)reader.GetDateTime(5);
			UnitCode = reader.GetStringWithNullCheck(6);
		}
	}
}
