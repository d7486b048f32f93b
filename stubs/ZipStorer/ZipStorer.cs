// Stand-in for ZipStorer, the zip reader that projects copy in as source and that can't be had here:
// only the members XapFile calls, reading the archive through System.IO.Compression.
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace System.IO
{
    public class ZipStorer : IDisposable
    {
        private readonly ZipArchive _archive;

        private ZipStorer(ZipArchive archive)
        {
            _archive = archive;
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            var stream = File.Open(filename, FileMode.Open, access, FileShare.Read);
            return new ZipStorer(new ZipArchive(stream, access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update));
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            return _archive.Entries.Select(entry => new ZipFileEntry { FilenameInZip = entry.FullName, Entry = entry }).ToList();
        }

        /// <summary>
        /// Writes the entry's uncompressed bytes into the stream and leaves the stream open.
        /// </summary>
        public bool ExtractFile(ZipFileEntry zfe, Stream stream)
        {
            using (var source = zfe.Entry.Open())
            {
                source.CopyTo(stream);
            }
            return true;
        }

        public void Dispose()
        {
            _archive.Dispose();
        }
    }

    public class ZipFileEntry
    {
        public string FilenameInZip { get; set; }

        internal ZipArchiveEntry Entry { get; set; }
    }
}
