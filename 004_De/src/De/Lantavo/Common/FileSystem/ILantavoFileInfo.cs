namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// A file of the local file system.
    /// </summary>
    public interface ILantavoFileInfo : ILantavoFileInfoBasic
    {
        /// <summary>
        /// The size of the file in bytes; 0 when it does not exist.
        /// </summary>
        long Size { get; }
    }
}
