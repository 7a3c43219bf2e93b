namespace WPF_Smart.QRCreator
{
    /// <summary>
    /// The QR label designer's view of the application model: within this namespace Model.Instance
    /// is the program's model.
    /// </summary>
    public static class Model
    {
        public static WPF_Smart.Model Instance
        {
            get { return WPF_Smart.Model.Instance; }
        }
    }
}
