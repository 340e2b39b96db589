/*
 * Names the HRESULT codes WinVerifyTrust can return, stored as uint so the high failure bit fits
 * without going negative; Success is zero and every other member has that bit set.
 */
namespace eSupport.Common.Client.Core
{
    internal enum WinVerifyTrustResult : uint
    {
        Success = 0,
        ProviderUnknown = 0x800b0001, // TRUST_E_PROVIDER_UNKNOWN
        ActionUnknown = 0x800b0002, // TRUST_E_ACTION_UNKNOWN
        SubjectFormUnknown = 0x800b0003, // TRUST_E_SUBJECT_FORM_UNKNOWN
        SubjectNotTrusted = 0x800b0004, // TRUST_E_SUBJECT_NOT_TRUSTED
        FileNotSigned = 0x800b0100, // TRUST_E_NOSIGNATURE
        SubjectExplicitlyDistrusted = 0x800b0111, // TRUST_E_EXPLICIT_DISTRUST
        SignatureOrFileCorrupt = 0x80096010, // TRUST_E_BAD_DIGEST
        SubjectCertExpired = 0x800b0101, // TRUST_E_CERT_SIGNATURE
        SubjectCertificateRevoked = 0x800b010c, // CERT_E_REVOKED
        UntrustedRoot = 0x800b0109, // CERT_E_UNTRUSTEDROOT
    }
}
