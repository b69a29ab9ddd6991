/*
 * Data carrier pairing a terms-of-use signed flag with its URL.
 */
namespace Norrorel.Framework.Backend.Interfaces.Dto;

public class UserEula
{
    public bool TermsOfUseSigned { get; set; }
    public string TermsOfUseUrl { get; set; }
}
