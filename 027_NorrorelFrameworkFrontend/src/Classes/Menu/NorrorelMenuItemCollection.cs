/*
 * Disposable list of menu items with a group priority. It offers chaining Add overloads, copies
 * ordered by Priority or by translated token text, and lookup by Name anywhere in the item tree.
 * The enums give suggested priority values with gaps, for overview and detail screens. Ordering
 * methods return new collections carrying the same GroupPriority and leave the source order
 * untouched.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Frontend.Classes.Menu;

public sealed class NorrorelMenuItemCollection : NorrorelDisposableList<NorrorelMenuItem>
{
	public enum OverviewButtonGroupPriority
	{
		BaseCollection = 10,
		Filtering = 20,
		Processing = 30,
		Reports = 40,
		Actions = 50,
		Others = 60
	}

	public enum DetailButtonGroupPriority
	{
		BaseCollection = 10,
		Filtering = 20,
		Navigation = 30,
		Calculation = 40,
		GridSelections = 50,
		WorkflowActions = 55,
		PushPullFramework = 60,
		Report = 70,
		Export = 80,
		Approve = 90,
		Misc = 100,
		CalveTix = 110,
		SavePriceAsNutrient = 120
	}

	/// <summary>
	/// Plain public field, not a property, so changes raise no notifications. It is copied into
	/// ordered copies.
	/// </summary>
	public int GroupPriority;

	public NorrorelMenuItemCollection()
	{
	}

	public NorrorelMenuItemCollection(int priority)
	{
		GroupPriority = priority;
	}

	public NorrorelMenuItemCollection(params NorrorelMenuItem[] items) : this(items.AsEnumerable())
	{
	}

	public NorrorelMenuItemCollection(IEnumerable<NorrorelMenuItem> items) : base(items)
	{
	}

	public NorrorelMenuItemCollection Add(params NorrorelMenuItem[] items)
	{
		AddRange(items);
		return this;
	}


    public NorrorelMenuItemCollection Add(IEnumerable<NorrorelMenuButton> items)
	{
		AddRange(items);
		return this;
	}

	public NorrorelMenuItem GetItemWithPriority(int priority)
	{
		// Several items may share a priority; only the one that Find returns is given back.
		return Find(x => x.Priority == priority);
	}

	public NorrorelMenuItemCollection OrderItemsByPriority()
	{
		var list = new NorrorelMenuItemCollection(GroupPriority);
		// OrderBy is stable, so items with equal Priority keep their original relative order.
		list.AddRange(this.OrderBy(x => x.Priority));
		return list;
	}

	public NorrorelMenuItem this[string name] => FindRecursive(this, name);

	/// <summary>
	/// Example: top level [A with child X, B with child X]. this["X"] checks A and B first, then
	/// A's subtree, returning A's X. SingleOrDefault throws if two siblings at one level share the
	/// name.
	/// </summary>
	private NorrorelMenuItem FindRecursive(NorrorelMenuItemCollection coll, string name)
	{
		// search top-level first
		var found = coll.SingleOrDefault(x => x.Name == name);
		if (found != null)
			return found;

		// then search children recursively
		foreach (var child in coll)
		{
			// Depth-first descent into each child's Items in order, stopping at the first subtree
			// that yields a match.
			var childFound = FindRecursive(child.Items, name);
			if (childFound != null)
				return childFound;
		}

		return null; // only return if nothing found in the whole tree
	}

	public NorrorelMenuItemCollection OrderByToken()
	{
		var list = new NorrorelMenuItemCollection(GroupPriority);
		// Every item needs a non-null Token. Items from the expression constructor or an Empty
		// token would fail here.
		list.AddRange(this.OrderBy(x => x.Token.TokenTranslatedValue));
		return list;
	}
}
