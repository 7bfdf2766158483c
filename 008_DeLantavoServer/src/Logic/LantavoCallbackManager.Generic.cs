/*
 * Wraps a session manager so callers can list connected client ids by type and run delegates
 * against one client's callback channel. Each public call first checks the disposed flag. Channel
 * lookup goes through GetCallbackChannel, which turns lookup failures and a null channel into an
 * InvalidOperationException tagged with the client id. Timeouts and System.ServiceModel
 * communication errors raised by the delegate are rewrapped the same way, so callers mostly deal
 * with one exception type.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;

namespace De.Lantavo.Server.Logic
{
    public class LantavoCallbackManager<TChannel>
        : ILantavoCallbackManager<TChannel>, IDisposable
    {
        #region Properties, indexators

        /// <summary>
        /// Supplies both client sessions and callback channels, and is required to be non-null by
        /// the constructor.
        /// </summary>
        private readonly ILantavoSessionManager<TChannel> _sessionManager;

        /// <summary>
        /// Indicates if the Object has been disposed.
        /// </summary>
        private bool _disposed;

        #endregion

        #region Constructors, destructors

        public LantavoCallbackManager(ILantavoSessionManager<TChannel> sessionManager)
        {
            if (sessionManager == null) throw new ArgumentNullException("sessionManager");

            _sessionManager = sessionManager;
        }

        #endregion

        #region Methods

        public IEnumerable<Guid> GetClientIds(LantavoClientTypes clientType)
        {
            // The ObjectDisposedException thrown here derives from InvalidOperationException, so
            // TryPing turns it into false.
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            var clientIds = new List<Guid>();

            // ObjectDisposedException derives from InvalidOperationException, so it must be caught
            // first to be rewrapped rather than ignored.
            try
            {
                foreach (var session in _sessionManager.GetClientsByType(clientType))
                {
                    clientIds.Add(session.ClientId);
                }
            }
            catch (ObjectDisposedException exception)
            {
                throw NewInvalidOperationClientTypeException("The ClientIds could not be got.", clientType, exception);
            }
            catch (InvalidOperationException)
            {
                //ignored
            }

            return clientIds;
        }

        public void Ping(Guid clientId)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            // Pinging only checks that a non-null channel can be obtained, and no message is sent
            // to the client.
            GetCallbackChannel(clientId);
        }

        /// <summary>
        /// Returns false for a missing client, a null channel, or a disposed manager, because all
        /// of these surface as InvalidOperationException.
        /// </summary>
        public bool TryPing(Guid clientId)
        {
            try
            {
                Ping(clientId);
                return true;
            }
            catch (InvalidOperationException)
            {
                // Ignored
            }

            return false;
        }

        public void Execute(Guid clientId, Action<TChannel> method)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (method == null) throw new ArgumentNullException("method");

            // Looked up outside the try block, so lookup failures reach the caller unchanged as
            // the InvalidOperationException built by GetCallbackChannel.
            var callbackChannel = GetCallbackChannel(clientId);

            try
            {
                method(callbackChannel);
            }
            catch (TimeoutException exception)
            {
                throw NewInvalidOperationClientIdException("A timeout error occurred.", clientId, exception);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw NewInvalidOperationClientIdException("A communication error occurred.", clientId, exception);
            }
        }

        public TReturn Execute<TReturn>(Guid clientId, Func<TChannel, TReturn> method)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (method == null) throw new ArgumentNullException("method");

            var callbackChannel = GetCallbackChannel(clientId);

            try
            {
                return method(callbackChannel);
            }
            catch (TimeoutException exception)
            {
                throw NewInvalidOperationClientIdException("A timeout error occurred.", clientId, exception);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw NewInvalidOperationClientIdException("A communication error occurred.", clientId, exception);
            }
        }

        private TChannel GetCallbackChannel(Guid clientId)
        {
            TChannel callbackChannel;

            // Both catches produce the same message, keeping the original exception as the inner
            // exception.
            try
            {
                callbackChannel = _sessionManager.GetCallbackChannel(clientId);
            }
            catch (ObjectDisposedException exception)
            {
                throw NewInvalidOperationClientIdException("The CallbackChannel could not be got.", clientId, exception);
            }
            catch (InvalidOperationException exception)
            {
                throw NewInvalidOperationClientIdException("The CallbackChannel could not be got.", clientId, exception);
            }

            // A channel type that cannot be null makes this check always false.
            if (callbackChannel == null)
            {
                throw NewInvalidOperationClientIdException(
                    "The CallbackChannel could not be got bacause the CallbackChannel is null.", clientId, null);
            }

            return callbackChannel;
        }

        private static InvalidOperationException NewInvalidOperationClientIdException(
            string explanation, Guid clientId, Exception innerException)
        {
            return new InvalidOperationException(
                LantavoNewToolsPortable.ExceptionFormat("{0} [Client-ID '{1}']", explanation, clientId),
                innerException);
        }
        private static InvalidOperationException NewInvalidOperationClientTypeException(
            string explanation, LantavoClientTypes clientType, Exception innerException)
        {
            return new InvalidOperationException(
                LantavoNewToolsPortable.ExceptionFormat("{0} [Client-Type '{1}']", explanation, clientType),
                innerException);
        }

        /// <summary>
        /// Only sets the flag, because the manager owns no resources, and the session manager is
        /// left undisposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
