/*
 * Wraps one message string, given at construction and settable afterwards.
 */
namespace Bestmix.Frontend.ViewModels.Helpers
{
    public class CodeAutoGenerationLog
    {
        public CodeAutoGenerationLog(string message)
        {
            Message = message;
        }
        public string Message { get; set; }
    }
}
