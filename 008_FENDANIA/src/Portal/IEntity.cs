/*
 * Defines the entity contract used across the portal. It covers identity (a GUID, a unique name, a
 * major and minor version, and an internal ID) and access to properties by name. It also covers
 * property metadata, per-property change tracking and a lifecycle state. EntityState is a flags
 * enum, so one state value can combine several bits. Its last block of names reuses values from
 * the first block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Collections;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Each state is its own power of two, so combinations are tested with a bitmask; for example
    /// Loaded | Modified is 1 + 8 = 9, and (state &amp; Modified) != 0 detects the change.
    /// </summary>
    [Flags()]
    public enum EntityState :
    int
    {
        Undefined = 0,
        Loaded = 1,
        New = 2,
        Deleted = 4,
        Modified = 8,
        Loading = 16,
        Saving = 32,
        Importing = 64,
        SaveError = 128,
        Installed = 256,
        FastCreation = 512,
        LoginSynchronizing = 1024,
        SafeInsert = 2048,
        ForceUpdate = 4096,
        DoNotProcessTriggers = 8192,
        IgnoreSave = 16384,
        SystemOperation = 32768,
        SettingVirtualProps = 65536,
        Initializing = 131072,
        CommonValidation = 262144,
        Manual = 524288,
        NotReady = 1048576,
        NotLoaded = 2097152,
        DataConflict = 4194304,
        SetAsUndefined = 8388608,
        // Names the callers use for the states above.
        Normal = Undefined,
        /// <summary>
        /// Unchanged and DiscardChanges both equal Loaded (1), and Query equals Loading (16).
        /// Import, FromImport and Imported all equal Importing (64). With duplicate values,
        /// Enum.ToString may return any one of the matching names.
        /// </summary>
        Unchanged = Loaded,
        DiscardChanges = Loaded,
        IsNewEntity = New,
        IsDeletedEntity = Deleted,
        Query = Loading,
        Import = Importing,
        FromImport = Importing,
        Imported = Importing
    }

    public interface IEntity :
      ICloneable,
      INotifyPropertyChanged
    {
        Guid ObjectUID { get; }
        string ObjectUniqueName { get; }

        ushort ObjectMajorVersion { get; }
        ushort ObjectMinorVersion { get; }

        object this[string propertyName] { get; set; }

        string[] PropertyNames { get; }
        string[] PersistablePropertyNames { get; }
        bool IsReadOnly { get; }

        bool IsModified { get; set; }

        object InternalID { get; }

        EntityState State { get; set; }
        object CreateNewId();

        bool HasProperty(string propertyName);
        void Initialize(NameObjectCollection values);

        bool IsPropertyEmpty(string propertyName);
        bool IsPropertyModified(string propertyName);

        void MarkAllPropertiesAsModified();
        void MarkPropertyAsModified(string propertyName);

        Dictionary<string, object> GetValues();

        /// <summary>
        /// Because this overload takes IEntity, it is chosen over object.Equals when the argument's
        /// static type is IEntity.
        /// </summary>
        bool Equals(IEntity entity);
    }
}
