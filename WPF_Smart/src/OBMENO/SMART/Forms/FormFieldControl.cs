using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using ElneRel.SmartDispo.BusinessObjects;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// One field of a form: its caption beside the editor FormFieldControlDataTemplateSelector
    /// picks for it, a static text, or a group box that holds its sub-fields in a panel of its own.
    /// In the form editor the DragDropPanelAdorner moves, cuts, copies, deletes and sets it up.
    /// </summary>
    public class FormFieldControl : UserControl
    {
        public static readonly DependencyProperty FieldProperty = DependencyProperty.Register("Field", typeof(FormField), typeof(FormFieldControl),
            new PropertyMetadata(null, (o, e) => ((FormFieldControl)o).BuildContent()));

        private ContentControl captionHost;
        private TextBox captionEditor;

        public FormField Field
        {
            get { return (FormField)GetValue(FieldProperty); }
            set { SetValue(FieldProperty, value); }
        }

        /// <summary>
        /// The viewer that shows the field; null while the control is only dragged from the
        /// toolbox.
        /// </summary>
        public FormViewer Viewer { get; set; }

        public bool EditMode { get; set; }

        /// <summary>
        /// The element that shows the field: a GroupBox for a group, a TextBlock for a static text,
        /// else the editor of the value.
        /// </summary>
        public FrameworkElement FieldControlContent { get; private set; }

        internal void BuildContent()
        {
            captionEditor = null;
            FieldControlContent = null;
            Content = null;
            if (Field == null)
            {
                return;
            }
            captionHost = new ContentControl() { Content = CreateCaption(), Focusable = false };
            if (Field.IsContainer)
            {
                GroupBox box = new GroupBox() { Header = captionHost, Margin = new Thickness(0, 2, 0, 2) };
                if (Viewer != null)
                {
                    box.Content = Viewer.CreatePanel(Field, Field.SubFields);
                }
                FieldControlContent = box;
                Content = box;
            }
            else if (Field.ConfigObject.ContainerType == FormFieldConfigContainerType.ctStaticText)
            {
                FieldControlContent = (FrameworkElement)captionHost.Content;
                Content = captionHost;
            }
            else
            {
                ContentControl editor = new ContentControl() { Content = Field, ContentTemplateSelector = new FormFieldControlDataTemplateSelector(), Focusable = false };
                captionHost.Width = 180;
                DockPanel.SetDock(captionHost, Dock.Left);
                DockPanel line = new DockPanel() { Margin = new Thickness(0, 2, 0, 2) };
                line.Children.Add(captionHost);
                line.Children.Add(editor);
                FieldControlContent = editor;
                Content = line;
            }
        }

        private TextBlock CreateCaption()
        {
            TextBlock caption = new TextBlock() { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
            caption.SetBinding(TextBlock.TextProperty, new Binding("ConfigObject.Caption.Default") { Source = Field });
            if (Field.ConfigObject.Mandatory)
            {
                caption.FontWeight = FontWeights.Bold;
            }
            return caption;
        }

        /// <summary>
        /// Turns the caption into a text box; Enter or leaving it ends the editing.
        /// </summary>
        public void ActivateEditCaption()
        {
            if (captionHost == null || captionEditor != null)
            {
                return;
            }
            captionEditor = new TextBox() { MinWidth = 120 };
            captionEditor.SetBinding(TextBox.TextProperty, new Binding("ConfigObject.Caption.Default") { Source = Field, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            captionEditor.LostKeyboardFocus += (s, e) => EndEditCaption();
            captionEditor.KeyDown += (s, e) => { if (e.Key == Key.Enter) EndEditCaption(); };
            captionHost.Content = captionEditor;
            captionEditor.Focus();
            captionEditor.SelectAll();
        }

        private void EndEditCaption()
        {
            if (captionEditor == null)
            {
                return;
            }
            captionEditor = null;
            captionHost.Content = CreateCaption();
            if (Field.ConfigObject.ContainerType == FormFieldConfigContainerType.ctStaticText && !Field.IsContainer)
            {
                FieldControlContent = (FrameworkElement)captionHost.Content;
            }
            InvalidateVisual();
        }

        /// <summary>
        /// How far from the left edge the caption being edited reaches, so the adorner leaves it
        /// free for the mouse; 0 while no caption is edited.
        /// </summary>
        public double GetEditCaptionWidth()
        {
            if (captionEditor == null || !captionEditor.IsLoaded)
            {
                return 0;
            }
            return captionEditor.TranslatePoint(new Point(captionEditor.ActualWidth, 0), this).X;
        }

        public void CopyAction()
        {
            FormEditor.SetClipboard(Field);
        }

        public void CutAction()
        {
            FormEditor.SetClipboard(Field);
            DeleteAction();
        }

        /// <summary>
        /// Takes the field out of its page or group and the control out of its panel.
        /// </summary>
        public void DeleteAction()
        {
            ObservableCollection<FormField> fields = Field.ParentIsField
                ? (Field.ParentField != null ? Field.ParentField.SubFields : null)
                : (Field.ParentPage != null ? Field.ParentPage.Fields : null);
            if (fields != null)
            {
                fields.Remove(Field);
            }
            if (DragDropPanel.CurrentSelected == this)
            {
                DragDropPanel.CurrentSelected = null;
            }
            Panel panel = Parent as Panel;
            if (panel != null)
            {
                panel.Children.Remove(this);
            }
        }

        /// <summary>
        /// Opens the settings of the field and shows it again with them.
        /// </summary>
        public void EditAction()
        {
            FormFieldSettingsWindow window = new FormFieldSettingsWindow() { Owner = Window.GetWindow(this), Field = Field };
            window.ShowDialog();
            BuildContent();
        }
    }
}
