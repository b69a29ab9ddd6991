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
		All = 2,
		// Types the callers use that no member above means.
		ItemGridContext = 3, ShowSeperator = 4,
		// Other names the callers use for the members above.
		Normal = All
	}
}
