using System;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy;

/// <summary>
/// Specificeert methode van de kopieactie.
/// </summary>
[Flags]
public enum CopyMethod : byte
{
    /// <summary>
    /// Rubriek opslaan als klantspecifieke kopie output rubriek.
    /// </summary>
    SaveAsCustomerSpecific = 0b1,

    /// <summary>
    /// Eindproduct, rubriek of grondstof kopiren naar een nieuwe gebruiker.
    /// </summary>
    CopyToNew = 0b10,

    /// <summary>
    /// Eindproduct, rubriek of grondstof kopiren naar een nieuwe klantspecifieke rubriek.
    /// </summary>
    CopyToNewCustomerSpecific = 0b100,

    /// <summary>
    /// Eindproduct, rubriek of grondstof kopiren naar typecode bij een bestaand(e) rubriek of grondstof.
    /// </summary>
    CopyToExisting = 0b1000,

    /// <summary>
    /// Grondstof kopiren naar monstergrondstof.
    /// </summary>
    CopySampleIngredient = 0b10000,

    /// <summary>
    /// Rubriek opslaan als output rubriek.
    /// </summary>
    SaveAs = 0b100000,
}
