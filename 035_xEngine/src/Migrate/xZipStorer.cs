using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace xZipStorer
{
    /// <summary>
    /// Reads a zip file: its entries and the extraction of one entry to a file.
    /// </summary>
    public class ZipStorer
    {
        public struct ZipFileEntry
        {
            public string FilenameInZip;
            public long FileSize;
        }

        private ZipArchive m_Archive;

        public static ZipStorer Open(string filename_, FileAccess access_)
        {
            var mode = access_ == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update;
            return new ZipStorer { m_Archive = new ZipArchive(new FileStream(filename_, FileMode.Open, access_), mode) };
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            var entries = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry entry in m_Archive.Entries)
            {
                entries.Add(new ZipFileEntry { FilenameInZip = entry.FullName, FileSize = entry.Length });
            }
            return entries;
        }

        /// <summary>
        /// Writes the entry to filename_, creating its folder; false when the entry is not in the zip.
        /// </summary>
        public bool ExtractFile(ZipFileEntry entry_, string filename_)
        {
            ZipArchiveEntry entry = m_Archive.GetEntry(entry_.FilenameInZip);
            if (entry == null)
            {
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename_)));
            entry.ExtractToFile(filename_, true);
            return true;
        }

        public void Close()
        {
            m_Archive.Dispose();
        }
    }
}
