using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Parameters;

public class ParameterSetValueArg : CustomFunctionArgument
{
    /// <summary>
    /// By default this is a value parameter, expressions are recalculated, and there is no
    /// framework value and no overwrite. Outside pricing parameters the last two are meant to stay
    /// at their defaults.
    /// </summary>
    public ParameterSetValueArg(int parameterId, string serializedVisualValue, string dataTypeName, ParameterType parameterType = ParameterType.Value,
        bool shouldCalculateExpressions = true, ParameterValue frameworkParameterValue = null, 
        bool isFrameworkValueOverwritten = false)
    {
        ParameterId = parameterId;
        SerializedVisualValue = serializedVisualValue;
        DataTypeName = dataTypeName;
        ParameterType = parameterType;
        ShouldCalculateExpressions = shouldCalculateExpressions;
        // FrameworkParameterValue and IsFrameworkValueOverwritten have private setters, so outside
        // code can set them only through this constructor.
        FrameworkParameterValue = frameworkParameterValue;
        IsFrameworkValueOverwritten = isFrameworkValueOverwritten;
    }
    
    #region Props

    /// <summary>
    /// In database, this is a surrogate key
    /// </summary>
    public int ParameterId { get; set; }
    /// <summary>
    /// The value travels as serialized text and is paired with DataTypeName.
    /// </summary>
    public string SerializedVisualValue { get; set; }
    public string DataTypeName { get; set; }
    public ParameterType ParameterType { get; set; }
    public bool ShouldCalculateExpressions { get; set; }
    
    /// <summary>
    /// Only used for pricing parameters on masterdata now (Ingredients, Articles, RawMaterials and MaterialPriceListsFramework)
    /// Do not use for these cases: Framework output, template parameter declaration value
    /// </summary>
    public ParameterValue FrameworkParameterValue { get; private set; }

    /// <summary>
    /// Only used for pricing parameters on masterdata now (Ingredients, Articles, RawMaterials and MaterialPriceListsFramework)
    /// Do not use for these cases: Framework output, template parameter declaration value
    /// </summary>
    public bool IsFrameworkValueOverwritten { get; private set; }
    
    #endregion
    

}
