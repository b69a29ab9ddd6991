/*
 * Defines a foldered, coded expression entity holding its text and an example, keyed by Code and
 * secured by folder.
 */
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public sealed class Expression : DomainObjectWithCodeDescFolder
{
	#region Private Members

	private string? mstExpressionText;
	private string? mstExampleCode;

	#endregion

	#region Constructors

	public Expression()
	{
	}
	#endregion

	#region Domain Methods

	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Code);

	[JsonIgnore]
	public override string SecurityKey => CreateSecurityKey(FolderId);

	#endregion

	#region Fields

	[DatabaseField]
	public string? ExpressionText
	{
		get => mstExpressionText;
		set
		{
			if (string.Equals(mstExpressionText, value))
				return;

			mstExpressionText = value;
			NotifyOfPropertyChange(nameof(ExpressionText));
		}
	}

	[JsonIgnore]
	public string? ExampleCode
	{
		get => mstExampleCode;
		set
		{
			if (string.Equals(mstExampleCode, value))
				return;

			mstExampleCode = value;
			NotifyOfPropertyChange(nameof(ExampleCode));
		}
	}

	#endregion
}
