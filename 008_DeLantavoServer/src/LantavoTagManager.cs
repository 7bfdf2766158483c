/*
 * Exposes media tags and print-mode tags through one object by owning two sub-managers, one per
 * tag kind, both built from the same session and setting managers. Callers must call Initialize
 * once before reading either tag list or adding entries; until then those members throw
 * InvalidOperationException. Reads return copied, read-only snapshots, and add/update calls go
 * straight to the matching sub-manager. Dispose releases both sub-managers once.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
	public sealed class LantavoTagManager : ILantavoTagManager, ILantavoMediaTagProvider, IDisposable
	{
		private readonly LantavoTagMediaSubManager _tagMediaSubManager;
		private readonly LantavoTagPrintModeSubManager _tagPrintModeSubManager;
		/// <summary>
		/// Set by Dispose(bool); after that, Initialize and the add/update methods throw
		/// ObjectDisposedException.
		/// </summary>
		private bool _disposed;

		public bool Initialized
		{
			get;
			private set;
		}

		/// <summary>
		/// Shared by Initialize and Dispose(bool) so that the two cannot run interleaved on
		/// different threads.
		/// </summary>
		private readonly object _syncRoot = new object();

		[Inject]
		public LantavoTagManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
		{
			if (sessionManager == null)
				throw new ArgumentNullException(nameof(sessionManager));
			if (settingManager == null)
				throw new ArgumentNullException(nameof(settingManager));

			_tagMediaSubManager = new LantavoTagMediaSubManager(sessionManager, settingManager);
			_tagPrintModeSubManager = new LantavoTagPrintModeSubManager(sessionManager, settingManager);
		}

		public void Initialize()
		{
			lock (_syncRoot)
			{
				if (_disposed)
					throw new ObjectDisposedException(GetType().FullName);

				if (Initialized)
					throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));

				// Initialized is set only after both sub-managers succeed, so if either one
				// throws, the flag stays false and the exception reaches the caller.
				_tagMediaSubManager.Initialize();
				_tagPrintModeSubManager.Initialize();

				Initialized = true;
			}
		}

		public ReadOnlyObservableCollection<LantavoTag> MediaTags
		{
			get
			{
				if (!Initialized)
					throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));

				// ObservableCollection copies the current entries, so the result is a snapshot:
				// later changes in the sub-manager do not appear in it and raise no events on it.
				return new ReadOnlyObservableCollection<LantavoTag>(new ObservableCollection<LantavoTag>(_tagMediaSubManager.ListOfEntries));
			}
		}

		public ReadOnlyObservableCollection<LantavoPrintModeTag> PrintModeTags
		{
			get
			{
				if (!Initialized)
					throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));

				return new ReadOnlyObservableCollection<LantavoPrintModeTag>(new ObservableCollection<LantavoPrintModeTag>(_tagPrintModeSubManager.ListOfEntries));
			}
		}

		/// <summary>
		/// Returns whatever sequence the media sub-manager produces, unchanged.
		/// </summary>
		public IEnumerable<(string name, int index, bool successful)> AddUpdateMediaTags(IEnumerable<LantavoTag> entries)
		{
			if (!Initialized)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);
			if (entries == null)
				throw new ArgumentNullException(nameof(entries));

			return _tagMediaSubManager.AddUpdatePresets(entries);
		}

		public IEnumerable<(string name, int index, bool successful)> AddUpdatePrintModeTags(IEnumerable<LantavoPrintModeTag> entries)
		{
			if (!Initialized)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);
			if (entries == null)
				throw new ArgumentNullException(nameof(entries));

			return _tagPrintModeSubManager.AddUpdatePresets(entries);
		}

		private void Dispose(bool disposing)
		{
			lock (_syncRoot)
			{
				// A second call finds _disposed already set and does nothing, so Dispose may be
				// called more than once.
				if (!_disposed)
				{
					if (disposing)
					{
						_tagMediaSubManager?.Dispose();
						_tagPrintModeSubManager?.Dispose();
					}

					_disposed = true;
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
