/*
 * Manages page size presets kept in page_sizes.xml in the given database directory, on top of the
 * generic preset sub-manager. InitSystemList fills the predefined list from six helper groups, but
 * only once SystemUserList exists.
 */
using System;

namespace De.Lantavo.Server
{
    public partial class LantavoPageSizeSubManager : LantavoPresetSubManager<Common.Model.LantavoPageSize>
    {
        #region constructor ************************************************************
        /// <summary>
        /// The caller's lock is passed on to the base rather than created here, so several managers
        /// can share one.
        /// </summary>
        public LantavoPageSizeSubManager(
            String databaseDirectory, 
            System.Threading.ReaderWriterLockSlim readerWriterLock)
        : base(databaseDirectory, "page_sizes.xml", true,
            readerWriterLock, true)
        {
        }
        #endregion

        /// <summary>
        /// initializes the list of predefined custom page sizes
        /// </summary>
        /// <remarks>
        /// calls <see cref="InitSystemListUnknown"/>, 
        /// <see cref="InitSystemListISO"/>, 
        /// <see cref="InitSystemListUS"/>,
        /// <see cref="InitSystemListCHN"/>,
        /// <see cref="InitSystemListJIS"/> and 
        /// <see cref="InitSystemListMSForms"/>.
        /// </remarks>
        protected override void InitSystemList()
        {
            // A null list means this ran too early, and the exception stops the helpers from
            // running at all.
            if (null == SystemUserList)
                throw new System.InvalidOperationException(
                    Common.LantavoNewToolsPortable.ExceptionFormat(
                        "{0} not yet created", "SystemUserList"));

            // The helpers run one after another in this fixed sequence, and an exception from any
            // one skips the rest.
            InitSystemListUnknown();
            InitSystemListISO();
            InitSystemListUS();
            InitSystemListCHN();
            InitSystemListJIS();
            InitSystemListMSForms();
        }
    }
}
