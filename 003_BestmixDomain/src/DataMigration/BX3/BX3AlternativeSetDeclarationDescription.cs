/*
 * Holds one per-language description row of an alternative set. Column 0 is the parent id, both
 * codes go through GetCode, and either text may come back null.
 */
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
	public class BX3AlternativeSetDeclarationDescription : IDataMigrationMappingMaster
	{
		public long IdOfParent { get; set; }

		public string AlternativeSetCode { get; set; }
		public string LanguageCode { get; set; }
		public string DescriptionShort { get; set; }
		public string DeclarationDescription { get; set; }

		public void ReadData(IDataReader reader)
		{
			IdOfParent = Convert.ToInt64(reader[0]);
			AlternativeSetCode = reader.GetCode(1);
			LanguageCode = reader.GetCode(2);
			DescriptionShort = reader.GetStringWithNullCheck(3);
			DeclarationDescription = reader.GetStringWithNullCheck(4);
		}
	}
}
