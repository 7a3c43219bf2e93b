namespace WPF_Smart.Controls
{
    /// <summary>
    /// Handles CatSelectControl.CatSelected: the category the user chose.
    /// </summary>
    public delegate void CatSelectionMadeEventHandler(object sender, CatSelectionMadeEventArgs e);
}
