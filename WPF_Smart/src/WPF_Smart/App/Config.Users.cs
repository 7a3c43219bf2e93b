namespace WPF_Smart
{
    /// <summary>
    /// Users: whether new users start in expert mode.
    /// </summary>
    public partial class Config
    {
        public const string ALLOWEXPERTMODE = "ALLOWEXPERTMODE";

        /// <summary>
        /// Whether the form of a new user starts with expert mode checked.
        /// </summary>
        public bool AllowExpertMode
        {
            get { return GetBool(ALLOWEXPERTMODE, false); }
            set { SetBool(ALLOWEXPERTMODE, value, nameof(AllowExpertMode)); }
        }
    }
}
