/*
 * Finds certificate manifest files on disk and picks the one whose embedded expiration date is
 * latest. GetDevelopmentCertificateRoot builds the default folder under the 32-bit program files
 * location and stops with an exception when that folder is absent. FindLatestCertificate scans a
 * root recursively, reads each file's date through ReadExpirationDate and returns the newest.
 * Every failure surfaces as an exception rather than a null result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Norrorel.Framework.FendaLin;

/// <summary>
/// Locates FendaLin design/runtime certificate files shipped with Polar Engineering FendaLin Basic.
/// </summary>
public static partial class FendaLinCertificateHelper
{
    /// <summary>
    /// Returns the default development certificate root on a developer workstation.
    /// </summary>
    public static string GetDevelopmentCertificateRoot()
    {
        var progFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

        // GetFolderPath returns an empty string when the special folder does not exist, such as on
        // a system without a 32-bit program files folder, so that case is reported here instead of
        // building a relative path.
        if (string.IsNullOrWhiteSpace(progFilesX86))
        {
            throw new InvalidOperationException(
                "Unable to locate Program Files (x86) folder on this machine.");
        }

        var searchRoot = Path.Combine(
            progFilesX86,
            "Polar Engineering",
            "FendaLin Basic",
            "DesignCertificates");

        if (!Directory.Exists(searchRoot))
        {
            throw new DirectoryNotFoundException(
                $"Expected FendaLin development certificate root '{searchRoot}' was not found.");
        }

        return searchRoot;
    }

    /// <summary>
    /// Finds the certificate manifest with the latest expiration date below a FendaLin certificate folder.
    /// </summary>
    /// <param name="searchRoot">Root folder containing one or more certificate subfolders.</param>
    /// <param name="filePattern">Search filter used to select the certificate files.</param>
    public static FendaLinCertificateInfo FindLatestCertificate(string searchRoot, string filePattern)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(searchRoot);

        if (!Directory.Exists(searchRoot))
        {
            throw new DirectoryNotFoundException(
                $"FendaLin search root '{searchRoot}' was not found.");
        }

        // Every matching file is read before sorting, so a single file without a valid date marker
        // aborts the whole search with an exception. OrderByDescending is stable, so among equal
        // dates the first file in enumeration order wins.
        var matches = Directory.GetFiles(searchRoot, filePattern, SearchOption.AllDirectories)
            .Select(path => new
            {
                Path = path,
                ExpirationDate = ReadExpirationDate(path)
            })
            .OrderByDescending(x => x.ExpirationDate)
            .Select(x => new FendaLinCertificateInfo(x.Path, x.ExpirationDate))
            .FirstOrDefault();

        if (matches is null)
        {
            throw new InvalidOperationException(
                $"No FendaLin certificate files found under '{searchRoot}' with pattern '{filePattern}'.");
        }

        return matches;
    }

    [GeneratedRegex("ExpirationDate=(?<date>\\d{4}-\\d{2}-\\d{2})", RegexOptions.CultureInvariant)]
    private static partial Regex ExpirationDateRegex();

    private static DateOnly ReadExpirationDate(string certFilePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(certFilePath);

        if (!File.Exists(certFilePath))
        {
            throw new FileNotFoundException(
                "Could not find FendaLin certificate manifest.",
                certFilePath);
        }

        var content = File.ReadAllText(certFilePath);
        // Only the first ExpirationDate= marker in the file counts. The pattern checks only the
        // digit layout, so a month of 13 still matches and ParseExact then throws a
        // FormatException.
        var match = ExpirationDateRegex().Match(content);

        if (!match.Success)
        {
            throw new InvalidOperationException(
                $"Unable to locate ExpirationDate marker inside {certFilePath}.");
        }

        return DateOnly.ParseExact(
            match.Groups["date"].Value,
            "yyyy-MM-dd",
            CultureInfo.InvariantCulture);
    }
}
