/*
 * Defines what a connection to a symbol source exposes: direction, parameters, status, Connect and
 * Disconnect, and events for status, configuration, authentication and identifier changes. It
 * extends IDisposable, so holders end a connection with Dispose.
 */
using System;

namespace JaldeMex.SymbolSharing
{
    public interface IConnectionTo : IDisposable
    {
        SymbolsFormatAccess Direction { get; }

        bool IsOnlyFile { get; }

        string IdentifierName { get; set; }

        ConnectionParametersList Parameters { get; }

        ConnectionStatus Status { get; }

        bool IsRelativeConnection { get; set; }

        SourceValidateConnectionStatus LastConnectionValidationStatus { get; }

        void Connect();

        void Disconnect();

        event ConnectionEventHandler AuthenticationRequested;

        event ConnectionEventHandler RequireParameterConfiguration;

        event ConnectionEventHandler OnIdentifierNameChanged;

        event ConnectionParameterEventHandler OnConfigurationChanged;

        event ConnectionEventHandler OnStatusChange;

        event ConnectionEventHandler OnIsRelativeConnectionChanged;

        event ConnectionEventHandler OnConnected;

        event ConnectionEventHandler OnDisconnected;
    }
}
