namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when a file could not be saved.
    /// </summary>
    [Serializable]
    public class LantavoSaveFileException : Exception
    {
        /// <summary>Initializes a new instance for the file and the cause.</summary>
        /// <param name="file">The file.</param>
        /// <param name="innerException">The cause.</param>
        public LantavoSaveFileException(string file, Exception innerException)
            : base(LantavoNewToolsPortable.InvariantFormat("The file {0} could not be saved.", file), innerException)
        {
            FileName = file;
        }

        /// <summary>Initializes a new instance from serialized data.</summary>
        protected LantavoSaveFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>Gets the file that could not be saved.</summary>
        public string FileName { get; }
    }
}
