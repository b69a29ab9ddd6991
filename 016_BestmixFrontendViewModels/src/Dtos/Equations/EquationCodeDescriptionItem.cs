/*
 * Holds one equation entry: its code, translatable display text, image and script snippet. The
 * constructor sets all four, and the public setters can replace them later.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.Equations;

public class EquationCodeDescriptionItem : IHasCode, IHasDisplayToken, IHasImage
{
	public EquationCodeDescriptionItem(string code, NorrorelTranslateToken displayToken, NorrorelImage image, string scriptSnippet)
	{
		Code = code;
		DisplayToken = displayToken;
		Image = image;
		ScriptSnippet = scriptSnippet;
	}

	public string Code { get; set; }

	/// <summary>
	/// EquationCode returns the same value as Code and is left out of JSON, so that value is
	/// serialized only once, under Code.
	/// </summary>
	[JsonIgnore]
	public string EquationCode => Code;

	public NorrorelTranslateToken DisplayToken { get; set; }
	public NorrorelImage Image { get; set; }
	public string ScriptSnippet { get; set; }
}
