/*
 * Sets up the Ninject bindings of the server when the kernel loads this module. Load calls Single
 * for each manager, which binds one or more service interfaces to one implementation in singleton
 * scope, so every interface named in one call resolves to the same object. Preset wraps Single for
 * list-based preset managers and adds the list entry provider interface of their entry type. The
 * server type and the encryption flag given to the constructor are kept only for Load, which
 * passes them to constructors and uses the server type to choose between offline and online file
 * handling.
 */
namespace De.Lantavo.Server
{
    using System;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Components;
    using De.Lantavo.Common.Crypto;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server.Logic;
    using Ninject.Modules;
    using Ninject.Syntax;

    /// <summary>
    /// The bindings of the server: each manager interface to its implementation, one instance per server
    /// (where one class serves several interfaces, they share that instance).
    /// </summary>
    public class LantavoServerModule : NinjectModule
    {
        private readonly LantavoServerType _serverType;
        private readonly bool _useEncryption;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoServerModule"/> class.
        /// </summary>
        /// <param name="serverType">The type of the server.</param>
        /// <param name="useEncryption">Whether the user accounting keeps a changing session salt.</param>
        public LantavoServerModule(LantavoServerType serverType, bool useEncryption)
        {
            _serverType = serverType;
            _useEncryption = useEncryption;
        }

        /// <inheritdoc />
        public override void Load()
        {
            Single<ILantavoProviders, LantavoProviders>();
            // The session manager is also bound under its generic interface with the service
            // callback type, and both resolve to the same instance.
            Single<ILantavoSessionManager, LantavoSessionManager>(typeof(ILantavoSessionManager<ILantavoServiceCallback>));
            Single<ILantavoCallbackManager<ILantavoServiceCallback>, LantavoCallbackManager>();
            Single<ILantavoSaltGenerator, LantavoSaltGenerator>();
            Single<ILantavoSimpleMasterSecretEncryptionProvider, LantavoSimpleMasterSecretEncryptionProvider>();
            // Ninject matches this argument by parameter name, so the constructor of
            // LantavoSettingManager must keep a parameter called serverType or resolving it fails.
            Single<ILantavoSettingManager, LantavoSettingManager>().WithConstructorArgument("serverType", _serverType);
            Single<ILantavoLicenseManager, LantavoLicenseManager>();
            // One LantavoUserAccountingManager2 instance serves all three accounting interfaces;
            // useEncryption is matched by parameter name, as serverType is above.
            Single<ILantavoUserAccountingManager, LantavoUserAccountingManager2>(typeof(ILantavoUserAccountingManagerBase), typeof(ILantavoUserAccountingProvider))
                .WithConstructorArgument("useEncryption", _useEncryption);

            Single<ILantavoPrintServiceManager, LantavoPrintServiceManager>();
            Single<ILantavoTargetManager, LantavoTargetManager>(typeof(ILantavoTargetProvider));
            Single<ILantavoTagManager, LantavoTagManager>(typeof(ILantavoMediaTagProvider));
            Single<ILantavoMediaStorage, LantavoMediaStorage>();
            Single<ILantavoMediaManager, LantavoMediaManager>(typeof(ILantavoMediaInfoSubsetProvider));
            Single<ILantavoPageSizeManager, LantavoPageSizeManager>(typeof(ILantavoPageSizeProvider));

            // These are bound with Single rather than Preset, so a list entry provider interface
            // is bound only where it is listed, as for the stamp presets.
            Single<ILantavoImagePresetManager, LantavoImagePresetManager>(typeof(ILantavoPresetManager<LantavoImageEntry>));
            Single<ILantavoFontPresetManager, LantavoFontPresetManager>(typeof(ILantavoPresetManager<LantavoFontEntry>));
            Single<ILantavoStampPresetManager, LantavoStampPresetManager>(typeof(ILantavoStampPresetProvider), typeof(ILantavoPresetManager<LantavoStampPreset>), typeof(ILantavoListEntryProvider<LantavoStampPreset>));
            // Each Preset call binds the preset manager interface and the list entry provider of
            // the entry type to one manager instance.
            Preset<LantavoScanQualityPreset, LantavoScanQualityPresetManager>();
            Preset<LantavoPrintQualityPreset, LantavoPrintQualityPresetManager>();
            Preset<LantavoFoldingPreset, LantavoFoldingPresetManager>();
            Preset<LantavoHpglPreset, LantavoHpglPresetManager>();
            Preset<LantavoPsPreset, LantavoPsPresetManager>();
            Preset<LantavoFileFormatOutputPreset, LantavoFileFormatOutputPresetManager>();
            Preset<LantavoTechnicalLabelPreset, LantavoTechnicalLabelPresetManager>();
            Preset<LantavoScalingPlacementPreset, LantavoScalingPlacementPresetManager>();
            // This binds three interfaces: ILantavoPresetManager<LantavoColorProfile>,
            // ILantavoListEntryProvider<LantavoColorProfile> and ILantavoColorProfileProvider, all
            // resolving to one LantavoColorProfileManager.
            Preset<LantavoColorProfile, LantavoColorProfileManager>(typeof(ILantavoColorProfileProvider));
            Preset<LantavoHotFolderPreset, LantavoHotFolderPresetManager>(typeof(ILantavoHotFolderPresetProvider));
            Preset<LantavoEmailPrintPreset, LantavoEmailPrintPresetManager>(typeof(ILantavoEmailPrintPresetProvider));
            Single<ILantavoScaleFactorsProvider, LantavoScaleFactorsProvider>();

            Single<ILantavoTemplateManager, LantavoTemplateManager>();
            Single<ILantavoMailboxManager, LantavoMailboxManager>(typeof(ILantavoPresetManager<LantavoMailboxInfo>), typeof(ILantavoListEntryProvider<LantavoMailboxInfo>));
            Single<ILantavoJobManager, LantavoJobManager>();
            Single<ILantavoFileSystemFactory, LantavoFileSystemFactory>();
            Single<ILantavoSheetManager, LantavoSheetManager>();
            Single<ILantavoFileTransferManager, LantavoFileTransferManager>();
            Single<ILantavoFilePoolManager, LantavoFilePoolManager>();
            Single<ILantavoGraphicsCoreCommandManager, LantavoGraphicsCoreCommandManager>();
            // Offline, the two file detail interfaces get separate singletons of two classes, and
            // routing uses the offline manager; online, one LantavoFileDetailManager serves both
            // detail interfaces.
            if (_serverType.IsOffline())
            {
                Single<ILantavoFileDetailManager, LantavoFileDetailManager>();
                Single<ILantavoFileDetailManagerOffline, LantavoFileDetailManagerOffline>();
                Single<ILantavoFileRoutingManager, LantavoFileRoutingManagerOffline>();
            }
            else
            {
                Single<ILantavoFileDetailManager, LantavoFileDetailManager>(typeof(ILantavoFileDetailManagerOffline));
                Single<ILantavoFileRoutingManager, LantavoFileRoutingManager>();
            }

            Single<ILantavoPreviewManager, LantavoPreviewManager>();
            Single<ILantavoStampImageManager, LantavoStampImageManager>();
            Single<ILantavoGraphicsEngineManager, LantavoGraphicsEngineManager>();
            Single<ILantavoSoftwareUpdateManager, LantavoSoftwareUpdateManager>();
            Single<ILantavoScannerListManager, LantavoScannerListManager>();
            Single<ILantavoScannerManager, LantavoScannerManager>();
            Single<ILantavoPowerSaveManager, LantavoPowerSaveManager>();
            Single<ILantavoEmailSender, LantavoEmailSender>();
            // The connector factory is bound as a constant delegate, not as a singleton service,
            // so each consumer is given DorrelorConnectConnector.Create itself and calls it with
            // an int and a string.
            Bind<Func<int, string, IDorrelorConnectConnector>>().ToConstant(new Func<int, string, IDorrelorConnectConnector>(DorrelorConnectConnector.Create));
            Single<ILantavoDorrelorConnectManager, LantavoDorrelorConnectManager>();
            Single<ILantavoNotificationManager, LantavoNotificationManager>(typeof(ILantavoPresetManager<LantavoNotificationEntry>));
            Single<ILantavoAccountingTierEntryManager, LantavoAccountingTierEntryManager>();
            Single<ILantavoAccountingLogManager, LantavoAccountingLogManager>();
            Single<ILantavoLogFileManager, LantavoLogFileManager>();
            Single<ILantavoEngineJobManager, LantavoEngineJobManager>();
            Single<ILantavoScanJobManager, LantavoScanJobManager>();
        }

        /// <summary>
        /// Returns the binding syntax, so a caller can chain WithConstructorArgument onto the
        /// binding.
        /// </summary>
        private IBindingNamedWithOrOnSyntax<TImplementation> Single<TService, TImplementation>(params Type[] moreServices)
            where TImplementation : TService
        {
            // The requested service goes first, then the extra ones; for example Single<A,
            // B>(typeof(C)) builds [A, C] and binds it to B, and with no extras the array is just
            // [A].
            var services = new Type[moreServices.Length + 1];
            services[0] = typeof(TService);
            moreServices.CopyTo(services, 1);
            // Binding all the types in one Bind call gives them one shared binding and so one
            // singleton instance; separate Bind calls would each create their own instance.
            return Bind(services).To<TImplementation>().InSingletonScope();
        }

        private void Preset<TEntry, TManager>(params Type[] moreServices)
            where TEntry : ILantavoListEntry
            where TManager : ILantavoPresetManager<TEntry>
        {
            // The list entry provider goes first here; Single then puts
            // ILantavoPresetManager<TEntry> in front of it, so the manager is bound under both of
            // them plus any extras.
            var services = new Type[moreServices.Length + 1];
            services[0] = typeof(ILantavoListEntryProvider<TEntry>);
            moreServices.CopyTo(services, 1);
            Single<ILantavoPresetManager<TEntry>, TManager>(services);
        }
    }
}
