// Part of the Ragnar stand-in (see Session.cs): a torrent's content, fetched from its web seed, and
// its status, measured from the bytes that stand under SavePath/name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Ragnar
{
    public enum TorrentState
    {
        Downloading,
        Seeding
    }

    public class TorrentHandle
    {
        private readonly string savePath;
        private readonly TorrentInfo info;
        private long lastBytes;
        private DateTime lastQuery = DateTime.Now;

        internal TorrentHandle(string savePath, TorrentInfo info)
        {
            this.savePath = savePath;
            this.info = info;
            lastBytes = BytesPresent();
            if (info.WebSeed != null)
                Task.Run(() => FetchFromWebSeed());
        }

        /// <summary>
        /// A single file comes from the seed itself, or from seed + name when the seed ends in '/';
        /// each file of a multi-file torrent from seed + name + '/' + its path. A seed that fails
        /// leaves the torrent downloading, as one with no peers.
        /// </summary>
        private void FetchFromWebSeed()
        {
            var sources = new Dictionary<string, string>();
            if (info.Files.Count == 0)
                sources[info.WebSeed.EndsWith("/") ? info.WebSeed + info.Name : info.WebSeed] = info.Name;
            foreach (string file in info.Files)
                sources[info.WebSeed + info.Name + "/" + file] = info.Name + "/" + file;
            using (var client = new WebClient())
            {
                foreach (var source in sources)
                {
                    string target = Path.Combine(savePath, source.Value);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    client.DownloadFile(source.Key, target);
                }
            }
        }

        public TorrentStatus QueryStatus()
        {
            long bytes = BytesPresent();
            DateTime now = DateTime.Now;
            double seconds = (now - lastQuery).TotalSeconds;
            int rate = seconds > 0 ? (int)(Math.Max(0, bytes - lastBytes) / seconds) : 0;
            lastBytes = bytes;
            lastQuery = now;

            bool complete = bytes >= info.Length;
            return new TorrentStatus
            {
                Name = info.Name,
                HasMetadata = true,
                Paused = false,
                State = complete ? TorrentState.Seeding : TorrentState.Downloading,
                IsSeeding = complete,
                DownloadRate = rate,
                Progress = info.Length > 0 ? (float)Math.Min(bytes, info.Length) / info.Length : 1f
            };
        }

        private long BytesPresent()
        {
            string path = Path.Combine(savePath, info.Name);
            if (File.Exists(path))
                return new FileInfo(path).Length;
            if (Directory.Exists(path))
                return Directory.GetFiles(path, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            return 0;
        }
    }

    public class TorrentStatus : IDisposable
    {
        public string Name { get; internal set; }
        public bool HasMetadata { get; internal set; }
        public bool Paused { get; internal set; }
        public TorrentState State { get; internal set; }
        public bool IsSeeding { get; internal set; }
        public int DownloadRate { get; internal set; }
        public float Progress { get; internal set; }

        public void Dispose()
        {
        }
    }
}
