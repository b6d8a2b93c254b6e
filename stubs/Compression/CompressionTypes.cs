// Stand-in for the outside therapy-data library's CompressionTypes: a small working replacement written for this project.
namespace Compression
{
    /// <summary>How stored therapy data is compressed.</summary>
    public enum CompressionTypes
    {
        None,
        GZip
    }
}
