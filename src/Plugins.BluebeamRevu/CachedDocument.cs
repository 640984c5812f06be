/// <summary>
/// Holds one entry read from reg.bk: folder, file name, last write time, revision, type and label.
/// The constructor sets every field once, and read-only properties expose them. The retriever uses
/// the folder, name and write time.
/// </summary>
internal class CachedDocument
{
    private readonly string _folder;
    private readonly string _fileName;
    private readonly DateTime _lastWriteUtc;
    private readonly int _revision;
    private readonly string _type;
    private readonly string _label;

    public CachedDocument(string folder, string fileName, DateTime lastWriteUtc, int revision, string type, string label)
    {
        _folder = folder;
        _fileName = fileName;
        _lastWriteUtc = lastWriteUtc;
        _revision = revision;
        _type = type;
        _label = label;
    }

    public string Folder => _folder;
    public string FileName => _fileName;
    public DateTime LastWriteUtc => _lastWriteUtc;
    public int Revision => _revision;
    public string Type => _type;
    public string Label => _label;
}
