namespace WPF_Smart
{
    /// <summary>
    /// Trackers: the text of the QR codes made for assets.
    /// </summary>
    public partial class Config
    {
        public const string QRCODESTRING = "QRCODESTRING";

        /// <summary>
        /// The template of a QR code's text (see QRStringParser): $N$ name, $M$ manufacturer,
        /// $T$ type, $S$ serial number, $X:n$ at most n characters of one of them, $L$ a line
        /// break, $$ a dollar sign.
        /// </summary>
        public string QRCodeString
        {
            get { return GetValue(QRCODESTRING) ?? "$N$"; }
            set { SetValue(QRCODESTRING, value, nameof(QRCodeString)); }
        }
    }
}
