using System;

namespace AlroVo.Signatures
{
    /// <summary>Carries the saved signature picked in the signature list.</summary>
    internal sealed class SignatureSelectedEventArgs : EventArgs
    {
        internal SignatureSelectedEventArgs(SavedSignature signature)
        {
            Signature = signature;
        }

        internal SavedSignature Signature { get; private set; }
    }
}
