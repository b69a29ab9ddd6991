/*
 * Code-behind class for the SmartTagTemplates resource dictionary; its constructor does no setup.
 */
using System.Windows;

namespace Bestmix.Frontend.Reporting.Resources;

public partial class SmartTagTemplates : ResourceDictionary
{
    public SmartTagTemplates()
    {
    }
}
