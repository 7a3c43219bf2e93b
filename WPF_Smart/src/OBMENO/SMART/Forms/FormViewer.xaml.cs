using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using ElneRel.SmartDispo.BusinessObjects;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// Shows a form page by page with the values of its entity. In edit mode every page and group
    /// box is a DragDropPanel: fields are moved, dropped in from the toolbox and pasted, and each
    /// change is written back to the form's pages and fields.
    /// </summary>
    public partial class FormViewer : UserControl
    {
        public static readonly DependencyProperty FormProperty = DependencyProperty.Register("Form", typeof(Form), typeof(FormViewer),
            new PropertyMetadata(null, (o, e) => ((FormViewer)o).FormChanged()));

        public static readonly DependencyProperty EntityProperty = DependencyProperty.Register("Entity", typeof(EntityBase), typeof(FormViewer),
            new PropertyMetadata(null, (o, e) => ((FormViewer)o).EntityChanged()));

        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode", typeof(bool), typeof(FormViewer),
            new PropertyMetadata(false, (o, e) => ((FormViewer)o).Build()));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(FormViewer),
            new PropertyMetadata(false, (o, e) => ((FormViewer)o).IsEditable = !(bool)e.NewValue));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(FormViewer),
            new PropertyMetadata(true));

        private double viewPosition;

        public FormViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The form shown; its parent links are set again so every field reaches its form.
        /// </summary>
        public Form Form
        {
            get { return (Form)GetValue(FormProperty); }
            set { SetValue(FormProperty, value); }
        }

        /// <summary>
        /// The entity whose values the fields show and edit.
        /// </summary>
        public EntityBase Entity
        {
            get { return (EntityBase)GetValue(EntityProperty); }
            set { SetValue(EntityProperty, value); }
        }

        /// <summary>
        /// Design mode of the form editor: the layout can be changed, the values are not edited.
        /// </summary>
        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        /// <summary>
        /// Values are shown but not changed.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            private set { SetValue(IsEditableProperty, value); }
        }

        public void StoreViewPosition()
        {
            viewPosition = scroll.VerticalOffset;
        }

        /// <summary>
        /// Scrolls back to the stored position once the rebuilt pages are laid out.
        /// </summary>
        public void RestoreViewPosition()
        {
            double position = viewPosition;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Action(() => scroll.ScrollToVerticalOffset(position)));
        }

        private void FormChanged()
        {
            if (Form != null)
            {
                Form.UpdateParentsTree();
            }
            EntityChanged();
            Build();
        }

        private void EntityChanged()
        {
            if (Form != null && Entity != null)
            {
                Form.Entity = Entity;
            }
        }

        /// <summary>
        /// Builds the pages of the form, each with its caption and its fields.
        /// </summary>
        private void Build()
        {
            pagesPanel.Children.Clear();
            if (Form == null)
            {
                return;
            }
            foreach (FormPage page in Form.Pages.OrderBy(p => p.Position).ToList())
            {
                FrameworkElement caption;
                if (EditMode)
                {
                    TextBox box = new TextBox() { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 2) };
                    box.SetBinding(TextBox.TextProperty, new Binding("ConfigObject.Caption.Default") { Source = page, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    caption = box;
                }
                else
                {
                    TextBlock text = new TextBlock() { FontWeight = FontWeights.Bold, FontSize = 14, Margin = new Thickness(0, 8, 0, 2) };
                    text.SetBinding(TextBlock.TextProperty, new Binding("ConfigObject.Caption.Default") { Source = page });
                    caption = text;
                }
                pagesPanel.Children.Add(caption);
                pagesPanel.Children.Add(CreatePanel(page, page.Fields));
                if (EditMode)
                {
                    Button delete = new Button() { Content = "Abschnitt entfernen", HorizontalAlignment = HorizontalAlignment.Left, Tag = page };
                    delete.Click += DeletePage_Click;
                    pagesPanel.Children.Add(delete);
                }
            }
            if (EditMode)
            {
                Button add = new Button() { Content = "Abschnitt hinzufügen", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 10, 0, 0) };
                add.Click += AddPage_Click;
                pagesPanel.Children.Add(add);
            }
        }

        /// <summary>
        /// A panel holding the controls of the given fields in their order; owner is the page or
        /// the group box field the fields belong to.
        /// </summary>
        internal DragDropPanel CreatePanel(object owner, ObservableCollection<FormField> fields)
        {
            DragDropPanel panel = new DragDropPanel() { EditMode = EditMode, Tag = owner, Margin = new Thickness(2) };
            foreach (FormField field in fields.OrderBy(f => f.Position).ToList())
            {
                panel.Children.Add(CreateFieldControl(field));
            }
            if (EditMode)
            {
                panel.ElementCollectionChanged += Panel_ElementCollectionChanged;
                panel.InsertClipboardElement += (position) => InsertClipboard(panel, position);
            }
            return panel;
        }

        private FormFieldControl CreateFieldControl(FormField field)
        {
            return new FormFieldControl() { Viewer = this, EditMode = EditMode, Field = field };
        }

        /// <summary>
        /// A control dropped in from the toolbox (e) is made part of this viewer first; then the
        /// panel's order is written back to its page or group.
        /// </summary>
        private void Panel_ElementCollectionChanged(object sender, object e)
        {
            FormFieldControl added = e as FormFieldControl;
            if (added != null)
            {
                added.Viewer = this;
                added.EditMode = EditMode;
                added.BuildContent();
            }
            SyncPanel((DragDropPanel)sender);
        }

        private void InsertClipboard(DragDropPanel panel, int position)
        {
            FormField field = FormEditor.GetClipboard();
            if (field == null)
            {
                return;
            }
            panel.Children.Insert(System.Math.Min(position, panel.Children.Count), CreateFieldControl(field));
            SyncPanel(panel);
        }

        /// <summary>
        /// The fields of the panel's page or group become the fields of its controls, in the order
        /// shown.
        /// </summary>
        internal void SyncPanel(DragDropPanel panel)
        {
            FormPage page = panel.Tag as FormPage;
            FormField group = panel.Tag as FormField;
            ObservableCollection<FormField> fields = page != null ? page.Fields : group.SubFields;
            fields.Clear();
            int position = 0;
            foreach (UIElement child in panel.Children)
            {
                FormFieldControl control = child as FormFieldControl;
                if (control == null)
                {
                    continue;
                }
                FormField field = control.Field;
                field.Position = position++;
                field.ParentIsField = group != null;
                field.ParentField = group;
                field.ParentPage = page;
                fields.Add(field);
                field.UpdateParentsTree();
            }
        }

        private void AddPage_Click(object sender, RoutedEventArgs e)
        {
            FormPage page = new FormPage() { FormID = Form.FormID, Position = Form.Pages.Count, Form = Form };
            page.Name = "Page" + Form.Pages.Count.ToString();
            page.ConfigObject.Caption.Default = "Abschnitt " + (Form.Pages.Count + 1).ToString();
            Form.Pages.Add(page);
            Build();
        }

        private void DeletePage_Click(object sender, RoutedEventArgs e)
        {
            Form.Pages.Remove((FormPage)((Button)sender).Tag);
            Build();
        }

        /// <summary>
        /// Adds an empty entry to a list field.
        /// </summary>
        private void AddListEntry_Click(object sender, RoutedEventArgs e)
        {
            FormField field = ((FrameworkElement)sender).DataContext as FormField;
            if (field != null && field.Attribute != null)
            {
                field.Attribute.AddAttribute(new Attribute() { AttributeTypeID = field.Attribute.AttributeType.AttributeTypeID });
            }
        }
    }
}
