/*
 * Record carrying up to three optional command ids; IsEmpty is true only when all three are null,
 * and the constructor leaves MinMaxGuaranteedCommandId unset.
 */
namespace Bestmix.Domain.Dtos.PushPull;

public record CommandIds
{
	public CommandIds(int? limitsCommandId, int? minMaxCommandId)
	{
		LimitsCommandId = limitsCommandId;
		MinMaxCommandId = minMaxCommandId;
	}

	public int? LimitsCommandId { get; set; }


	public int? MinMaxCommandId { get; set; }


	public int? MinMaxGuaranteedCommandId { get; set; }

	public bool IsEmpty()
	{
		if (!LimitsCommandId.HasValue)
		{
			if (!MinMaxCommandId.HasValue)
			{
				return !MinMaxGuaranteedCommandId.HasValue;
			}
		}
		return false;
	}
}
