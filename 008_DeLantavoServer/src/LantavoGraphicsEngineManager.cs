/*
 * Builds and hands out a zip archive of the graphics engine files to clients, one archive per
 * engine version. The version string is read from GraphicsEngineFiles.xml in the application base
 * directory and folded into the archive file name in the server data directory. Initialize removes
 * archives of other versions. InitiateGraphicsEngineUpload creates the current archive under a
 * lock the first time it is asked for, then passes it to the file transfer manager for the
 * requesting client.
 */
namespace De.Lantavo.Server {
    using De.Lantavo.Common;
    using System.Xml.Serialization;

    #region Using Directives

    using De.Lantavo.Common.FileSystem;

    using Ninject;

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;

    #endregion

    public class LantavoGraphicsEngineManager: ILantavoGraphicsEngineManager {
      #region Construction

      [Inject]
      public LantavoGraphicsEngineManager(ILantavoFileTransferManager fileTransferManager, ILantavoSettingManager settingManager) {
        _fileTransferManager = fileTransferManager ?? throw new ArgumentNullException(nameof(fileTransferManager));
        _settingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
      }

      #endregion Construction

      #region ILantavoGraphicsEngineManager Members

      public void InitiateGraphicsEngineUpload(Guid clientId, Guid? customId) {
        // Dots in the version become underscores, so version 2.1.0 yields GraphicsEngine2_1_0.zip;
        // the same naming is used during cleanup to recognise the current archive.
        string graphicsEngineArchiveFilePath = string.Format(CultureInfo.InvariantCulture, _graphicsEngineArchiveFileName, RetrieveGraphicsEngineVersion().Replace(".", "_"));
        graphicsEngineArchiveFilePath = Path.Combine(_settingManager.ServerDataDirectory, graphicsEngineArchiveFilePath);
        ILantavoFileInfo graphicsEngineArchive = null;

        // The lock keeps two concurrent requests from both seeing the file as missing and building
        // the same archive at once; later callers find the existing file and reuse it.
        lock (_multipleArchiveCreationLock) {
          if (!File.Exists(graphicsEngineArchiveFilePath)) {
            PrepareGraphicsEnginePackage(graphicsEngineArchiveFilePath);
          }

          graphicsEngineArchive = new LantavoFileInfo(graphicsEngineArchiveFilePath);

          // An empty archive is only traced; the transfer is still started with it.
          if (graphicsEngineArchive.Size == 0) {
            LantavoTracer.TraceError("Graphics file package {0} not created.", graphicsEngineArchiveFilePath);
          }
        }

        _fileTransferManager.InitiateFileInteraction(clientId, customId, LantavoInteractionCategory.GraphicsEngine, graphicsEngineArchive, null, null);
      }

      public string RetrieveGraphicsEngineVersion() {
        return RetrieveGraphicsEngineVersion(string.Empty);
      }
      /// <summary>
      /// Reads the version from the runtime file list; only a SerializationException is caught,
      /// traced and turned into the fallback, while other failures propagate to the caller.
      /// </summary>
      public static string RetrieveGraphicsEngineVersion(string fallback) {
        try {
          string graphicsEngineFilesRuntimeXmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GraphicsEngineFiles.xml");
          return LantavoXmlManager.XmlToEntity<LantavoFileList>(graphicsEngineFilesRuntimeXmlPath, new XmlSerializer(typeof(LantavoFileList))).LantavoHeader.XmlFile.Version;
        } catch (SerializationException se) {
          LantavoTracer.TraceException(se);
          return fallback;
        }
      }

      #endregion ILantavoGraphicsEngineManager Members

      #region Methods

      public void Initialize() {
        CleanupGraphicsEnginePackages();
      }

      /// <summary>
      /// Packs the files listed in GraphicsEngineFiles.xml, resolved against the application base
      /// directory, into the target archive.
      /// </summary>
      private static void PrepareGraphicsEnginePackage(string targetFileName) {
        string sourceDirectory = AppDomain.CurrentDomain.BaseDirectory;
        string fileList = Path.Combine(sourceDirectory, "GraphicsEngineFiles.xml");

        LantavoFileListHelper.CreateArchiveFromFileListXml(targetFileName, fileList, sourceDirectory, false);
      }

      /// <summary>
      /// Deletes archives with different versions.
      /// </summary>
      private void CleanupGraphicsEnginePackages() {
        // Names are compared in upper case, so a file that differs from the current archive name
        // only in letter case is kept.
        string graphicsEngineArchiveFileNameForCurrentVersion = string.Format(CultureInfo.InvariantCulture, _graphicsEngineArchiveFileName, RetrieveGraphicsEngineVersion().Replace(".", "_")).ToUpperInvariant();
        // Filling the placeholder with * gives the pattern GraphicsEngine*.zip, which matches
        // archives of any version.
        string searchPattern = string.Format(CultureInfo.InvariantCulture, _graphicsEngineArchiveFileName, "*");
        List<string> graphicsEnginePackages = new List<string>();

        try {
          graphicsEnginePackages.AddRange(Directory.EnumerateFiles(_settingManager.ServerDataDirectory, searchPattern));
        } catch (Exception ex) {
          LantavoTracer.TraceError("Failed to enumerate graphics engine packages in {0} ({1})", _settingManager.ServerDataDirectory, ex.MessageAndType());
        }

        foreach (string packageFilePath in graphicsEnginePackages) {
          string packageFileName = Path.GetFileName(packageFilePath).ToUpperInvariant();
          if (packageFileName != graphicsEngineArchiveFileNameForCurrentVersion) {
            try {
              File.Delete(packageFilePath);
              LantavoTracer.TraceInfo("Deleted obsolete graphics engine package {0}", packageFileName);
            } catch (Exception ex) {
              LantavoTracer.TraceError("Failed to delete obsolete graphics engine package {0} ({1})", packageFilePath, ex.MessageAndType());
            }
          }
        }
      }

      #endregion Methods

      #region Members

      private const string _graphicsEngineArchiveFileName = "GraphicsEngine{0}.zip";
      private readonly object _multipleArchiveCreationLock = new object();
      private readonly ILantavoFileTransferManager _fileTransferManager;
      private readonly ILantavoSettingManager _settingManager;

      #endregion Members
    }
}
