namespace WPF_Smart
{
    /// <summary>
    /// A view model's request to its view to close, with the dialog result to return.
    /// </summary>
    public delegate void CloseDialogHandler(ViewModelBase sender, bool dialogResult);
}
