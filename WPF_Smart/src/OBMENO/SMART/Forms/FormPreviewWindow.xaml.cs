/*
 * A WPF window that shows a live preview of a Form in an embedded WebView2 and reloads the page
 * when anything in the form changes. Property and collection change events are subscribed on the
 * form, its pages, fields, nested sub-fields, attributes and config objects, and every handler
 * just sets needReload. A 2-second DispatcherTimer then reloads at most once per tick, so a burst
 * of edits causes a single refresh. Window size, position, monitor and state are restored from
 * Model.Instance.Settings in the constructor and written back when the window closes, and closing
 * only hides the window.
 */
using ElneRel.SmartDispo.BusinessObjects;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using WPF_Smart;
using Form = ElneRel.SmartDispo.BusinessObjects.Form;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// Interaction logic for FormPreviewWindow.xaml
    /// </summary>
    public partial class FormPreviewWindow : Window
    {
        /// <summary>
        /// Dirty flag shared by all change handlers and the reload timer; true means the rendered
        /// page is out of date.
        /// </summary>
        private bool needReload;

        public FormPreviewWindow()
        {
            InitializeComponent();
            // Runs as async void and is not awaited, so the settings-based placement below
            // proceeds while WebView2 initialisation is still pending.
            this.InitializeAsync();
            // Placement is restored only when both the saved window state and the saved monitor
            // index are present; otherwise the XAML defaults stay.
            if (Model.Instance.Settings.FormPreviewWindowState != null)
            {
                if (Model.Instance.Settings.FormPreviewWindowMonitorIndex != null)
                {
                    Screen screen = null;
                    // A saved index outside the current screen list, for example after a monitor
                    // was removed, falls back to the primary screen.
                    if (Model.Instance.Settings.FormPreviewWindowMonitorIndex.Value >= 0 && Model.Instance.Settings.FormPreviewWindowMonitorIndex.Value < Screen.AllScreens.Length)
                    {
                        screen = Screen.AllScreens[Model.Instance.Settings.FormPreviewWindowMonitorIndex.Value];
                    }
                    else
                    {
                        foreach (Screen scr in Screen.AllScreens)
                        {
                            if (scr.Primary)
                            {
                                screen = scr;
                                break;
                            }
                        }
                    }

                    if (Model.Instance.Settings.FormPreviewWindowWidth != null)
                    {
                        this.Width = Model.Instance.Settings.FormPreviewWindowWidth.Value;
                    }

                    if (Model.Instance.Settings.FormPreviewWindowHeight != null)
                    {
                        this.Height = Model.Instance.Settings.FormPreviewWindowHeight.Value;
                    }

                    if (Model.Instance.Settings.FormPreviewWindowTop != null)
                    {
                        // Saved Top and Left are offsets from the monitor's bounds, so a stored
                        // Left of 100 on a screen whose bounds start at 1920 gives this.Left =
                        // 2020.
                        this.Top = screen.Bounds.Top + Model.Instance.Settings.FormPreviewWindowTop.Value;
                    }

                    if (Model.Instance.Settings.FormPreviewWindowLeft != null)
                    {
                        this.Left = screen.Bounds.Left + Model.Instance.Settings.FormPreviewWindowLeft.Value;
                    }

                    this.WindowState = Model.Instance.Settings.FormPreviewWindowState.Value;
                }
            }
        }

        private async void InitializeAsync()
        {
            // The core WebView2 must exist before the resource loader, event hook and Source
            // assignment below can use webView.CoreWebView2.
            await webView.EnsureCoreWebView2Async(await WPF_Smart.QRCreator.WebViewLoader.GetEnvironment());
            new FormPreviewResourceLoader(webView.CoreWebView2, this);
            // The loading indicator is hidden once the DOM is loaded, both after the first
            // navigation and after each timer-driven reload.
            webView.CoreWebView2.DOMContentLoaded += (sen, ev) => { cLoading.Visibility = Visibility.Hidden; };

            this.webView.Source = new Uri("http://localhost/render");

            // This constructor overload starts the timer immediately. Each 2-second tick checks
            // the flag: five edits within one interval lead to one Reload, after which the flag is
            // cleared.
            DispatcherTimer t = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Normal, (o, e) =>
            {
                if (this.needReload)
                {
                    // The indicator is shown again before reloading and hidden by the
                    // DOMContentLoaded handler above.
                    cLoading.Visibility = Visibility.Visible;
                    this.webView.Reload();
                }
                this.needReload = false;
            }, this.Dispatcher);
        }


        public Form Form
        {
            get { return (Form)GetValue(FormProperty); }
            set { SetValue(FormProperty, value); }
        }
        // Using a DependencyProperty as the backing store for Form.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FormProperty =
            DependencyProperty.Register("Form", typeof(Form), typeof(FormPreviewWindow)
                , new PropertyMetadata(null, (o, e) => { (o as FormPreviewWindow).FormChanged(e.OldValue as Form, e.NewValue as Form); }));

        /// <summary>
        /// Detaches every handler from the previous form before attaching to the new one, so edits
        /// to a form no longer shown cannot trigger reloads. Either argument may be null when the
        /// property is cleared or first set.
        /// </summary>
        private void FormChanged(Form oldForm, Form newForm)
        {
            if (oldForm != null)
            {
                // The handlers removed here must be exactly those added in the branch below, or
                // the old form keeps a reference to this window and keeps setting the flag.
                oldForm.Pages.CollectionChanged -= Pages_CollectionChanged;
                this.unhookPages(oldForm);
                oldForm.PropertyChanged -= NewForm_PropertyChanged;
            }

            if (newForm != null)
            {
                newForm.Pages.CollectionChanged += Pages_CollectionChanged;
                this.hookPages(newForm);
                newForm.PropertyChanged += NewForm_PropertyChanged;
            }

            // Any assignment, including setting the form to null, schedules a reload.
            this.needReload = true;
        }

        private void NewForm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.needReload = true;
        }

        /// <summary>
        /// Subscribes each page, its config object and its Fields collection, then all fields of
        /// the page, so additions and removals of fields are tracked as well as property edits.
        /// Mirrored exactly by unhookPages.
        /// </summary>
        private void hookPages(Form form)
        {
            foreach (FormPage page in form.Pages)
            {
                page.PropertyChanged += Page_PropertyChanged;
                // Pages use ConfigObject_PropertyChanged1 while fields use
                // ConfigObject_PropertyChanged; the matching unhook code must remove the same
                // handler it added.
                page.ConfigObject.PropertyChanged += ConfigObject_PropertyChanged1;
                page.Fields.CollectionChanged += Fields_CollectionChanged;
                this.hookFields(page);
            }
        }

        private void unhookPages(Form form)
        {
            foreach (FormPage page in form.Pages)
            {
                page.PropertyChanged -= Page_PropertyChanged;
                page.ConfigObject.PropertyChanged -= ConfigObject_PropertyChanged1;
                page.Fields.CollectionChanged -= Fields_CollectionChanged;
                this.unhookFields(page);
            }
        }

        /// <summary>
        /// Subscribes each field of a page, its attribute when one exists, its config object, and
        /// then its sub-fields recursively. Mirrored by unhookFields.
        /// </summary>
        private void hookFields(FormPage page)
        {
            foreach (FormField field in page.Fields)
            {
                field.PropertyChanged += Field_PropertyChanged;
                if (field.Attribute != null)
                {
                    field.Attribute.PropertyChanged += Attribute_PropertyChanged;
                }
                field.ConfigObject.PropertyChanged += ConfigObject_PropertyChanged;
                this.hookSubFields(field);
            }
        }

        private void Attribute_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.needReload = true;
        }

        private void unhookFields(FormPage page)
        {
            foreach (FormField field in page.Fields)
            {
                field.PropertyChanged -= Field_PropertyChanged;
                if (field.Attribute != null)
                {
                    field.Attribute.PropertyChanged -= Attribute_PropertyChanged;
                }
                field.ConfigObject.PropertyChanged -= ConfigObject_PropertyChanged;
                this.unhookSubFields(field);
            }
        }

        /// <summary>
        /// Only container fields have SubFields watched; the recursion walks nested containers to
        /// any depth, subscribing both the SubFields collection and each sub-field.
        /// </summary>
        private void hookSubFields(FormField field)
        {
            if (field.IsContainer)
            {
                field.SubFields.CollectionChanged += SubFields_CollectionChanged;
                foreach (FormField subField in field.SubFields)
                {
                    subField.PropertyChanged += Field_PropertyChanged;
                    if (subField.Attribute != null)
                    {
                        subField.Attribute.PropertyChanged += Attribute_PropertyChanged;
                    }
                    subField.ConfigObject.PropertyChanged += ConfigObject_PropertyChanged;
                    this.hookSubFields(subField);
                }
            }
        }

        /// <summary>
        /// Reverse of hookSubFields with the same recursion, so detaching a container also detaches
        /// everything nested inside it.
        /// </summary>
        private void unhookSubFields(FormField field)
        {
            if (field.IsContainer)
            {
                field.SubFields.CollectionChanged -= SubFields_CollectionChanged;
                foreach (FormField subField in field.SubFields)
                {
                    subField.PropertyChanged -= Field_PropertyChanged;
                    if (subField.Attribute != null)
                    {
                        subField.Attribute.PropertyChanged -= Attribute_PropertyChanged;
                    }
                    subField.ConfigObject.PropertyChanged -= ConfigObject_PropertyChanged;
                    this.unhookSubFields(subField);
                }
            }
        }

        private void ConfigObject_PropertyChanged1(object sender, PropertyChangedEventArgs e)
        {
            this.needReload = true;
        }

        /// <summary>
        /// Keeps subscriptions in step with a container's contents: removed sub-fields and their
        /// nested children are detached, added ones attached, and a reload is scheduled in either
        /// case. A Replace supplies both OldItems and NewItems and is handled by both branches.
        /// </summary>
        private void SubFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FormField field in e.OldItems)
                {
                    field.PropertyChanged -= Field_PropertyChanged;
                    if (field.Attribute != null)
                    {
                        field.Attribute.PropertyChanged -= Attribute_PropertyChanged;
                    }
                    field.ConfigObject.PropertyChanged -= ConfigObject_PropertyChanged;
                    this.unhookSubFields(field);
                }
            }
            if (e.NewItems != null)
            {
                foreach (FormField field in e.NewItems)
                {
                    field.PropertyChanged += Field_PropertyChanged;
                    if (field.Attribute != null)
                    {
                        field.Attribute.PropertyChanged += Attribute_PropertyChanged;
                    }
                    field.ConfigObject.PropertyChanged += ConfigObject_PropertyChanged;
                    this.hookSubFields(field);
                }
            }
            this.needReload = true;
        }

        private void ConfigObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.needReload = true;
        }

        private void Field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.needReload = true;
        }

        /// <summary>
        /// Same bookkeeping as SubFields_CollectionChanged but for a page's top-level field list.
        /// </summary>
        private void Fields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FormField field in e.OldItems)
                {
                    field.PropertyChanged -= Field_PropertyChanged;
                    if (field.Attribute != null)
                    {
                        field.Attribute.PropertyChanged -= Attribute_PropertyChanged;
                    }
                    field.ConfigObject.PropertyChanged -= ConfigObject_PropertyChanged;
                    this.unhookSubFields(field);
                }
            }
            if (e.NewItems != null)
            {
                foreach (FormField field in e.NewItems)
                {
                    field.PropertyChanged += Field_PropertyChanged;
                    if (field.Attribute != null)
                    {
                        field.Attribute.PropertyChanged += Attribute_PropertyChanged;
                    }
                    field.ConfigObject.PropertyChanged += ConfigObject_PropertyChanged;
                    this.hookSubFields(field);
                }
            }
            this.needReload = true;
        }

        private void Page_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.needReload = true;
        }

        /// <summary>
        /// Handles pages being added to or removed from the form, detaching or attaching each page
        /// with all its fields and sub-fields before flagging a reload.
        /// </summary>
        private void Pages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FormPage page in e.OldItems)
                {
                    page.PropertyChanged -= Page_PropertyChanged;
                    page.ConfigObject.PropertyChanged -= ConfigObject_PropertyChanged1;
                    page.Fields.CollectionChanged -= Fields_CollectionChanged;
                    this.unhookFields(page);
                }
            }
            if (e.NewItems != null)
            {
                foreach (FormPage page in e.NewItems)
                {
                    page.PropertyChanged += Page_PropertyChanged;
                    page.ConfigObject.PropertyChanged += ConfigObject_PropertyChanged1;
                    page.Fields.CollectionChanged += Fields_CollectionChanged;
                    this.hookFields(page);
                }
            }
            this.needReload = true;
        }

        public EntityBase Entity
        {
            get { return (EntityBase)GetValue(EntityProperty); }
            set { SetValue(EntityProperty, value); }
        }
        // Using a DependencyProperty as the backing store for Entity.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EntityProperty =
            DependencyProperty.Register("Entity", typeof(EntityBase), typeof(FormPreviewWindow), new PropertyMetadata(null, (o, e) => { (o as FormPreviewWindow).needReload = true; }));

        /// <summary>
        /// Saves the window state, then looks for the first monitor whose bounds contain the
        /// window's top-left corner and stores the position relative to it along with size. If no
        /// monitor contains that point, only the state is updated and the earlier geometry stays
        /// saved.
        /// </summary>
        private void formPreview_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Model.Instance.Settings.FormPreviewWindowState = this.WindowState;
            for (int idx = 0; idx < Screen.AllScreens.Length; idx++)
            {
                Screen scr = Screen.AllScreens[idx];
                // Left and Top are truncated to int, so fractional positions are rounded toward
                // zero before the containment test and the stored offsets.
                if (scr.Bounds.Contains(new System.Drawing.Point((int)this.Left, (int)this.Top)))
                {
                    Model.Instance.Settings.FormPreviewWindowMonitorIndex = idx;
                    Model.Instance.Settings.FormPreviewWindowLeft = (int)this.Left - scr.Bounds.Left;
                    Model.Instance.Settings.FormPreviewWindowTop = (int)this.Top - scr.Bounds.Top;
                    Model.Instance.Settings.FormPreviewWindowHeight = (int)this.Height;
                    Model.Instance.Settings.FormPreviewWindowWidth = (int)this.Width;
                    break;
                }
            }
            // Settings are persisted on every close, so the constructor of the next window reads
            // these values.
            Model.Instance.Settings.SaveSettings();
            this.Hide();
            // Cancelling the close keeps this instance alive after Hide, so the WebView, the timer
            // and the form subscriptions remain in place when the window is shown again.
            e.Cancel = true;
        }
    }
}
