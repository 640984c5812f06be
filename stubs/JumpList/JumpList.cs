// Stand-in for the JumpList package: loads an AutomaticDestinations jump list and reads the entries of its DestList stream.
using System.Text;
using JumpList.Automatic;
using OpenMcdf;

namespace JumpList
{
    public static class JumpList
    {
        public static AutomaticDestination LoadAutoJumplist(string path)
        {
            using var root = RootStorage.OpenRead(path);
            using var reader = new BinaryReader(root.OpenStream("DestList"));

            // header (32 bytes): version, number of entries, number of pinned entries, counters
            var version = reader.ReadInt32();
            var count = reader.ReadInt32();
            reader.ReadBytes(24);

            var entries = new List<AutoDestList>();
            for (var i = 0; i < count; i++)
            {
                // entry: checksum, four object ids, host name, entry number, access count (float, at 0x60), access time (at 0x64), pin status,
                // since version 2 more counters; then the path length in characters and the path in UTF-16
                var fixedPart = reader.ReadBytes(version > 1 ? 0x80 : 0x70);
                var lastModified = DateTimeOffset.FromFileTime(BitConverter.ToInt64(fixedPart, 0x64));
                var entryPath = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
                if (version > 1)
                    reader.ReadInt32();
                entries.Add(new AutoDestList { Path = entryPath, LastModified = lastModified });
            }

            return new AutomaticDestination(path, entries);
        }
    }
}

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile, List<AutoDestList> destListEntries)
        {
            SourceFile = sourceFile;
            AppId = new AppIdInfo { AppId = Path.GetFileNameWithoutExtension(sourceFile) };
            DestListEntries = destListEntries;
        }

        public string SourceFile { get; }
        public AppIdInfo AppId { get; }
        public List<AutoDestList> DestListEntries { get; }
    }

    public class AppIdInfo
    {
        public string AppId { get; init; }
    }

    public class AutoDestList
    {
        public string Path { get; init; }
        public DateTimeOffset LastModified { get; init; }
    }
}
