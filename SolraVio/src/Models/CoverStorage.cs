using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SolraVio.Models
{
    /// <summary>
    /// Keeps album covers by album and artist name (ignoring case). In Files mode every cover is a
    /// PNG file in the bound folder. In Memory mode covers are also kept in memory, within the
    /// memory quota: the covers least recently stored or read are dropped from memory first, and
    /// read back from the folder when asked for again.
    /// </summary>
    public class CoverStorage
    {
        /// <summary>
        /// Where the covers are kept.
        /// </summary>
        public enum CoverStorageMode
        {
            Files,
            Memory
        }

        private readonly object _sync = new object();
        private readonly CoverStorageMode _mode;
        private readonly long _memoryQuota;
        private readonly LinkedList<KeyValuePair<string, Bitmap>> _memory = new LinkedList<KeyValuePair<string, Bitmap>>();
        private long _memoryUsed;
        private string _folderPath;

        /// <summary>
        /// The memory quota, in bytes, counts four bytes a pixel; it is used in Memory mode only.
        /// </summary>
        public CoverStorage(CoverStorageMode mode, int memoryQuota = 0)
        {
            _mode = mode;
            _memoryQuota = memoryQuota;
        }

        /// <summary>
        /// Sets the folder of the cover files, creating it when missing.
        /// </summary>
        public void BindToFolder(string folderPath)
        {
            Directory.CreateDirectory(folderPath);
            lock (_sync)
            {
                _folderPath = folderPath;
            }
        }

        /// <summary>
        /// The stored cover of the album; null when none is stored.
        /// </summary>
        public Bitmap GetCover(string albumName, string artistName)
        {
            string key = GetKey(albumName, artistName);
            lock (_sync)
            {
                for (var node = _memory.First; node != null; node = node.Next)
                {
                    if (node.Value.Key == key)
                    {
                        _memory.Remove(node);
                        _memory.AddFirst(node);
                        return node.Value.Value;
                    }
                }

                string file = GetFilePath(key);
                if (file == null || !File.Exists(file))
                {
                    return null;
                }

                Bitmap cover;
                try
                {
                    using (var stream = new MemoryStream(File.ReadAllBytes(file)))
                    using (var image = Image.FromStream(stream))
                    {
                        cover = new Bitmap(image);
                    }
                }
                catch (Exception)
                {
                    // A damaged file counts as no cover; it is replaced when the cover comes again.
                    return null;
                }

                KeepInMemory(key, cover);
                return cover;
            }
        }

        /// <summary>
        /// Stores the cover of the album, replacing the one stored before.
        /// </summary>
        public void AddCover(string albumName, string artistName, Bitmap cover)
        {
            string key = GetKey(albumName, artistName);
            lock (_sync)
            {
                string file = GetFilePath(key);
                if (file != null)
                {
                    cover.Save(file, ImageFormat.Png);
                }
                KeepInMemory(key, cover);
            }
        }

        /// <summary>
        /// Puts the cover at the head of the memory list and drops the oldest ones beyond the
        /// quota. A cover larger than the whole quota is not kept.
        /// </summary>
        private void KeepInMemory(string key, Bitmap cover)
        {
            if (_mode != CoverStorageMode.Memory)
            {
                return;
            }

            for (var node = _memory.First; node != null; node = node.Next)
            {
                if (node.Value.Key == key)
                {
                    _memoryUsed -= GetSize(node.Value.Value);
                    _memory.Remove(node);
                    break;
                }
            }

            _memory.AddFirst(new KeyValuePair<string, Bitmap>(key, cover));
            _memoryUsed += GetSize(cover);

            while (_memoryUsed > _memoryQuota)
            {
                _memoryUsed -= GetSize(_memory.Last.Value.Value);
                _memory.RemoveLast();
            }
        }

        private static long GetSize(Bitmap cover)
        {
            return (long)cover.Width * cover.Height * 4;
        }

        private static string GetKey(string albumName, string artistName)
        {
            return ((artistName ?? string.Empty) + "\n" + (albumName ?? string.Empty)).ToLowerInvariant();
        }

        /// <summary>
        /// The cover's file: a hash of the key, so any name makes a valid file name. Null while
        /// no folder is bound.
        /// </summary>
        private string GetFilePath(string key)
        {
            if (_folderPath == null)
            {
                return null;
            }

            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                return Path.Combine(_folderPath, BitConverter.ToString(hash).Replace("-", string.Empty) + ".png");
            }
        }
    }
}
