// Stand-in for the print service client: a print file it fetches from the server.
namespace Lantavo.Stubs.PrintService
{
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>A print file the server sends: where it is saved, the stream while it comes and whether it was saved.</summary>
    internal sealed class Download
    {
        /// <summary>Initializes a download into a file.</summary>
        /// <param name="filePath">Where the file is saved.</param>
        public Download(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>Where the file is saved.</summary>
        public string FilePath { get; }

        /// <summary>The file while its packages come.</summary>
        public Stream Stream { get; set; }

        /// <summary>True when the file was saved, false when the server cancelled it.</summary>
        public TaskCompletionSource<bool> Done { get; } = new TaskCompletionSource<bool>();
    }
}
