/*
 * Wraps template parameter extra-information keys to be added, always in an
 * OverwritableCollection, whether one key or a sequence of keys is given.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Parameters;

public class AddParameterExtraInformationArgs : CustomFunctionArgument
{
    
    /// <summary>
    /// Leaves ParameterInfoToAdd null.
    /// </summary>
    public AddParameterExtraInformationArgs() {}
    
    public AddParameterExtraInformationArgs(TemplateParameterExtraInformationKey parameterInfoToAdd)
    {
        // Wraps the single key in a one-item collection.
        ParameterInfoToAdd = new OverwritableCollection<TemplateParameterExtraInformationKey> { parameterInfoToAdd };
    }
    
    public AddParameterExtraInformationArgs(IEnumerable<TemplateParameterExtraInformationKey> parameterInfoToAdd)
    {
        // Builds a new collection instead of keeping the caller's sequence.
        ParameterInfoToAdd = new OverwritableCollection<TemplateParameterExtraInformationKey>();
        ParameterInfoToAdd.AddRange(parameterInfoToAdd);
    }
    
    public OverwritableCollection<TemplateParameterExtraInformationKey> ParameterInfoToAdd { get; set; }
    
}
