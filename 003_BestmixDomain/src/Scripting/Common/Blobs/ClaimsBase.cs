/*
 * Generic base for script-facing claim collections over ClaimsCollection, typed by their status
 * enum. Subclasses supply both status accessors through factory methods, and they register by
 * passing their own type and completion callback to the static helpers. The claim converter comes
 * from the runtime, with _scriptConverter as its store.
 */
using System.ComponentModel;
using Norrorel.Framework.Core;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.Common.Blobs;

public abstract class ClaimsBase<TStatus> : NorrorelScriptBlobCollection<ClaimsCollection>
	where TStatus : struct, Enum
{

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public override IClaimsScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter,
		() => (IClaimsScriptConverter)Runtime.GetConverter(typeof(IClaimsScriptConverter)));

	private IClaimsScriptConverter? _scriptConverter;

	public ClaimCalculatedStatusBase<TStatus> CalculatedStatus;
	public ClaimDeclarationStatusBase<TStatus> DeclarationStatus;

	protected abstract ClaimCalculatedStatusBase<TStatus> CreateCalculatedStatus();
	protected abstract ClaimDeclarationStatusBase<TStatus> CreateDeclarationStatus();

	/// <summary>
	/// Both factories run here, before any derived constructor body, so overrides must not rely on
	/// state that the subclass sets up in its own constructor.
	/// </summary>
	protected ClaimsBase() : base(false)
	{
		CalculatedStatus = CreateCalculatedStatus();
		DeclarationStatus = CreateDeclarationStatus();
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	protected static void RegisterScriptObjectClass<TClaims>(NorrorelScriptRuntime runtime,
		PopulateIntellisenseDelegate populateIntellisense)
		where TClaims : ClaimsBase<TStatus>
	{
		runtime.AddScriptObjectType(typeof(TClaims), populateIntellisense);
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	protected static void PopulateIntellisenseCore(
		NorrorelScriptRuntime runtime
		, INorrorelScriptEditor editor
		, Type[] claimTypes)
	{
		// Completion keys always come from ClaimsCollection, and only the accessor types vary per
		// subclass.
		var keys = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(ClaimsCollection));

		editor.AddIndexerIntellisense(claimTypes, keys);
	}
}
