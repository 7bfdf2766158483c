/*
 * Extends the offline routing manager with four more mailbox file interaction categories: files
 * for add, extended file size detection, update packages and ICC files. On the start side, the
 * override switches on the card's category, checks the card, and begins the work. It either hands
 * file-for-add to the base, starts size detection, or requests a download into the temp directory
 * inside Task.Run. On the finish side, the override routes the completed download. File-for-add
 * goes back to the base, an update package is moved into the software update directory for
 * verification, and an ICC file goes to the media manager. A null card or any other category falls
 * through to the base implementation. Temp files from update and ICC downloads are deleted in
 * finally blocks once they are no longer needed.
 */
namespace De.Lantavo.Server.Logic
{
    using Common;
    using Common.Model;
    using Ninject;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    ///     LANTAVO file routing manager class.
    /// </summary>
    /// <seealso cref="ILantavoFileRoutingManager" />
    public sealed class LantavoFileRoutingManager : LantavoFileRoutingManagerOffline, ILantavoFileRoutingManager
    {
        #region Fields

        /// <summary>
        /// Kept here as well as being passed to the base, because HandleExtendedFileSizeDetection
        /// calls it directly.
        /// </summary>
        private readonly ILantavoFileDetailManager _fileDetailManager;

        private readonly ILantavoMediaManager _mediaManager;

        private readonly ILantavoSoftwareUpdateManager _softwareUpdateManager;
        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="LantavoFileRoutingManager" /> class.
        /// </summary>
        /// <param name="callbackManager">LANTAVO callback manager</param>
        /// <param name="mailboxManager">LANTAVO mailbox manager</param>
        /// <param name="filePoolManager">LANTAVO file pool manager</param>
        /// <param name="fileDetailManager">LANTAVO file detail manager</param>
        /// <param name="jobManager">LANTAVO job manager</param>
        /// <param name="imagePresetManager">LANTAVO image preset manager</param>
        /// <param name="fontPresetManager">LANTAVO font preset manager</param>
        /// <param name="mediaManager">LANTAVO media manager</param>
        /// <param name="softwareUpdateManager">LANTAVO software update manager</param>
        [Inject]
        public LantavoFileRoutingManager(
            ILantavoCallbackManager<ILantavoServiceCallback> callbackManager,
            ILantavoMailboxManager mailboxManager,
            ILantavoFilePoolManager filePoolManager,
            ILantavoFileDetailManager fileDetailManager,
            ILantavoJobManager jobManager,
            ILantavoImagePresetManager imagePresetManager,
            ILantavoFontPresetManager fontPresetManager,
            ILantavoMediaManager mediaManager,
            ILantavoSoftwareUpdateManager softwareUpdateManager)
            : base(
                callbackManager,
                mailboxManager,
                filePoolManager,
                fileDetailManager,
                jobManager,
                imagePresetManager,
                fontPresetManager)
        {
            // This is the same instance the base constructor received.
            this._fileDetailManager = fileDetailManager;
            this._mediaManager = mediaManager ?? throw new ArgumentNullException("mediaManager");
            this._softwareUpdateManager = softwareUpdateManager ?? throw new ArgumentNullException("softwareUpdateManager");
        }

        #endregion

        #region Mailbox Manager event handler methods

        /// <summary>
        ///     Mailbox manager initiate file interaction for all file types.
        /// </summary>
        /// <param name="interactionCard">The interaction card.</param>
        /// <returns>True for successful operation, false otherwise.</returns>
        /// <exception cref="ArgumentException">The interaction category isn't file for add.</exception>
        protected override bool DoHandleInitiateFileInteraction(LantavoFileInteractionCard interactionCard)
        {
            // A null card gives a null category and goes straight to the base, so the base decides
            // how null is treated.
            LantavoInteractionCategory? interactionCategory = interactionCard?.InteractionCategory;

            if (interactionCategory != null)
            {
                // Returning true tells the caller that this class handled the category, whatever
                // the handler went on to do. ExtendedFileSizeDetection appears only here, not in
                // the finish switch.
                switch (interactionCategory.Value)
                {
                    case LantavoInteractionCategory.FileForAdd:
                        this.HandleFileForAdd(interactionCard);
                        return true;
                    case LantavoInteractionCategory.ExtendedFileSizeDetection:
                        this.HandleExtendedFileSizeDetection(interactionCard);
                        return true;
                    case LantavoInteractionCategory.UpdatePackage:
                        this.HandleUpdatePackage(interactionCard);
                        return true;
                    case LantavoInteractionCategory.IccFile:
                        this.HandleIccFile(interactionCard);
                        return true;
                }
            }
            return base.DoHandleInitiateFileInteraction(interactionCard);
        }

        /// <summary>
        ///     Mailbox manager finish download for all file types.
        /// </summary>
        /// <param name="interactionCard">The interaction card.</param>
        /// <param name="successful">True for success, otherwise false.</param>
        /// <param name="filePath">The file path.</param>
        /// <returns>True for successful operation, false otherwise.</returns>
        protected override bool DoFinishMailboxManagerDownload(LantavoFileInteractionCard interactionCard, Boolean successful, String filePath)
        {
            // Categories without a case here, ExtendedFileSizeDetection among them, are finished
            // by the base.
            LantavoInteractionCategory? interactionCategory = interactionCard?.InteractionCategory;

            if (interactionCategory != null)
            {
                switch (interactionCategory.Value)
                {
                    case LantavoInteractionCategory.FileForAdd:
                        this.FinishFileForAdd(interactionCard, successful, filePath);
                        return true;
                    case LantavoInteractionCategory.UpdatePackage:
                        this.FinishUpdatePackage(interactionCard, successful, filePath);
                        return true;
                    case LantavoInteractionCategory.IccFile:
                        this.FinishIccFile(interactionCard, successful, filePath);
                        return true;
                }
            }
            return base.DoFinishMailboxManagerDownload(interactionCard, successful, filePath);
        }

        /// <summary>
        /// Repeats the category check the caller already made, so the method throws
        /// ArgumentException even when called with another card. A TemplateId is required before
        /// the work is handed to the base DoHandleFileForAdd.
        /// </summary>
        private void HandleFileForAdd(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.FileForAdd)
            {
                throw new ArgumentException(InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.FileForAdd), "interactionCard");
            }

            if (!interactionCard.TemplateId.HasValue)
            {
                throw new ArgumentException(InteractionCategoryMessage(interactionCard.InteractionCategory, "The ID of the template must not be null."), "interactionCard");
            }

            // FileForAdd
            this.DoHandleFileForAdd(interactionCard);
        }

        /// <summary>
        /// Applies the same two checks as HandleFileForAdd at finish time, then passes the success
        /// flag and path to the base.
        /// </summary>
        private void FinishFileForAdd(LantavoFileInteractionCard interactionCard, Boolean successful, String filePath)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.FileForAdd)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.FileForAdd),
                    "interactionCard");
            }

            if (!interactionCard.TemplateId.HasValue)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, "The ID of the template must not be null."),
                    "interactionCard");
            }

            // FileForAdd
            this.DoFinishFileForAdd(interactionCard, successful, filePath);
        }

        /// <summary>
        /// Requires a TemplateId, then starts asynchronous size detection with a null second
        /// argument. If the file detail manager raises KeyNotFoundException, the mailbox manager
        /// resolves the server full path of the card's file info. The error variant of detection is
        /// then started with that path.
        /// </summary>
        private void HandleExtendedFileSizeDetection(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.ExtendedFileSizeDetection)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.ExtendedFileSizeDetection),
                    "interactionCard");
            }

            if (!interactionCard.TemplateId.HasValue)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, "The ID of the template must not be null."),
                    "interactionCard");
            }

            try
            {
                this._fileDetailManager.StartAsynchronousFileSizeDetection(interactionCard, null);
            }
            catch (KeyNotFoundException)
            {
                var virtualServerFilePath = this.MailboxManager.GetServerFullPath(interactionCard.FileInfoBasic);
                this._fileDetailManager.StartAsynchronousErrorFileSizeDetection(interactionCard, virtualServerFilePath);
            }
        }

        /// <summary>
        /// The file name comes from the mailbox manager and must not be null or empty, or the
        /// method throws before any download is requested. RequestDownload runs inside Task.Run,
        /// and the task is passed to WaitNot with a label.
        /// </summary>
        private void HandleUpdatePackage(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.UpdatePackage)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.UpdatePackage),
                    "interactionCard");
            }

            var fileName = this.MailboxManager.GetFileName(interactionCard.FileInfoBasic);
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, "The basic file information must contain a file name."),
                    "interactionCard");
            }

            Task.Run(() =>
            {
                // Path.GetFileName keeps only the last part of the name the client sent, so the
                // download always lands directly in the temp directory.
                var updatePackageFullPath = Path.Combine(LantavoNewTools.GetTempPath(), Path.GetFileName(fileName));
                this.RequestDownload(interactionCard, updatePackageFullPath);
            }).WaitNot("HandleUpdatePackage");
        }

        /// <summary>
        /// Takes a finished update package download and gives it a free name in the software update
        /// directory. It then reports it to the software update manager for verification under the
        /// card's CustomId and ClientId.
        /// </summary>
        private void FinishUpdatePackage(LantavoFileInteractionCard interactionCard, bool successful, string filePath)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.UpdatePackage)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.UpdatePackage),
                    "interactionCard");
            }

            // Without a CustomId there is no update to attach the package to. Because this return
            // comes before the try, the file at filePath is left on disk on this path.
            if (!interactionCard.CustomId.HasValue)
            {
                LantavoTracer.TraceThisCannotHappen("Interaction has no custom id");
                return;
            }

            try
            {
                if (successful)
                {
                    // The loop looks for the first name not yet taken in the update directory. The
                    // first try is the original name, then five-digit counters are added. Example:
                    // if pkg.zip exists it tries pkg00001.zip, and if that exists too,
                    // pkg00002.zip. Counters above 99999 simply get more digits.
                    string fileNamePart = Path.GetFileNameWithoutExtension(filePath);
                    string fileNameReplacement = string.Empty;
                    string randomizationNumberPart = string.Empty;
                    int randomizationNumberValue = 0;
                    do
                    {
                        fileNameReplacement = this._softwareUpdateManager.CombinePathWithFileName(fileNamePart + randomizationNumberPart + Path.GetExtension(filePath));
                        randomizationNumberValue++;
                        randomizationNumberPart = randomizationNumberValue.ToString("00000", CultureInfo.InvariantCulture);
                    }while( File.Exists(fileNameReplacement));

                    try
                    {
                        
                        // After a successful move, the return still runs the finally block.
                        // filePath no longer exists by then, so nothing is deleted.
                        File.Move(filePath, fileNameReplacement);
                        this._softwareUpdateManager.ReceivedUpdateForVerification(interactionCard.CustomId.Value, interactionCard.ClientId, fileNameReplacement);
                        return;
                    }
                    catch (IOException)
                    {
                        // When the move fails, the package is not handed over, and the finally
                        // block then deletes the temp download.
                        LantavoTracer.TraceError("Could not move update package from {0} to {1}.", filePath, fileNameReplacement);
                    }
                }
            }
            finally
            {
                // Runs after a failed download, a failed move or any exception. Delete errors are
                // only traced, so an exception already on its way out is not replaced.
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (IOException ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Error deleting file {0}", filePath);
                }
                catch (UnauthorizedAccessException ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Error deleting file {0}", filePath);
                }
            }
        }

        /// <summary>
        /// Unlike the update package path, the temp path is built before Task.Run. Path.GetFileName
        /// keeps only the last part of the sent name, so the file lands directly in the temp
        /// directory.
        /// </summary>
        private void HandleIccFile(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.IccFile)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.IccFile),
                    "interactionCard");
            }

            var fileName = this.MailboxManager.GetFileName(interactionCard.FileInfoBasic);
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, "The basic file information must contain a file name."),
                    "interactionCard");
            }

            var iccFileFullPath = Path.Combine(LantavoNewTools.GetTempPath(), Path.GetFileName(fileName));

            Task.Run(() =>
            {
                this.RequestDownload(interactionCard, iccFileFullPath);
            }).WaitNot("HandleIccFile");
        }

        /// <summary>
        /// On success with a CustomId, the temp path is given to the media manager. The finally
        /// block deletes the file as soon as AddIccFile returns, so nothing the media manager keeps
        /// may rely on that path.
        /// </summary>
        private void FinishIccFile(LantavoFileInteractionCard interactionCard, Boolean successful, String filePath)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.IccFile)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.IccFile),
                    "interactionCard");
            }

            try
            {
                if (successful)
                {
                    if (interactionCard.CustomId.HasValue)
                    {
                        LantavoTracer.TraceInfo("ICC file successfully received ({0}) with custom ID ={1}.", filePath, interactionCard.CustomId.Value);
                        this._mediaManager.AddIccFile(filePath, interactionCard.CustomId.Value);
                    }
                    else
                    {
                        // The file is still deleted by the finally block, so a received ICC file
                        // without a CustomId is dropped.
                        LantavoTracer.TraceWarning("ICC file successfully received ({0}), but cannot be used because custom ID not set.", filePath);
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("ICC file wasn't received successfully ({0}).", filePath);
                }
            }
            finally
            {
                // The delete is attempted for every outcome, and only IOException and
                // UnauthorizedAccessException are caught and traced.
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (IOException ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Error deleting file {0}", filePath);
                }
                catch (UnauthorizedAccessException ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Error deleting file {0}", filePath);
                }
            }
        }
        #endregion
    }
}
