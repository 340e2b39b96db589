namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Utils
{
    /// Determine the possible output values of the TouchPoint Analytics Client functions
    public enum AnalyticsResult
    {
        /// The action has been successfully executed
        Success,
        /// The action has not been successfully executed due to an internal error
        GenericError,
        /// The action has not been successfully executed due to an argument error
        ArgumentError,
        /// The action has not been successfully executed because the Analytics Client RPC Server has not been signed by the TAClient
        ServerNotSigned,
        /// The action has not been successfully executed because the Analytics Client is not running
        TAClientNotRunning,
        /// The action has not been successfully executed because the Analytics Client connection with the RPC Client has been broken
        NamedPipeBroken,
        /// The action has not been successfully executed because the session end date is before the session start date
        NegativeSessionDurationError,
        /// The action has not been successfully executed because the session start date is in the future
        FutureSessionStartNotAllowed,
        /// The action has not been successfully executed because the RPC Client application is not connected
        ApplicationIsNotConnected,
        /// The action has not been successfully executed because the RPC Client application is already signed in in other named pipe
        ApplicationAlreadyConnectedInOtherPipe,
        /// The action has not been successfully executed because the named pipe of the RPC Client application does not match with the one previously signed
        ApplicationPipeNotMatch,
        /// The action has not been successfully executed because the RPC Client application is not authorized to connect
        ApplicationIsNotAuthorizedToConnect,
        /// The action has not been successfully executed because the dataclass is not authorized for this RPC Client application
        DataclassIsNotAuthorizedForThisApplication,
        /// <summary>
        /// From here on members have no documentation; their numeric values follow implicitly from
        /// position, so new codes belong at the end to keep existing numbers stable.
        /// </summary>
        InvalidDataclassRegistration,
        MalformedDataclass,
        MalformedJson,
        UnregisteredDataclass,
        DataclassNotFollowRegisteredFormat,
        NotRightAccessToWrite,
        UnableToSetConsentForManagedDevice,
        MalformedOrUnknownMessage,
        /// <summary>
        /// UnknownDataclass and UnregisteredDataclass are separate codes and are not
        /// interchangeable.
        /// </summary>
        UnknownDataclass,
        RPCServerUnavailable,
        /// <summary>
        /// ApplicationNotSigned also exists in Response; the two enums have different numbering, so
        /// convert between them by name, not by casting.
        /// </summary>
        ApplicationNotSigned,
        QuotaExceeded,
        MaxNumberOfClientConnectionsReached,
        ErrorIODataclassRegistration,
        InvalidDatetimeFormat,
        DateTimeFieldIsRequired,
        EnumTooLong,
        StringTooLong,
        StringTypeNotSpecified,
        StringTypeInvalid,
        /// <summary>
        /// The trailing comma is legal and leaves room for appending further codes.
        /// </summary>
        RPCAccessDenied,

    }
}
