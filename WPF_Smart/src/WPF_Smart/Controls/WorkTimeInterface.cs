namespace WPF_Smart.Controls
{
    /// <summary>
    /// The model behind the day controls of a work time week: they call Save after each edit of
    /// their spans, so the model can take the spans over.
    /// </summary>
    public abstract class WorkTimeInterface
    {
        public abstract void Save();
    }
}
