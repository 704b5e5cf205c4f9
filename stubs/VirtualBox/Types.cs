// Part of the VirtualBox stand-in (see VirtualBox.cs): the interfaces and enum values that the
// program calls.
using System;

namespace VirtualBox
{
    /// <summary>
    /// Declares only the interfaces, members and enum values that the program calls, as plain C#
    /// types rather than VirtualBox's COM type library.
    /// </summary>
    public enum ProcessorFeature { ProcessorFeature_HWVirtEx }
    public enum LockType { LockType_Write }
    public enum CloneMode { CloneMode_MachineState }
    public enum CloneOptions { CloneOptions_Link }
    public enum CleanupMode { CleanupMode_Full }
    /// <summary>
    /// Each enum lists only the members in use, so numbers after a left-out member differ from
    /// VirtualBox's: here ClipboardMode_Bidirectional is 1, while VirtualBox puts its two one-way
    /// modes before it.
    /// </summary>
    public enum ClipboardMode { ClipboardMode_Disabled, ClipboardMode_Bidirectional }
    public enum DnDMode { DnDMode_Disabled, DnDMode_Bidirectional }
    public enum AdditionsRunLevelType { AdditionsRunLevelType_None, AdditionsRunLevelType_Desktop }
    public enum GuestSessionWaitForFlag { GuestSessionWaitForFlag_Start = 1 }
    public enum GuestSessionWaitResult { GuestSessionWaitResult_Start = 1 }
    public enum ProcessCreateFlag { ProcessCreateFlag_Profile }
    public enum ProcessWaitForFlag { ProcessWaitForFlag_Start = 1, ProcessWaitForFlag_Terminate = 2 }
    public enum ProcessWaitResult { ProcessWaitResult_Start = 1, ProcessWaitResult_Terminate = 2 }
    public enum ProcessStatus { ProcessStatus_Started }
    /// <summary>
    /// Has no members, so no flag can be passed, while VirtualBox defines several copy flags here.
    /// </summary>
    public enum FileCopyFlag { }
    public enum DirectoryCreateFlag { DirectoryCreateFlag_Parents }
    public enum VBoxEventType { VBoxEventType_OnExtraDataChanged, VBoxEventType_OnMachineRegistered }

    public interface IVirtualBox
    {
        string Version { get; }
        string APIVersion { get; }
        IHost Host { get; }
        IMachine[] Machines { get; }
        IEventSource EventSource { get; }
        IMachine CreateMachine(string settingsFile, string name, string[] groups, string osTypeId, string flags);
        void RegisterMachine(IMachine machine);
    }

    public interface IHost
    {
        uint MemorySize { get; }
        uint MemoryAvailable { get; }
        uint ProcessorCoreCount { get; }
        int Acceleration3DAvailable { get; }
        int GetProcessorFeature(ProcessorFeature feature);
    }

    public interface IMachine
    {
        string Name { get; }
        string Id { get; }
        string OSTypeId { get; }
        string SettingsFilePath { get; }
        uint SnapshotCount { get; }
        ISnapshot CurrentSnapshot { get; }
        ISharedFolder[] SharedFolders { get; }
        ClipboardMode ClipboardMode { get; set; }
        DnDMode DnDMode { get; set; }
        string GetExtraData(string key);
        void SetExtraData(string key, string value);
        void SaveSettings();
        void LockMachine(Session session, LockType lockType);
        IProgress TakeSnapshot(string name, string description, int pause, out string id);
        IProgress CloneTo(IMachine target, CloneMode mode, CloneOptions[] options);
        IProgress LaunchVMProcess(Session session, string type, string environment);
        IMedium[] Unregister(CleanupMode cleanupMode);
        void CreateSharedFolder(string name, string hostPath, int writable, int automount);
        void RemoveSharedFolder(string name);
    }

    public interface IMedium { }

    public interface ISnapshot
    {
        IMachine Machine { get; }
    }

    public interface ISharedFolder
    {
        string Name { get; }
    }

    public interface IProgress
    {
        int Completed { get; }
        int ResultCode { get; }
        string Description { get; }
        uint OperationCount { get; }
        uint Operation { get; }
        string OperationDescription { get; }
        void WaitForOperationCompletion(uint operation, int timeout);
    }

    public interface IConsole
    {
        IGuest Guest { get; }
    }

    public interface IGuest
    {
        IGuestSession CreateSession(string user, string password, string domain, string sessionName);
        int GetAdditionsStatus(AdditionsRunLevelType level);
    }

    public interface IGuestSession
    {
        GuestSessionWaitResult WaitFor(uint waitFor, uint timeoutMS);
        IGuestProcess ProcessCreate(string executable, string[] arguments, string[] environmentChanges, ProcessCreateFlag[] flags, uint timeoutMS);
        IProgress FileCopyToGuest(string source, string destination, FileCopyFlag[] flags);
        IProgress FileCopy(string source, string destination, FileCopyFlag[] flags);
        void DirectoryCreate(string path, uint mode, DirectoryCreateFlag[] flags);
        void DirectoryRemove(string path);
        void FsObjRemove(string path);
        int FileExists(string path, int followSymlinks);
    }

    public interface IGuestProcess
    {
        ProcessStatus Status { get; }
        ProcessWaitResult WaitFor(uint waitFor, uint timeoutMS);
    }

    public interface IEvent
    {
        VBoxEventType Type { get; }
    }

    public interface IExtraDataChangedEvent : IEvent
    {
        string Key { get; }
        string Value { get; }
    }

    public interface IMachineRegisteredEvent : IEvent
    {
        string MachineId { get; }
        int Registered { get; }
    }

    public interface IEventListener
    {
        void HandleEvent(IEvent aEvent);
    }

    public interface IEventSource
    {
        void RegisterListener(IEventListener listener, VBoxEventType[] interesting, int active);
    }
}
