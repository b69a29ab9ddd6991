/*
 * Pairs a parameter Id with a framework formula info. The parameterless constructor leaves the Id
 * at zero and the info null.
 */
namespace Bestmix.Domain.Dtos.PushPull;

public class ParameterValueFrameworkFormulaIdPair
{
    public int ParameterId { get; set; }
    public FrameworkFormulaInfo FrameworkFormulaInfo { get; set; }

    public ParameterValueFrameworkFormulaIdPair()
    {
        
    }

    public ParameterValueFrameworkFormulaIdPair(int parameterId, FrameworkFormulaInfo frameworkFormulaInfo)
    {
        ParameterId = parameterId;
        FrameworkFormulaInfo = frameworkFormulaInfo;
    }

}
