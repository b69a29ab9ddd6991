namespace Jaldatia.Launcher.Bum;

/// <summary>
/// Whether the user has signed the terms of use, and where to read and sign them.
/// </summary>
public class EulaCheck
{
    public bool TermsOfUseSigned { get; set; }
    public string TermsOfUseUrl { get; set; } = string.Empty;
}
