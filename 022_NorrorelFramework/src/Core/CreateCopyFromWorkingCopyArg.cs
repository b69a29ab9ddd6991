/*
 * Holds the target id and copy flags for copying from a working copy. There is no parameterless
 * constructor, and the object converts implicitly to a FunctionArgument like any
 * CustomFunctionArgument.
 */
namespace Norrorel.Framework.Core
{
    public class CreateCopyFromWorkingCopyArg : CustomFunctionArgument
    {
        public CreateCopyFromWorkingCopyArg(int targetEntityId, bool exactCopy = true, bool createWorkingCopy = true, bool isSelectiveCopy = false)
        {
            TargetEntityId = targetEntityId;
            ExactCopy = exactCopy;
            CreateWorkingCopy = createWorkingCopy;
            IsSelectiveCopy = isSelectiveCopy;
        }

        public int TargetEntityId { get; set; }

        public bool ExactCopy { get; set; }

        public bool CreateWorkingCopy { get; set; }

        public bool IsSelectiveCopy { get; set; }
    }
}
