namespace De.Lantavo.Server
{
    /// <summary>
    /// Owns the server folder that holds job files under their pool names.
    /// </summary>
    public interface ILantavoFilePoolManager
    {
        /// <summary>
        /// Call before any path combining or cleanup.
        /// </summary>
        void Initialize();
        /// <summary>
        /// Turns a name relative to the pool into a full path inside the pool folder.
        /// </summary>
        string CombinePathWithFileName(string fileNamePath);

        /// <summary>
        /// Finds files in filepool which are only represented by file detail entities
        /// (files from the archive) and/or files without job file association.
        /// Will delete all files found accordingly.
        /// </summary>
        void RemoveOrphanedFiles();
    }
}
