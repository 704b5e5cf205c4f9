// Part of the Ragnar stand-in (see Session.cs): the name and total length from a .torrent file's
// bencoded info dictionary.
using System;
using System.Collections.Generic;
using System.Text;

namespace Ragnar
{
    internal class TorrentInfo
    {
        public string Name;
        public long Length;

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
                    result.Length += (long)file["length"];
            }
            else
            {
                result.Length = (long)info["length"];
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
