// Part of the VirtualBox stand-in (see VirtualBox.cs): a machine's record, kept in a settings file
// in the shape of a .vbox file, its snapshots and shared folders, and a guest that keeps the
// directories and files put into it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VirtualBox
{
    /// <summary>
    /// Keeps one machine's record in memory, writes its uuid, name, OS type and extra data to an
    /// XML settings file that Load reads back, and gives a locked Session a Console over one Guest
    /// per machine, which only tracks the paths put into it. No virtual machine ever runs, and
    /// every IProgress returned is already complete.
    /// </summary>
    internal class Machine : IMachine
    {
        private static readonly XNamespace ns = "http://www.virtualbox.org/";
        private readonly VirtualBox owner;
        private readonly Dictionary<string, string> extraData = new Dictionary<string, string>();
        private readonly List<ISharedFolder> sharedFolders = new List<ISharedFolder>();
        private readonly List<ISnapshot> snapshots = new List<ISnapshot>();
        private readonly Guest guest = new Guest();

        public Machine(VirtualBox owner, string name, string osTypeId, string settingsFilePath, string id = null)
        {
            this.owner = owner;
            Name = name;
            OSTypeId = osTypeId;
            SettingsFilePath = settingsFilePath;
            Id = id ?? Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Reads back what SaveSettings writes: the uuid, name, OS type and extra data.
        /// </summary>
        internal static Machine Load(VirtualBox owner, string settingsFile)
        {
            XElement element = XDocument.Load(settingsFile).Root.Element(ns + "Machine");
            var machine = new Machine(owner, (string)element.Attribute("name"), (string)element.Attribute("OSType"),
                settingsFile, Guid.Parse((string)element.Attribute("uuid")).ToString());
            foreach (XElement item in element.Elements(ns + "ExtraData").Elements(ns + "ExtraDataItem"))
                machine.extraData[(string)item.Attribute("name")] = (string)item.Attribute("value");
            return machine;
        }

        public string Name { get; }
        public string Id { get; }
        public string OSTypeId { get; private set; }
        public string SettingsFilePath { get; }
        public ClipboardMode ClipboardMode { get; set; }
        public DnDMode DnDMode { get; set; }
        public uint SnapshotCount { get { return (uint)snapshots.Count; } }
        public ISnapshot CurrentSnapshot { get { return snapshots.LastOrDefault(); } }
        public ISharedFolder[] SharedFolders { get { return sharedFolders.ToArray(); } }

        /// <summary>
        /// A key that was never set gives an empty string.
        /// </summary>
        public string GetExtraData(string key)
        {
            string value;
            return extraData.TryGetValue(key, out value) ? value : string.Empty;
        }

        /// <summary>
        /// An empty value removes the key.
        /// </summary>
        public void SetExtraData(string key, string value)
        {
            if (string.IsNullOrEmpty(value))
                extraData.Remove(key);
            else
                extraData[key] = value;
        }

        public void SaveSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
            new XDocument(new XElement(ns + "VirtualBox",
                new XElement(ns + "Machine", new XAttribute("uuid", "{" + Id + "}"), new XAttribute("name", Name), new XAttribute("OSType", OSTypeId),
                    new XElement(ns + "ExtraData", extraData.Select(item =>
                        new XElement(ns + "ExtraDataItem", new XAttribute("name", item.Key), new XAttribute("value", item.Value)))))))
                .Save(SettingsFilePath);
        }

        public void LockMachine(Session session, LockType lockType)
        {
            session.Machine = this;
            session.Console = new Console(guest);
        }

        /// <summary>
        /// The id handed out is a fresh GUID kept nowhere, and the name and description are
        /// dropped; in VirtualBox the id names the new snapshot.
        /// </summary>
        public IProgress TakeSnapshot(string name, string description, int pause, out string id)
        {
            var snapshot = new Snapshot(this);
            snapshots.Add(snapshot);
            id = Guid.NewGuid().ToString();
            return new Progress(string.Format("Snapshot '{0}' taken", name));
        }

        /// <summary>
        /// The target takes the source's OS type and extra data.
        /// </summary>
        public IProgress CloneTo(IMachine target, CloneMode mode, CloneOptions[] options)
        {
            var to = (Machine)target;
            to.OSTypeId = OSTypeId;
            foreach (var item in extraData)
                to.extraData[item.Key] = item.Value;
            return new Progress(string.Format("'{0}' cloned to '{1}'", Name, target.Name));
        }

        /// <summary>
        /// Only locks the session to this machine and returns, where VirtualBox starts a VM process
        /// of the given type.
        /// </summary>
        public IProgress LaunchVMProcess(Session session, string type, string environment)
        {
            LockMachine(session, LockType.LockType_Write);
            return new Progress(string.Format("'{0}' started ({1})", Name, type));
        }

        public IMedium[] Unregister(CleanupMode cleanupMode)
        {
            owner.Unregister(this);
            return new IMedium[0];
        }

        public void CreateSharedFolder(string name, string hostPath, int writable, int automount)
        {
            if (sharedFolders.Any(f => f.Name == name))
                throw new InvalidOperationException(string.Format("Shared folder '{0}' exists already.", name));
            sharedFolders.Add(new SharedFolder(name));
        }

        public void RemoveSharedFolder(string name)
        {
            if (sharedFolders.RemoveAll(f => f.Name == name) == 0)
                throw new InvalidOperationException(string.Format("No shared folder '{0}'.", name));
        }
    }

    /// <summary>
    /// The machine is shown only through the interface, so that serializing a machine does not
    /// loop back to it, as with VirtualBox's own COM objects.
    /// </summary>
    internal class Snapshot : ISnapshot
    {
        private readonly IMachine machine;

        public Snapshot(IMachine machine)
        {
            this.machine = machine;
        }

        IMachine ISnapshot.Machine { get { return machine; } }
    }

    internal class SharedFolder : ISharedFolder
    {
        public SharedFolder(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    internal class Console : IConsole
    {
        public Console(IGuest guest)
        {
            Guest = guest;
        }

        public IGuest Guest { get; }
    }

    /// <summary>
    /// The guest's file system as two sets of paths; it is at the desktop run level at once.
    /// </summary>
    internal class Guest : IGuest, IGuestSession
    {
        private readonly HashSet<string> directories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public IGuestSession CreateSession(string user, string password, string domain, string sessionName)
        {
            return this;
        }

        /// <summary>
        /// Reports 1 for every run level at once, where VirtualBox reports whether the Guest
        /// Additions have reached that level.
        /// </summary>
        public int GetAdditionsStatus(AdditionsRunLevelType level)
        {
            return 1;
        }

        public GuestSessionWaitResult WaitFor(uint waitFor, uint timeoutMS)
        {
            return GuestSessionWaitResult.GuestSessionWaitResult_Start;
        }

        /// <summary>
        /// Runs nothing: a path that a copy added gives a process that always reports Started, and
        /// the arguments are ignored.
        /// </summary>
        public IGuestProcess ProcessCreate(string executable, string[] arguments, string[] environmentChanges, ProcessCreateFlag[] flags, uint timeoutMS)
        {
            if (!files.Contains(executable))
                throw new FileNotFoundException(string.Format("'{0}' not found on the guest.", executable));
            return new GuestProcess();
        }

        /// <summary>
        /// A destination that is a directory gets the file under its own name.
        /// </summary>
        public IProgress FileCopyToGuest(string source, string destination, FileCopyFlag[] flags)
        {
            if (directories.Contains(destination))
                destination = destination.TrimEnd('\\') + "\\" + Path.GetFileName(source);
            files.Add(destination);
            return new Progress(string.Format("'{0}' copied to '{1}'", source, destination));
        }

        public IProgress FileCopy(string source, string destination, FileCopyFlag[] flags)
        {
            if (!files.Contains(source))
                throw new FileNotFoundException(string.Format("'{0}' not found on the guest.", source));
            return FileCopyToGuest(source, destination, flags);
        }

        /// <summary>
        /// The parents are always made, as with DirectoryCreateFlag_Parents.
        /// </summary>
        public void DirectoryCreate(string path, uint mode, DirectoryCreateFlag[] flags)
        {
            for (string dir = path.TrimEnd('\\'); !string.IsNullOrEmpty(dir); dir = Parent(dir))
                directories.Add(dir);
        }

        public void DirectoryRemove(string path)
        {
            if (!directories.Remove(path.TrimEnd('\\')))
                throw new DirectoryNotFoundException(string.Format("'{0}' not found on the guest.", path));
        }

        public void FsObjRemove(string path)
        {
            if (!files.Remove(path))
                throw new FileNotFoundException(string.Format("'{0}' not found on the guest.", path));
        }

        public int FileExists(string path, int followSymlinks)
        {
            return files.Contains(path) ? 1 : 0;
        }

        private static string Parent(string path)
        {
            int separator = path.LastIndexOf('\\');
            return separator > 0 ? path.Substring(0, separator) : null;
        }
    }

    internal class GuestProcess : IGuestProcess
    {
        public ProcessStatus Status { get { return ProcessStatus.ProcessStatus_Started; } }

        public ProcessWaitResult WaitFor(uint waitFor, uint timeoutMS)
        {
            return (ProcessWaitResult)waitFor;
        }
    }
}
