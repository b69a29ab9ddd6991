namespace Norrorel.Framework.Core
{
    public abstract class CustomFunctionArgument
    {
        /// <summary>
        /// Converts any derived argument to a FunctionArgument by storing it as its JSON object.
        /// </summary>
        public static implicit operator FunctionArgument(CustomFunctionArgument custom)
        {
            return new FunctionArgument().WithJsonObject(custom).WithPassThroughObject(custom.PassThroughObject);
        }

        /// <summary>
        /// Handed on to the converted FunctionArgument; like there, it is never serialized.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public object? PassThroughObject { get; set; }

        public FunctionArgument WithPassThroughObject(object value)
        {
            PassThroughObject = value;
            return this;
        }
    }
}
