/*
 * Bundles two copy flags behind ICopyArgument. The parameterless constructor leaves both flags
 * false, and the other constructor sets them together.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Copy
{
	public class CopyProductMasterArgument : ICopyArgument
	{
		#region constructors

		public CopyProductMasterArgument()
		{
		}

		/// <summary>
		/// Lets callers fix both copy choices in one step.
		/// </summary>
		public CopyProductMasterArgument(bool copyProductMasterPriceValues, bool copyDeclarationSettings)
		{
			CopyProductMasterPriceValues = copyProductMasterPriceValues;
			CopyDeclarationSettings = copyDeclarationSettings;
		}

		#endregion

		public bool CopyProductMasterPriceValues { get; set; }

		public bool CopyDeclarationSettings { get; set; }
	}
}
