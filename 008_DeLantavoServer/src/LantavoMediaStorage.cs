using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace De.Lantavo.Server
{
  /// <summary>
  /// This class stores <see cref="LantavoMediaInfo"/> inside files in a folder. For every printer a different folder is used.
  /// </summary>
  public class LantavoMediaStorage : ILantavoMediaStorage
  {
    /// <summary>
    /// <see cref="Encoding"/> used when saving and loading media infos from file.
    /// </summary>
    private readonly UTF8Encoding _encoding = new UTF8Encoding();

    /// <summary>
    /// <see cref="ILantavoPrinterMediaManager"/> used when saving and loading media infos from file.
    /// </summary>
    private readonly ILantavoPrinterMediaManager _printerMediaManager = new LantavoPrinterSpecificsMedia();

    /// <summary>
    /// Shared object for thread safety.
    /// </summary>
    private readonly object _syncLock = new object();

    /// <summary>
    /// This event is raised, when a media info is changed.
    /// </summary>
    public event EventHandler<EventArgs> MediaInfoChanged;

    /// <summary>
    /// Calls the <see cref="MediaInfoChanged"/> event.
    /// </summary>
    private void OnMediaInfoChanged()
    {
      this.MediaInfoChanged.Raise(this, EventArgs.Empty);
    }

    /// <summary>
    /// See <see cref="ILantavoMediaStorage.Store"/>.
    /// </summary>
    public bool Store(LantavoMediaInfo mediaInfo)
    {
      // Only a null argument throws; every failure after this point is traced and reported as
      // false.
      if (mediaInfo == null) throw new ArgumentNullException(nameof(mediaInfo));
      bool returnValue = false;
      try
      {
        IEnumerable<Type> types = _printerMediaManager.RetrieveKnownTypes();
        // The deep clone is serialized so the tag cleanup below never changes the caller's object.
        LantavoMediaInfo clone = LantavoNewTools.DeepClone(mediaInfo, types);

        // Empty tag collections are set to null so the serializer leaves them out of the file.
        if (!clone.UserTags.Any()) clone.UserTags = null;
        if (!clone.SystemTags.Any()) clone.SystemTags = null;

        foreach (LantavoMediaInfoVersion lantavoMediaInfoVersion in clone.MediaInfoVersions)
        {
          foreach (LantavoMediaColorantCompatibility mediaColorantCompatibility in lantavoMediaInfoVersion.MediaColorantCompatibilities)
          {
            foreach (LantavoPrintMode mPrintMode in mediaColorantCompatibility.PrintModes)
            {
              if (!mPrintMode.UserTags.Any())
                mPrintMode.UserTags = null;
              if (!mPrintMode.SystemTags.Any())
                mPrintMode.SystemTags = null;
            }
          }
        }

        // The file path comes from the original media info, not the clone.
        WriteMediaToFile(mediaInfo.PhysicalPath, _printerMediaManager, clone);

        // Listeners are only notified after the write returned without an exception.
        OnMediaInfoChanged();
        returnValue = true;
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceExceptionMessageAndType(exception);
      }
      return returnValue;
    }

    /// <summary>
    /// See <see cref="ILantavoMediaStorage.Delete"/>.
    /// </summary>
    public bool Delete(LantavoMediaInfo mediaInfo, long mediaGroupId)
    {
      if (mediaInfo == null) throw new ArgumentNullException(nameof(mediaInfo));
      bool returnValue = false;
      try
      {
        // The lock keeps the delete from running while a read or write holds the same file.
        lock (_syncLock)
        {
          File.Delete(mediaInfo.PhysicalPath);
        }

        // The event is raised even when no file existed, since File.Delete does not fail on a
        // missing file.
        OnMediaInfoChanged();
        returnValue = true;
      }
      catch (Exception exception)
      {
        LantavoTracer.TraceExceptionMessageAndType(exception);
      }
      return returnValue;
    }

    /// <summary>
    /// See <see cref="ILantavoMediaStorage.FetchAllMediaForPrinter"/>.
    /// </summary>
    public IEnumerable<LantavoMediaInfo> FetchAllMediaForPrinter(string path, long mediaGroupId)
    {
      if (path == null) throw new ArgumentNullException(nameof(path));
      if (String.IsNullOrWhiteSpace(path)) throw new ArgumentException("String is invalid.", nameof(path));

      List<LantavoMediaInfo> fetchedMediaInfos = new List<LantavoMediaInfo>();

      // The listing is copied to an array first, so each file is read from a fixed list.
      foreach (string file in LantavoNewTools.EnumerateFiles(path, ".XML").ToArray())
      {
        LantavoMediaInfo mediaInfo = ReadMediaFromFile(file, _printerMediaManager);
        // Files that fail to deserialize come back as null and are skipped instead of failing the
        // whole fetch.
        if (mediaInfo != null)
        {
          fetchedMediaInfos.Add(mediaInfo);
        }
      }

      return fetchedMediaInfos;
    }

    /// <summary>
    /// Reads the media from the file given by <paramref name="path"/>.
    /// </summary>
    public LantavoMediaInfo ReadMediaFromFile(string path, ILantavoPrinterMediaManager printerMediaManager)
    {
      if (path == null) throw new ArgumentNullException(nameof(path));
      if (String.IsNullOrWhiteSpace(path)) throw new ArgumentException("String is invalid.", nameof(path));
      if (printerMediaManager == null) throw new ArgumentNullException(nameof(printerMediaManager));

      LantavoMediaInfo returnValue;
      lock (_syncLock)
      {
        // The text is re-encoded as UTF-8 bytes so the deserializer gets a stream in the same
        // encoding used for writing.
        using (MemoryStream memStream = new MemoryStream(_encoding.GetBytes(File.ReadAllText(path))))
        {
          returnValue = ConstructMediaInfo(path, memStream, printerMediaManager);
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Writes the given <paramref name="mediaInfo"/> to the file given by <paramref name="path"/> using the given <paramref name="printerMediaManager"/> for serializing.
    /// </summary>
    public void WriteMediaToFile(string path, ILantavoPrinterMediaManager printerMediaManager, LantavoMediaInfo mediaInfo)
    {
      if (path == null) throw new ArgumentNullException(nameof(path));
      if (String.IsNullOrWhiteSpace(path)) throw new ArgumentException("String is invalid.", nameof(path));
      if (printerMediaManager == null) throw new ArgumentNullException(nameof(printerMediaManager));
      if (mediaInfo == null) throw new ArgumentNullException(nameof(mediaInfo));

      string serializedString = printerMediaManager.SerializeMediaInfo(mediaInfo);
      // An empty serialization result leaves the existing file untouched.
      if (!String.IsNullOrEmpty(serializedString))
      {
        lock (_syncLock)
        {
          File.WriteAllText(path, serializedString, _encoding);
        }
      }
    }

    private static LantavoMediaInfo ConstructMediaInfo(string path, MemoryStream stream, ILantavoPrinterMediaManager printerMediaManager)
    {
      LantavoMediaInfo returnValue = null;
      try
      {
        // Only InvalidOperationException is caught here; any other exception reaches the caller.
        returnValue = printerMediaManager.DeserializeMediaInfo(stream);

        if (returnValue != null)
        {
          // The source path is stored on the result so later Store and Delete calls target the
          // same file.
          returnValue.PhysicalPath = path;
        }
      }
      catch (InvalidOperationException ex)
      {
        LantavoTracer.TraceExceptionMessageAndType(ex, "Construct MediaInfo from {0} failed!", path);
      }
      return returnValue;
    }
  }
}
