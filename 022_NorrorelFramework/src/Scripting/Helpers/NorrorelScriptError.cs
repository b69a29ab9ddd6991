/*
 * Holds one script error, made up of the script name, line number, a code name and a description,
 * set through the full constructor or through the properties.
 */
namespace Norrorel.Framework.Scripting.Helpers
{
    public class NorrorelScriptError
    {
        public NorrorelScriptError()
        {
        }

        public NorrorelScriptError(string name, int lineNumber, string codeName, string description)
        {
            Name = name;
            LineNumber = lineNumber;
            CodeName = codeName;
            Description = description;
        }

        public string Name { get; set; }

        public int LineNumber { get; set; }

        public string CodeName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Error is an alias of Description, so both read and write the same value.
        /// </summary>
        public string Error
        {
            get { return Description; }
            set { Description = value; }
        }
    }
}
