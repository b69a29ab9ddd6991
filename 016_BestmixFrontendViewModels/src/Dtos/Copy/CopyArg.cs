/*
 * Describes how a copy is to be done: the method, an optional entity password, a selective flag, a
 * custom copy type and an optional source entity. All of these are read-only after construction.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Wizard.Copy;

namespace Bestmix.Frontend.ViewModels.Dtos.Copy
{
    public class CopyArg
    {
        public CopyArg(CopyMethod copyMethod, string? entityPassword = null, bool isSelectiveCopy = false, CustomCopyType customCopyType = default, IDomainObject? fromEntity = null)
        {
            CopyMethod = copyMethod;
            EntityPassword = entityPassword;
            IsSelectiveCopy = isSelectiveCopy;
            CustomCopyType = customCopyType;
            FromEntity = fromEntity;
        }

        public CopyMethod CopyMethod { get; }
        public string? EntityPassword { get; }
        public bool IsSelectiveCopy { get; }
        public CustomCopyType CustomCopyType { get; }
        public IDomainObject? FromEntity { get; }

        /// <summary>
        /// The only settable member. It stays null unless it is attached after construction.
        /// </summary>
        public CopyAndOpenArg? CopyAndOpenArg { get; set; }
    }
}
