/// <summary>
/// Value type pairing a file path with its MsfsVersion string; copied on assignment.
/// </summary>
public struct SourceEntry
{
    public string FilePath { get; set; }
    public string MsfsVersion { get; set; }
}
