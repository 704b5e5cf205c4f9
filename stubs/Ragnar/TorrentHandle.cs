// Part of the Ragnar stand-in (see Session.cs): a torrent's status, measured from the bytes that
// stand under SavePath/name.
using System;
using System.IO;
using System.Linq;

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
