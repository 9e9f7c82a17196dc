/*
 * Protobuf-net message contracts for the agent's product data. Database is the root: its repeated
 * ProductInstall entries each carry a UserSettings that holds the install path. Every class
 * implements IExtensible with a private extension field, so fields the contract does not declare
 * are kept when a message is deserialized. The field numbers, not the property names or
 * declaration order, define the wire format, so renumbering them breaks compatibility with
 * existing data.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.ComponentModel;

namespace accelerlib.GameLib.Games.BattleNet.Model
{
    [ProtoContract]
    class BuildConfig : IExtensible
    {
        /// <summary>
        /// Name sets the schema field name. DefaultValue("") matches the initializer, so an empty
        /// region counts as the default and is not written when serialized.
        /// </summary>
        [ProtoMember(1, Name = @"region"), DefaultValue("")]
        public string Region { get; set; } = "";

        [ProtoMember(2), DefaultValue("")]
        public string buildConfig { get; set; } = "";
        /// <summary>
        /// This field stores undeclared protobuf fields so they survive a read-and-write round
        /// trip.
        /// </summary>
        private IExtension __pbn__extensionData;
        /// <summary>
        /// Explicit interface implementation. Extensible.GetExtensionObject creates the storage
        /// lazily, only when createIfMissing is true.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    [ProtoContract]
    class BackfillProgress : IExtensible
    {
        [ProtoMember(1, Name = @"progress")]
        public double Progress { get; set; }

        [ProtoMember(2, Name = @"backgrounddownload")]
        public bool Backgrounddownload { get; set; }

        [ProtoMember(3, Name = @"paused")]
        public bool Paused { get; set; }

        [ProtoMember(4)]
        public bool downloadLimit { get; set; }
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    [ProtoContract]
    class RepairProgress : IExtensible
    {
        [ProtoMember(1, Name = @"progress")]
        public double Progress { get; set; }
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    [ProtoContract]
    class UpdateProgress : IExtensible
    {
        /// <summary>
        /// Fields are numbered out of declaration order: lastDiscSetUsed is field 1 although it is
        /// declared last, and the wire format follows the numbers.
        /// </summary>
        [ProtoMember(2, Name = @"progress")]
        public double Progress { get; set; }

        [ProtoMember(3)]
        public bool discIgnored { get; set; }

        [ProtoMember(4)]
        public ulong totalToDownload { get; set; }

        [ProtoMember(1), DefaultValue("")]
        public string lastDiscSetUsed { get; set; } = "";
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    [ProtoContract]
    class ProductOperations : IExtensible
    {
        /// <summary>
        /// OpUpdate has the value 0, so a message without field 1 deserializes with activeOperation
        /// set to OpUpdate.
        /// </summary>
        [ProtoMember(1)]
        public Operation activeOperation { get; set; }

        [ProtoMember(2, Name = @"priority")]
        public ulong Priority { get; set; }

        /// <summary>
        /// ProtoEnum names only affect the schema; the numeric values 0 to 2 are what gets encoded.
        /// </summary>
        [ProtoContract]
        public enum Operation
        {
            [ProtoEnum(Name = @"OP_UPDATE")]
            OpUpdate = 0,
            [ProtoEnum(Name = @"OP_BACKFILL")]
            OpBackfill = 1,
            [ProtoEnum(Name = @"OP_REPAIR")]
            OpRepair = 2,
        }
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    [ProtoContract]
    class ProductConfig : IExtensible
    {
        [ProtoMember(1), DefaultValue("")]
        public string productCode { get; set; } = "";

        [ProtoMember(2), DefaultValue("")]
        public string metadataHash { get; set; } = "";

        [ProtoMember(3, Name = @"timestamp"), DefaultValue("")]
        public string Timestamp { get; set; } = "";
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    [ProtoContract]
    class ActiveProcess : IExtensible
    {
        [ProtoMember(2, Name = @"pid")]
        public int Pid { get; set; }

        [ProtoMember(1), DefaultValue("")]
        public string processName { get; set; } = "";

        /// <summary>
        /// This repeated field has a getter only and a pre-created list, so protobuf-net appends
        /// each "uri" occurrence into it. An absent field leaves the list empty.
        /// </summary>
        [ProtoMember(3, Name = @"uri")]
        public List<string> Uris { get; } = new List<string>();
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    [ProtoContract]
    class InstallHandshake : IExtensible
    {
        [ProtoMember(1, Name = @"product"), DefaultValue("")]
        public string Product { get; set; } = "";

        [ProtoMember(2, Name = @"uid"), DefaultValue("")]
        public string Uid { get; set; } = "";

        /// <summary>
        /// No initializer, so Settings stays null when field 3 is absent.
        /// </summary>
        [ProtoMember(3, Name = @"settings")]
        public UserSettings Settings { get; set; }
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    /// <summary>
    /// Root message of the agent's product.db: one ProductInstall per installed product.
    /// </summary>
    [ProtoContract]
    class Database : IExtensible
    {
        /// <summary>
        /// Each encoded productInstall entry is appended here, and the list is empty when there are
        /// none.
        /// </summary>
        [ProtoMember(1, Name = @"productInstall")]
        public List<ProductInstall> ProductInstalls { get; } = new List<ProductInstall>();
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    [ProtoContract]
    class ProductInstall : IExtensible
    {
        [ProtoMember(1, Name = @"uid"), DefaultValue("")]
        public string Uid { get; set; } = "";

        [ProtoMember(2), DefaultValue("")]
        public string productCode { get; set; } = "";

        /// <summary>
        /// Settings is null when field 3 is missing, so code reading installPath from it must check
        /// for null first.
        /// </summary>
        [ProtoMember(3, Name = @"settings")]
        public UserSettings Settings { get; set; }
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    [ProtoContract]
    class UserSettings : IExtensible
    {
        [ProtoMember(1), DefaultValue("")]
        public string installPath { get; set; } = "";
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }

    [ProtoContract]
    class DownloadSettings : IExtensible
    {
        /// <summary>
        /// These are plain int fields, so a message without them reads as 0.
        /// </summary>
        [ProtoMember(1)]
        public int downloadLimit { get; set; }

        [ProtoMember(2)]
        public int backfillLimit { get; set; }
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
    }
}
