namespace Norrorel.Framework.Core
{
    public abstract class CustomFunctionArgument
    {
        /// <summary>
        /// Converts any derived argument to a FunctionArgument by storing it as its JSON object.
        /// </summary>
        public static implicit operator FunctionArgument(CustomFunctionArgument custom)
        {
            return new FunctionArgument().WithJsonObject(custom);
        }
    }
}
