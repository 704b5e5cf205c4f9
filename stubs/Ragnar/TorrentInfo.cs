// Part of the Ragnar stand-in (see Session.cs): the name, total length and file paths from a .torrent
// file's bencoded info dictionary, and its first web seed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ragnar
{
    internal class TorrentInfo
    {
        public string Name;
        public long Length;
        public string WebSeed;
        /// <summary>
        /// A multi-file torrent's paths, their parts joined by '/'; empty for a single file.
        /// </summary>
        public List<string> Files = new List<string>();

        public static TorrentInfo Parse(byte[] data)
        {
            int position = 0;
            var torrent = (Dictionary<string, object>)Read(data, ref position);
            var info = (Dictionary<string, object>)torrent["info"];
            var result = new TorrentInfo { Name = Encoding.UTF8.GetString((byte[])info["name"]) };
            object files;
            if (info.TryGetValue("files", out files))
            {
                foreach (Dictionary<string, object> file in (List<object>)files)
                {
                    result.Length += (long)file["length"];
                    result.Files.Add(string.Join("/", ((List<object>)file["path"]).Select(part => Encoding.UTF8.GetString((byte[])part))));
                }
            }
            else
            {
                result.Length = (long)info["length"];
            }
            // BEP 19: url-list is one string or a list of strings.
            object seeds;
            if (torrent.TryGetValue("url-list", out seeds))
            {
                var seed = seeds as byte[] ?? ((List<object>)seeds).OfType<byte[]>().FirstOrDefault();
                if (seed != null && seed.Length > 0)
                    result.WebSeed = Encoding.UTF8.GetString(seed);
            }
            return result;
        }

        /// <summary>
        /// One bencoded value: integers as long, strings as bytes, lists and dictionaries.
        /// </summary>
        private static object Read(byte[] data, ref int position)
        {
            switch ((char)data[position])
            {
                case 'i':
                    int end = Array.IndexOf(data, (byte)'e', position);
                    long number = long.Parse(Encoding.ASCII.GetString(data, position + 1, end - position - 1));
                    position = end + 1;
                    return number;
                case 'l':
                    var list = new List<object>();
                    for (position++; data[position] != 'e';)
                        list.Add(Read(data, ref position));
                    position++;
                    return list;
                case 'd':
                    var dictionary = new Dictionary<string, object>();
                    for (position++; data[position] != 'e';)
                    {
                        string key = Encoding.UTF8.GetString((byte[])Read(data, ref position));
                        dictionary[key] = Read(data, ref position);
                    }
                    position++;
                    return dictionary;
                default:
                    int colon = Array.IndexOf(data, (byte)':', position);
                    int length = int.Parse(Encoding.ASCII.GetString(data, position, colon - position));
                    var bytes = new byte[length];
                    Array.Copy(data, colon + 1, bytes, 0, length);
                    position = colon + 1 + length;
                    return bytes;
            }
        }
    }
}
