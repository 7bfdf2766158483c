using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Base class for preset managers used during job retrieval (all manager that need to check for user accounting settings).
    /// </summary>
    /// <typeparam name="T"> List entry derived type. </typeparam>
    public abstract class LantavoJobRetrievalPresetManager<T> : LantavoPresetManager<T>
        where T : ILantavoUserListEntry
    {
        #region Private fields

        private readonly ILantavoUserAccountingManager _userAccountingManager;

        #endregion Private fields

        #region Protected constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoJobRetrievalPresetManager{T}"/> class.
        /// </summary>
        /// <param name="changes"> The changes represented by this instance. </param>
        /// <param name="listFileName"> The relative file path of the system list. </param>
        /// <param name="sessionManager"> The session manager. </param>
        /// <param name="settingManager"> The setting manager. </param>
        /// <param name="userAccountingManager"> The user accounting manager. </param>
        protected LantavoJobRetrievalPresetManager(
            LantavoChanges changes,
            string listFileName,
            ILantavoSessionManager sessionManager,
            ILantavoSettingManager settingManager,
            ILantavoUserAccountingManager userAccountingManager)
            : base(changes, listFileName, sessionManager, settingManager, false)
        {
            _userAccountingManager = userAccountingManager ?? throw new ArgumentNullException(nameof(userAccountingManager));
        }

        #endregion Protected constructors

        #region Public methods
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="doCheckList">
        /// If <c>true</c> then <see cref="ILantavoPresetManager.CheckList"/> is executed.
        /// If <c>false</c> then <see cref="ILantavoApplication.CheckList"/> has to be executed manually.
        /// </param>
        public override void Initialize(bool doCheckList)
        {
            base.Initialize(doCheckList);

            // From now on the preset activation is checked again on every accounting setting
            // change.
            _userAccountingManager.SettingChanged += UserAccountingManager_SettingChanged;
            // Unlike the event handler, this initial check does not take ReaderWriterLock itself.
            CheckPresetActivation();
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Takes the write lock for the check. Any exception is traced and swallowed, so it never
        /// reaches the code raising SettingChanged.
        /// </summary>
        private void UserAccountingManager_SettingChanged(object sender, EventArgs e)
        {
            try
            {
                ReaderWriterLock.EnterWriteLock();
                try
                {
                    CheckPresetActivation();
                }
                finally
                {
                    ReaderWriterLock.ExitWriteLock();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <inheritdoc cref="LantavoPresetManager{T}.CheckPresetActivation"/>
        protected override bool CheckPresetActivation()
        {
            // Acts only while EnforceSecuredPrint is on. Visible, active presets whose UserSid is
            // not among the accounting users are deactivated. Nothing is ever reactivated here.
            // Returns true if at least one preset was deactivated.
            bool result = false;
            if (_userAccountingManager.EnforceSecuredPrint)
            {
                var validUserSids = _userAccountingManager.GetUsers(null).Select(x => x.Sid).ToList();
                // ToList takes a snapshot before AddUpdatePresetInternal runs for each match.
                var presetsToLock = SystemUserList.InnerList.Where(x =>
                    x.IsVisible && x.IsActive && !validUserSids.Contains(x.UserSid)).ToList();
                if (presetsToLock.Count > 0)
                {
                    foreach (var presetToLock in presetsToLock)
                    {
                        // The list object itself is changed before it is passed on for the update.
                        presetToLock.IsActive = false;
                        AddUpdatePresetInternal(presetToLock);
                    }

                    result = true;
                }
            }

            return result;
        }
        #endregion Private methods
    }
}
