namespace Norrorel.Framework.Frontend.Enums
{
	/// <summary>
	/// Represents the ContextMenuItemType
	/// </summary>
	public enum ContextMenuItemType
	{
		/// <summary>
		/// Cell
		/// </summary>
		Cell = 0,
		/// <summary>
		/// Column
		/// </summary>
		Column = 1,
		/// <summary>
		/// All
		/// </summary>
		All = 2
	}
}
