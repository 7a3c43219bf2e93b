/*
 * A user control that links its dependency properties to the TimestampListModel held in its
 * DataContext. New values of CurrentAsset, EditMode and SelectedTimestamp are pushed into the view
 * model through property-changed callbacks. A SelectedTimestamp change raised by the model is
 * written back into the control. Once loaded, the control hands its DataList grid to the model,
 * and the global view-period event makes both timelines recompute.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using ElneRel.SmartDispo.BusinessObjects;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for TimestampListControl.xaml
    /// </summary>
    public partial class TimestampListControl : UserControl
    {

        public TimestampListControl()
        {
            // InitializeComponent has to leave a TimestampListModel in DataContext, because the
            // subscription below goes through ViewModel and would fail on null.
            InitializeComponent();
            Model.Instance.ViewPeriodChanged += new RoutedEventHandler(Instance_ViewPeriodChanged);
            this.Loaded += new RoutedEventHandler(TimestampListControl_Loaded);
            // This subscription closes the selection loop. When the model's selection is written
            // back, the dependency property keeps an equal value, and WPF skips the change
            // callback for an unchanged value, so the round trip stops here.
            ViewModel.PropertyChanged +=ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)  // Listener auf die View Model Property
        {
            if (e.PropertyName == "SelectedTimestamp")
            {
                
                SelectedTimestamp = ViewModel.SelectedTimestamp;
            }
        }

        /// <summary>
        /// The named DataList element exists only after InitializeComponent, and it is handed over
        /// on Loaded. Until then the model has no grid to work with.
        /// </summary>
        private void TimestampListControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.DataList = DataList;
        }

        public static readonly DependencyProperty CurrentAssetProperty =
            DependencyProperty.Register("CurrentAsset", typeof(Asset), typeof(TimestampListControl), new PropertyMetadata(null, (o, e) => { (o as TimestampListControl).ViewModel.CurrentAsset = e.NewValue as Asset; }));

        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register("EditMode", typeof(bool), typeof(TimestampListControl), new PropertyMetadata(false, (o, e) => { (o as TimestampListControl).ViewModel.EditMode = (bool)e.NewValue; }));

        public static readonly DependencyProperty SelectedTimestampProperty =
            DependencyProperty.Register("SelectedTimestamp",
            typeof(TrackerTimestamp),
            typeof(TimestampListControl),
            new PropertyMetadata(null, (o, e) => { (o as TimestampListControl).ViewModel.SelectedTimestamp = e.NewValue as TrackerTimestamp; }));

        /// <summary>
        /// Unlike the other properties, this one has no change callback, so its value never reaches
        /// the view model.
        /// </summary>
        public static readonly DependencyProperty ReducedViewProperty =
            DependencyProperty.Register("ReducedView",
            typeof(bool),
            typeof(TimestampListControl),
            new PropertyMetadata(false));

        /// <summary>
        /// This is read fresh from DataContext on every access. If the DataContext is replaced,
        /// later calls reach the new model, but the PropertyChanged handler stays on the old one.
        /// </summary>
        public TimestampListModel ViewModel
        {
            get
            {
                return (this.DataContext as TimestampListModel);
            }
        }

        public Asset CurrentAsset
        {
            get { return (Asset)GetValue(CurrentAssetProperty); }
            set { SetValue(CurrentAssetProperty, value); }
        }

        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        public TrackerTimestamp SelectedTimestamp
        {
            get { return (TrackerTimestamp)GetValue(SelectedTimestampProperty); }
            set { SetValue(SelectedTimestampProperty, value); }
        }

        public bool ReducedView
        {
            get { return (bool)GetValue(ReducedViewProperty); }
            set { SetValue(ReducedViewProperty, value); }
        }

        /// <summary>
        /// Both timelines are told separately, so each one rebuilds for the new global period.
        /// </summary>
        private void Instance_ViewPeriodChanged(object sender, RoutedEventArgs e)
        {
            AxisTimeLine.PeriodChanged();
            AssetTimeLine.PeriodChanged();
        }

        public void CenterOn(TrackerTimestamp stamp)
        {
            DataList.BringDataItemIntoView(stamp, true);
        }
    }
}
