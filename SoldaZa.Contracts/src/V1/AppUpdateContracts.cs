namespace SoldaZa.Contracts.V1;

[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class InstallAppUpdateRequest
    : Google.Protobuf.IMessage<InstallAppUpdateRequest>, Google.Protobuf.IMessage,
      System.IEquatable<InstallAppUpdateRequest>, Google.Protobuf.IDeepCloneable<InstallAppUpdateRequest>,
      Google.Protobuf.IBufferMessage
{
    private static readonly Google.Protobuf.MessageParser<InstallAppUpdateRequest> _parser
        = new Google.Protobuf.MessageParser<InstallAppUpdateRequest>(() => new InstallAppUpdateRequest());

    private Google.Protobuf.UnknownFieldSet _unknownFields;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<InstallAppUpdateRequest> Parser => _parser;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor
        => ProcessOptimizerReflection.Descriptor.MessageTypes[15];

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor => Descriptor;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public InstallAppUpdateRequest()
    {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public InstallAppUpdateRequest(InstallAppUpdateRequest other) : this()
    {
        _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public InstallAppUpdateRequest Clone() => new InstallAppUpdateRequest(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as InstallAppUpdateRequest);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(InstallAppUpdateRequest other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() => Google.Protobuf.JsonFormatter.ToDiagnosticString(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) => output.WriteRawMessage(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output)
    {
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(InstallAppUpdateRequest other)
    {
        if (other == null)
        {
            return;
        }
        _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) => input.ReadRawMessage(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                return;
            }
            _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
        }
    }
}

[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class AppUpdateStatus
    : Google.Protobuf.IMessage<AppUpdateStatus>, Google.Protobuf.IMessage,
      System.IEquatable<AppUpdateStatus>, Google.Protobuf.IDeepCloneable<AppUpdateStatus>,
      Google.Protobuf.IBufferMessage
{
    private static readonly Google.Protobuf.MessageParser<AppUpdateStatus> _parser
        = new Google.Protobuf.MessageParser<AppUpdateStatus>(() => new AppUpdateStatus());

    private static readonly bool InstallerMaintenanceSafeDefaultValue = false;

    private Google.Protobuf.UnknownFieldSet _unknownFields;
    private int _hasBits0;

    public const int RevisionFieldNumber = 1;
    private ulong revision_;
    public const int CurrentVersionFieldNumber = 2;
    private string currentVersion_ = "";
    public const int LatestVersionFieldNumber = 3;
    private string latestVersion_ = "";
    public const int PolicyRevisionFieldNumber = 4;
    private ulong policyRevision_;
    public const int UpdateAvailableFieldNumber = 5;
    private bool updateAvailable_;
    public const int ForceBackgroundInstallFieldNumber = 6;
    private bool forceBackgroundInstall_;
    public const int DisableOldVersionsFieldNumber = 7;
    private bool disableOldVersions_;
    public const int RequiredFieldNumber = 8;
    private bool required_;
    public const int FirstDetectedAtUnixMsFieldNumber = 9;
    private long firstDetectedAtUnixMs_;
    public const int LastCheckedAtUnixMsFieldNumber = 10;
    private long lastCheckedAtUnixMs_;
    public const int PhaseFieldNumber = 11;
    private AppUpdatePhase phase_;
    public const int DownloadedBytesFieldNumber = 12;
    private ulong downloadedBytes_;
    public const int TotalBytesFieldNumber = 13;
    private ulong totalBytes_;
    public const int ErrorFieldNumber = 14;
    private AppUpdateError error_;
    public const int DetailFieldNumber = 15;
    private string detail_ = "";
    public const int JobIdFieldNumber = 16;
    private string jobId_ = "";
    public const int RestartRequiredFieldNumber = 17;
    private bool restartRequired_;
    public const int InstallerMaintenanceSafeFieldNumber = 18;
    private bool installerMaintenanceSafe_;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<AppUpdateStatus> Parser => _parser;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor
        => ProcessOptimizerReflection.Descriptor.MessageTypes[16];

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor => Descriptor;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AppUpdateStatus()
    {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AppUpdateStatus(AppUpdateStatus other) : this()
    {
        _hasBits0 = other._hasBits0;
        revision_ = other.revision_;
        currentVersion_ = other.currentVersion_;
        latestVersion_ = other.latestVersion_;
        policyRevision_ = other.policyRevision_;
        updateAvailable_ = other.updateAvailable_;
        forceBackgroundInstall_ = other.forceBackgroundInstall_;
        disableOldVersions_ = other.disableOldVersions_;
        required_ = other.required_;
        firstDetectedAtUnixMs_ = other.firstDetectedAtUnixMs_;
        lastCheckedAtUnixMs_ = other.lastCheckedAtUnixMs_;
        phase_ = other.phase_;
        downloadedBytes_ = other.downloadedBytes_;
        totalBytes_ = other.totalBytes_;
        error_ = other.error_;
        detail_ = other.detail_;
        jobId_ = other.jobId_;
        restartRequired_ = other.restartRequired_;
        installerMaintenanceSafe_ = other.installerMaintenanceSafe_;
        _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AppUpdateStatus Clone() => new AppUpdateStatus(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong Revision
    {
        get => revision_;
        set => revision_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string CurrentVersion
    {
        get => currentVersion_;
        set => currentVersion_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LatestVersion
    {
        get => latestVersion_;
        set => latestVersion_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong PolicyRevision
    {
        get => policyRevision_;
        set => policyRevision_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool UpdateAvailable
    {
        get => updateAvailable_;
        set => updateAvailable_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool ForceBackgroundInstall
    {
        get => forceBackgroundInstall_;
        set => forceBackgroundInstall_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool DisableOldVersions
    {
        get => disableOldVersions_;
        set => disableOldVersions_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Required
    {
        get => required_;
        set => required_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long FirstDetectedAtUnixMs
    {
        get => firstDetectedAtUnixMs_;
        set => firstDetectedAtUnixMs_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long LastCheckedAtUnixMs
    {
        get => lastCheckedAtUnixMs_;
        set => lastCheckedAtUnixMs_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AppUpdatePhase Phase
    {
        get => phase_;
        set => phase_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong DownloadedBytes
    {
        get => downloadedBytes_;
        set => downloadedBytes_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong TotalBytes
    {
        get => totalBytes_;
        set => totalBytes_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AppUpdateError Error
    {
        get => error_;
        set => error_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Detail
    {
        get => detail_;
        set => detail_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string JobId
    {
        get => jobId_;
        set => jobId_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool RestartRequired
    {
        get => restartRequired_;
        set => restartRequired_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool InstallerMaintenanceSafe
    {
        get => (_hasBits0 & 0x00000001) != 0 ? installerMaintenanceSafe_ : InstallerMaintenanceSafeDefaultValue;
        set
        {
            _hasBits0 |= 0x00000001;
            installerMaintenanceSafe_ = value;
        }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasInstallerMaintenanceSafe => (_hasBits0 & 0x00000001) != 0;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearInstallerMaintenanceSafe() => _hasBits0 &= ~0x00000001;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as AppUpdateStatus);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AppUpdateStatus other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        if (Revision != other.Revision) return false;
        if (CurrentVersion != other.CurrentVersion) return false;
        if (LatestVersion != other.LatestVersion) return false;
        if (PolicyRevision != other.PolicyRevision) return false;
        if (UpdateAvailable != other.UpdateAvailable) return false;
        if (ForceBackgroundInstall != other.ForceBackgroundInstall) return false;
        if (DisableOldVersions != other.DisableOldVersions) return false;
        if (Required != other.Required) return false;
        if (FirstDetectedAtUnixMs != other.FirstDetectedAtUnixMs) return false;
        if (LastCheckedAtUnixMs != other.LastCheckedAtUnixMs) return false;
        if (Phase != other.Phase) return false;
        if (DownloadedBytes != other.DownloadedBytes) return false;
        if (TotalBytes != other.TotalBytes) return false;
        if (Error != other.Error) return false;
        if (Detail != other.Detail) return false;
        if (JobId != other.JobId) return false;
        if (RestartRequired != other.RestartRequired) return false;
        if (InstallerMaintenanceSafe != other.InstallerMaintenanceSafe) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (Revision != 0UL) hash ^= Revision.GetHashCode();
        if (CurrentVersion.Length != 0) hash ^= CurrentVersion.GetHashCode();
        if (LatestVersion.Length != 0) hash ^= LatestVersion.GetHashCode();
        if (PolicyRevision != 0UL) hash ^= PolicyRevision.GetHashCode();
        if (UpdateAvailable) hash ^= UpdateAvailable.GetHashCode();
        if (ForceBackgroundInstall) hash ^= ForceBackgroundInstall.GetHashCode();
        if (DisableOldVersions) hash ^= DisableOldVersions.GetHashCode();
        if (Required) hash ^= Required.GetHashCode();
        if (FirstDetectedAtUnixMs != 0L) hash ^= FirstDetectedAtUnixMs.GetHashCode();
        if (LastCheckedAtUnixMs != 0L) hash ^= LastCheckedAtUnixMs.GetHashCode();
        if (Phase != 0) hash ^= Phase.GetHashCode();
        if (DownloadedBytes != 0UL) hash ^= DownloadedBytes.GetHashCode();
        if (TotalBytes != 0UL) hash ^= TotalBytes.GetHashCode();
        if (Error != 0) hash ^= Error.GetHashCode();
        if (Detail.Length != 0) hash ^= Detail.GetHashCode();
        if (JobId.Length != 0) hash ^= JobId.GetHashCode();
        if (RestartRequired) hash ^= RestartRequired.GetHashCode();
        if (HasInstallerMaintenanceSafe) hash ^= InstallerMaintenanceSafe.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() => Google.Protobuf.JsonFormatter.ToDiagnosticString(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) => output.WriteRawMessage(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output)
    {
        if (Revision != 0UL)
        {
            output.WriteRawTag(8);
            output.WriteUInt64(Revision);
        }
        if (CurrentVersion.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(CurrentVersion);
        }
        if (LatestVersion.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(LatestVersion);
        }
        if (PolicyRevision != 0UL)
        {
            output.WriteRawTag(32);
            output.WriteUInt64(PolicyRevision);
        }
        if (UpdateAvailable)
        {
            output.WriteRawTag(40);
            output.WriteBool(UpdateAvailable);
        }
        if (ForceBackgroundInstall)
        {
            output.WriteRawTag(48);
            output.WriteBool(ForceBackgroundInstall);
        }
        if (DisableOldVersions)
        {
            output.WriteRawTag(56);
            output.WriteBool(DisableOldVersions);
        }
        if (Required)
        {
            output.WriteRawTag(64);
            output.WriteBool(Required);
        }
        if (FirstDetectedAtUnixMs != 0L)
        {
            output.WriteRawTag(72);
            output.WriteInt64(FirstDetectedAtUnixMs);
        }
        if (LastCheckedAtUnixMs != 0L)
        {
            output.WriteRawTag(80);
            output.WriteInt64(LastCheckedAtUnixMs);
        }
        if (Phase != 0)
        {
            output.WriteRawTag(88);
            output.WriteEnum((int)Phase);
        }
        if (DownloadedBytes != 0UL)
        {
            output.WriteRawTag(96);
            output.WriteUInt64(DownloadedBytes);
        }
        if (TotalBytes != 0UL)
        {
            output.WriteRawTag(104);
            output.WriteUInt64(TotalBytes);
        }
        if (Error != 0)
        {
            output.WriteRawTag(112);
            output.WriteEnum((int)Error);
        }
        if (Detail.Length != 0)
        {
            output.WriteRawTag(122);
            output.WriteString(Detail);
        }
        if (JobId.Length != 0)
        {
            output.WriteRawTag(130, 1);
            output.WriteString(JobId);
        }
        if (RestartRequired)
        {
            output.WriteRawTag(136, 1);
            output.WriteBool(RestartRequired);
        }
        if (HasInstallerMaintenanceSafe)
        {
            output.WriteRawTag(144, 1);
            output.WriteBool(InstallerMaintenanceSafe);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (Revision != 0UL)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt64Size(Revision);
        }
        if (CurrentVersion.Length != 0)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(CurrentVersion);
        }
        if (LatestVersion.Length != 0)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(LatestVersion);
        }
        if (PolicyRevision != 0UL)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt64Size(PolicyRevision);
        }
        if (UpdateAvailable)
        {
            size += 1 + 1;
        }
        if (ForceBackgroundInstall)
        {
            size += 1 + 1;
        }
        if (DisableOldVersions)
        {
            size += 1 + 1;
        }
        if (Required)
        {
            size += 1 + 1;
        }
        if (FirstDetectedAtUnixMs != 0L)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(FirstDetectedAtUnixMs);
        }
        if (LastCheckedAtUnixMs != 0L)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(LastCheckedAtUnixMs);
        }
        if (Phase != 0)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int)Phase);
        }
        if (DownloadedBytes != 0UL)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt64Size(DownloadedBytes);
        }
        if (TotalBytes != 0UL)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt64Size(TotalBytes);
        }
        if (Error != 0)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int)Error);
        }
        if (Detail.Length != 0)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Detail);
        }
        if (JobId.Length != 0)
        {
            size += 2 + Google.Protobuf.CodedOutputStream.ComputeStringSize(JobId);
        }
        if (RestartRequired)
        {
            size += 2 + 1;
        }
        if (HasInstallerMaintenanceSafe)
        {
            size += 2 + 1;
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AppUpdateStatus other)
    {
        if (other == null)
        {
            return;
        }
        if (other.Revision != 0UL) Revision = other.Revision;
        if (other.CurrentVersion.Length != 0) CurrentVersion = other.CurrentVersion;
        if (other.LatestVersion.Length != 0) LatestVersion = other.LatestVersion;
        if (other.PolicyRevision != 0UL) PolicyRevision = other.PolicyRevision;
        if (other.UpdateAvailable) UpdateAvailable = other.UpdateAvailable;
        if (other.ForceBackgroundInstall) ForceBackgroundInstall = other.ForceBackgroundInstall;
        if (other.DisableOldVersions) DisableOldVersions = other.DisableOldVersions;
        if (other.Required) Required = other.Required;
        if (other.FirstDetectedAtUnixMs != 0L) FirstDetectedAtUnixMs = other.FirstDetectedAtUnixMs;
        if (other.LastCheckedAtUnixMs != 0L) LastCheckedAtUnixMs = other.LastCheckedAtUnixMs;
        if (other.Phase != 0) Phase = other.Phase;
        if (other.DownloadedBytes != 0UL) DownloadedBytes = other.DownloadedBytes;
        if (other.TotalBytes != 0UL) TotalBytes = other.TotalBytes;
        if (other.Error != 0) Error = other.Error;
        if (other.Detail.Length != 0) Detail = other.Detail;
        if (other.JobId.Length != 0) JobId = other.JobId;
        if (other.RestartRequired) RestartRequired = other.RestartRequired;
        if (other.HasInstallerMaintenanceSafe) InstallerMaintenanceSafe = other.InstallerMaintenanceSafe;
        _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) => input.ReadRawMessage(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                default:
                    _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                    Revision = input.ReadUInt64();
                    break;
                case 18:
                    CurrentVersion = input.ReadString();
                    break;
                case 26:
                    LatestVersion = input.ReadString();
                    break;
                case 32:
                    PolicyRevision = input.ReadUInt64();
                    break;
                case 40:
                    UpdateAvailable = input.ReadBool();
                    break;
                case 48:
                    ForceBackgroundInstall = input.ReadBool();
                    break;
                case 56:
                    DisableOldVersions = input.ReadBool();
                    break;
                case 64:
                    Required = input.ReadBool();
                    break;
                case 72:
                    FirstDetectedAtUnixMs = input.ReadInt64();
                    break;
                case 80:
                    LastCheckedAtUnixMs = input.ReadInt64();
                    break;
                case 88:
                    Phase = (AppUpdatePhase)input.ReadEnum();
                    break;
                case 96:
                    DownloadedBytes = input.ReadUInt64();
                    break;
                case 104:
                    TotalBytes = input.ReadUInt64();
                    break;
                case 112:
                    Error = (AppUpdateError)input.ReadEnum();
                    break;
                case 122:
                    Detail = input.ReadString();
                    break;
                case 130:
                    JobId = input.ReadString();
                    break;
                case 136:
                    RestartRequired = input.ReadBool();
                    break;
                case 144:
                    InstallerMaintenanceSafe = input.ReadBool();
                    break;
            }
        }
    }
}
