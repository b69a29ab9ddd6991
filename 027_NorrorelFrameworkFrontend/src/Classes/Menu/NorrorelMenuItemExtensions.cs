using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Frontend.Classes.Menu;

public static class NorrorelMenuItemExtensions
{
	/// <summary>
	/// Ensures that the names of menu items and their children are unique.
	/// Items without a name, and their children, are skipped.
	/// </summary>
	/// <param name="collection">The collection of menu items to process</param>
	/// <param name="existingNames">Optional: HashSet to track existing names, useful for recursion</param>
	public static void EnsureUniqueNames(this IEnumerable<NorrorelMenuItem> collection, HashSet<string> existingNames = null)
	{
		// One set is shared across the whole tree, so names are unique across all levels, not just
		// among siblings.
		existingNames ??= new HashSet<string>();

		foreach (var item in collection ?? Enumerable.Empty<NorrorelMenuItem>())
		{
			// Skipping here also skips the item's children, as the summary states.
			if (item.Name == null) continue;

			item.Name = item.Name.ConvertToUniqueSafeName(existingNames);
			// Added after renaming, so later items are checked against the final name.
			existingNames.Add(item.Name);

			// Recursively process children
			item.Items.EnsureUniqueNames(existingNames);
		}
	}
}
