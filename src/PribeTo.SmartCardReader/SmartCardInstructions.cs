namespace PribeTo.SmartCardReader
{
    /// <summary>
    /// APDU bytes of the TaxCore Secure Element applet (CLA, INS and the status words the reader checks).
    /// </summary>
    public static class SmartCardInstructions
    {
        /// <summary>
        /// The CLA byte of every command that ApduCommandService builds.
        /// </summary>
        public const byte Cla = 0x88;

        public const byte ExportCertificate = 0x04;
        public const byte ExportTaxCorePublicKey = 0x07;
        public const byte GetSeVersion = 0x09;
        public const byte SignInvoice = 0x13;
        public const byte AmountStatus = 0x14;
        public const byte VerifyPin = 0x20;
        public const byte StartAudit = 0x21;
        public const byte EndAudit = 0x22;
        public const byte ForwardSecureElementDirective = 0x30;
        public const byte ForwardProofOfAudit = 0x31;

        /// <summary>
        /// SW1 90, SW2 00; ApduResponse.Success accepts no other word.
        /// </summary>
        public const int StatusOk = 0x9000;
    }
}
