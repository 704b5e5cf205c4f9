using System.IO;
using System.Xml.Serialization;

namespace MachineManager.Manager.Config
{
    /// <summary>
    /// The user's settings, kept as XML; a missing file gives the defaults.
    /// </summary>
    public class Config
    {
        public bool RememberMe;
        public string Username = string.Empty;
        public WindowConfig loginWindow = new WindowConfig();
        public WindowConfig mainWindow = new WindowConfig();
        /// <summary>
        /// The address of the file server whose share MainWindow mounts as K:.
        /// </summary>
        public string ShareAddress = "203.0.113.10";

        public static Config Load(string path)
        {
            if (!File.Exists(path))
                return new Config();
            using (var stream = File.OpenRead(path))
                return (Config)new XmlSerializer(typeof(Config)).Deserialize(stream);
        }

        public void Save(string path)
        {
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(Config)).Serialize(stream, this);
        }
    }
}
