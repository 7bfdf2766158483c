namespace De.Lantavo.Common.FileSystem
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// A list of files and folders (an XML file such as GraphicsEngineFiles.xml) that is packed into
    /// one archive; its header gives the version of the package.
    /// </summary>
    public class LantavoFileList
    {
        /// <summary>
        /// The header: the list's name and the version of what it lists.
        /// </summary>
        public LantavoHeader LantavoHeader { get; set; } = new LantavoHeader();

        /// <summary>
        /// The files and folders, relative to the folder they are packed from; a folder is packed with
        /// everything under it.
        /// </summary>
        [XmlArrayItem("Path")]
        public List<string> Paths { get; set; } = new List<string>();
    }
}
