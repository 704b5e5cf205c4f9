// Stand-in for VirtualBox, the hypervisor whose COM API the program drives. A host program is not
// rebuilt here: this is a plain stand-in that keeps the machines registered in this process, each
// with its settings file, and reports this computer's figures. It runs no virtual machine.
// On Windows it is registered for COM with regasm (see the README), so that the program's check
// by CLSID finds it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.Devices;

namespace VirtualBox
{
    [ComVisible(true)]
    [Guid("B1A7A4F2-47B9-4A1E-82B2-07CCD5323C3F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class VirtualBox : IVirtualBox
    {
        // One server per process, as VirtualBox has one per user: every instance sees the same
        // machines and the same event source.
        private static readonly List<IMachine> machines = new List<IMachine>();
        private static readonly EventSource eventSource = new EventSource();
        private static bool loaded;

        private static string MachineFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "VirtualBox VMs"); }
        }

        /// <summary>
        /// The first instance registers every settings file one folder deep under the machine folder.
        /// </summary>
        public VirtualBox()
        {
            lock (machines)
            {
                if (loaded)
                    return;
                loaded = true;
                if (!Directory.Exists(MachineFolder))
                    return;
                foreach (string folder in Directory.GetDirectories(MachineFolder))
                    foreach (string settingsFile in Directory.GetFiles(folder, "*.vbox"))
                        machines.Add(Machine.Load(this, settingsFile));
            }
        }

        public string Version { get { return "5.2.2"; } }
        public string APIVersion { get { return "5_2"; } }
        public IHost Host { get; } = new Host();
        public IEventSource EventSource { get { return eventSource; } }

        public IMachine[] Machines
        {
            get { lock (machines) return machines.ToArray(); }
        }

        /// <summary>
        /// An empty settingsFile puts the machine in its own folder under the user's
        /// "VirtualBox VMs".
        /// </summary>
        public IMachine CreateMachine(string settingsFile, string name, string[] groups, string osTypeId, string flags)
        {
            if (string.IsNullOrEmpty(settingsFile))
            {
                settingsFile = Path.Combine(MachineFolder, name, name + ".vbox");
            }
            return new Machine(this, name, osTypeId, settingsFile);
        }

        public void RegisterMachine(IMachine machine)
        {
            lock (machines)
            {
                if (machines.Contains(machine))
                    throw new InvalidOperationException(string.Format("Machine '{0}' is registered already.", machine.Name));
                machines.Add(machine);
            }
            eventSource.Fire(new MachineRegisteredEvent(machine.Id, 1));
        }

        internal void Unregister(IMachine machine)
        {
            lock (machines)
            {
                if (!machines.Remove(machine))
                    throw new InvalidOperationException(string.Format("Machine '{0}' is not registered.", machine.Name));
            }
            eventSource.Fire(new MachineRegisteredEvent(machine.Id, 0));
        }
    }

    internal class Host : IHost
    {
        private readonly ComputerInfo info = new ComputerInfo();

        public uint MemorySize { get { return (uint)(info.TotalPhysicalMemory / (1024 * 1024)); } }
        public uint MemoryAvailable { get { return (uint)(info.AvailablePhysicalMemory / (1024 * 1024)); } }
        public uint ProcessorCoreCount { get { return (uint)Environment.ProcessorCount; } }

        // .NET does not tell these; the stand-in offers both itself.
        public int Acceleration3DAvailable { get { return 1; } }
        public int GetProcessorFeature(ProcessorFeature feature) { return 1; }
    }

    /// <summary>
    /// Active listeners hear each event as it is fired.
    /// </summary>
    internal class EventSource : IEventSource
    {
        private readonly List<KeyValuePair<IEventListener, VBoxEventType[]>> listeners = new List<KeyValuePair<IEventListener, VBoxEventType[]>>();

        public void RegisterListener(IEventListener listener, VBoxEventType[] interesting, int active)
        {
            lock (listeners)
                listeners.Add(new KeyValuePair<IEventListener, VBoxEventType[]>(listener, interesting));
        }

        internal void Fire(IEvent e)
        {
            KeyValuePair<IEventListener, VBoxEventType[]>[] current;
            lock (listeners)
                current = listeners.ToArray();
            foreach (var listener in current)
            {
                if (Array.IndexOf(listener.Value, e.Type) >= 0)
                    listener.Key.HandleEvent(e);
            }
        }
    }

    internal class MachineRegisteredEvent : IMachineRegisteredEvent
    {
        public MachineRegisteredEvent(string machineId, int registered)
        {
            MachineId = machineId;
            Registered = registered;
        }

        public VBoxEventType Type { get { return VBoxEventType.VBoxEventType_OnMachineRegistered; } }
        public string MachineId { get; }
        public int Registered { get; }
    }

    /// <summary>
    /// Work that the stand-in does at once: every progress comes back complete with result 0.
    /// </summary>
    internal class Progress : IProgress
    {
        public Progress(string description)
        {
            Description = description;
        }

        public int Completed { get { return 1; } }
        public int ResultCode { get { return 0; } }
        public string Description { get; }
        public uint OperationCount { get { return 1; } }
        public uint Operation { get { return 0; } }
        public string OperationDescription { get { return Description; } }
        public void WaitForOperationCompletion(uint operation, int timeout) { }
    }

    public class Session
    {
        public IMachine Machine { get; internal set; }
        public IConsole Console { get; internal set; }

        public void UnlockMachine()
        {
            if (Machine == null)
                throw new InvalidOperationException("The session is not locked.");
            Machine = null;
            Console = null;
        }
    }
}
