/*
 * Parses a reg.bk stream: a header holding an entry count, then that many entries, each preceded
 * by fields that are read and discarded.
 */
using System.IO;
internal static class DocumentReader
{
    public static CachedDocument[] ReadDocuments(BinaryReader reader)
    {
        reader.ReadInt64();
        // Read as unsigned and cast to int; Range(1, count) runs the selector once per entry.
        var count = reader.ReadUInt32();
        reader.ReadUInt32();
        // ToArray forces the lazy Select to read every entry in order while the caller's reader is
        // still open.
        return Enumerable
            .Range(1, (int)count)
            .Select(_ =>
            {
                reader.ReadInt64();
                reader.ReadBoolean();
                var bkFile = ReadOneBkFile(reader);

                return bkFile;
            })
            .ToArray();
    }

    private static CachedDocument ReadOneBkFile(BinaryReader bkFileReader)
    {
        var path = bkFileReader.ReadString(); //Folder path
        var fileName = bkFileReader.ReadString(); //File name
        // The raw 64-bit value is taken as ticks, giving a DateTime of unspecified kind.
        var modifiedTime = new DateTime(bkFileReader.ReadInt64()); //File modified time
        var revision = bkFileReader.ReadInt32();
        var type = bkFileReader.ReadString();
        var label = bkFileReader.ReadString().Trim();
        return new CachedDocument(path, fileName, modifiedTime, revision, type, label);
    }
}
