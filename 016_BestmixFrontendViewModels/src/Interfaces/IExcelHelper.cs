/*
 * Reads an Excel file into rows of string cells, or reads only its headers.
 */
namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IExcelHelper
{
    List<List<string>> ReadExcelToMatrix(string filename);
    List<string> GetHeaders(string filename);
}
