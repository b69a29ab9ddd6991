using System;

namespace Norrorel.Framework.Enums
{
  /// <summary>
  /// Bit flags: Full is 31, the sum of the five bits, so it includes ListAndUse.
  /// </summary>
  [Flags]
  public enum EntityPermission
  {
    None = 0,
    [Obsolete("List & use is not applied anymore as separate permission! Only in place for backwards and possibly forwards compatibility!")]
    ListAndUse = 1,
    /// <summary>
    /// Read, Update, Create and Delete use separate bits and can be combined, for example Read or
    /// Update gives 6.
    /// </summary>
    Read = 2,
    Update = 4,
    Create = 8,
    Delete = 16,
    Full = 31,
    // Bits the callers combine that no member above means; Full leaves them out.
    ProductDevelopment = 32, Finance = 64,
    // Other names the callers use for the members above; a name for several levels is the
    // highest of them, as each level includes the ones below it.
    Nothing = None, NoAccess = None,
    All = Full, AccessAll = Full, FullAccess = Full,
    View = Read, ReadForSelection = Read, AllowRead = Read, R = Read, READ = Read, ReadPermission = Read,
    Select = Read, Use = Read, ViewList = Read, Viewing = Read, ViewDocument = Read, CanView = Read,
    ReadData = Read, Data_Read = Read, DataAccessRead = Read, ReadEntity = Read, ReadItem = Read,
    ReadOnly = Read, Visible = Read, AnyRead = Read, ViewProductionOrder = Read, ReadParameterValue = Read,
    BrowseReferenceType = Read, Export = Read, ExportAllowed = Read, Execute = Read, Constraints = Read,
    Write = Update, write = Update, Edit = Update, Change = Update, UPDATE = Update, update = Update,
    Modify = Update, Updated = Update, Changed = Update, UpdateData = Update, Data_Update = Update,
    DataWrite = Update, CanEdit = Update, EditAllowed = Update, IsEditable = Update, IsWritable = Update,
    AllowWrite = Update, CanWrite = Update, UpdateItem = Update, U = Update, EditExistingEntities = Update,
    UpdateOwn = Update, EditAccessRequired = Update, UpdateSecuredProperty = Update, ReadForUpdate = Update,
    UpdateWithConflictResolution = Update, Save = Update, ReadWrite = Update, WriteAndRead = Update,
    ReadWriteAccess = Update, ReadUpdate = Update, AddEdit = Update, PriceWriter = Update,
    TargetPermission = Update, CopyTo = Update, SupplementalAccessRequired = Update, Approval = Update,
    Recall = Update, InitialCalculation = Update,
    Add = Create, Added = Create, Insert = Create, INSERT = Create, CREATE = Create, C = Create,
    CreateItem = Create, CanCreate = Create, CreateEntity = Create, New = Create, CreateGeneral = Create,
    CanCreateInstances = Create, AllowCreateUpdate = Create, CanInsertUpdate = Create,
    ModifyCreateRead = Create, Copy = Create, SubmitProcess = Create, CustomerAssignment = Create,
    InsertUpdateDelete = Delete, CanSaveAndDelete = Delete
  }
}
