// Stand-in for Ragnar, a libtorrent binding that no package registry serves. It has no peers and
// listens nowhere: a torrent's name and length come from its .torrent file, its content from its
// first web seed (BEP 19) over HTTP, and its status is measured from the bytes that stand under the
// save folder.
using System;
using System.IO;
using System.Net;

namespace Ragnar
{
    public class Session : IDisposable
    {
        public int ListenPortFrom { get; private set; }
        public int ListenPortTo { get; private set; }

        /// <summary>
        /// Only records the range: this stand-in listens nowhere.
        /// </summary>
        public void ListenOn(int from, int to)
        {
            ListenPortFrom = from;
            ListenPortTo = to;
        }

        /// <summary>
        /// Reads the .torrent at Url: a local path, a file: or an http: URL.
        /// </summary>
        public TorrentHandle AddTorrent(AddTorrentParams param)
        {
            byte[] data;
            Uri uri;
            if (Uri.TryCreate(param.Url, UriKind.Absolute, out uri) && !uri.IsFile)
            {
                using (var client = new WebClient())
                    data = client.DownloadData(uri);
            }
            else
            {
                data = File.ReadAllBytes(uri != null ? uri.LocalPath : param.Url);
            }
            return new TorrentHandle(param.SavePath, TorrentInfo.Parse(data));
        }

        public void Dispose()
        {
        }
    }

    public class AddTorrentParams
    {
        public string SavePath { get; set; }
        public string Url { get; set; }
    }
}
