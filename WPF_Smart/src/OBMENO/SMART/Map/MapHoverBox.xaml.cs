/*
 * Shows only the panel of this hover box that fits the data object attached to the GeoObject set
 * as its DataContext. When the DataContext changes, the handler moves from the old GeoObject's
 * OnDataObjectChanged event to the new one. Each later change of that object then sets every
 * panel's visibility from the type of the new value.
 */
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using WWS.Maps.GeoObjects;

namespace OBMENO.SMART.Map
{

    public partial class MapHoverBox : UserControl
    {
        public MapHoverBox()
        {
            InitializeComponent();
            DataContextChanged += MapHoverBox_DataContextChanged;
        }

        private void MapHoverBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            GeoObject oldGo = e.OldValue as GeoObject;
            if (oldGo != null)
            {
                // Unsubscribing stops a replaced GeoObject from still toggling the panels of this
                // box.
                oldGo.OnDataObjectChanged -= new RoutedPropertyChangedEventHandler<object>(Go_OnDataObjectChanged);
            }
            GeoObject go = DataContext as GeoObject;
            if (go != null)
            {
                go.OnDataObjectChanged += new RoutedPropertyChangedEventHandler<object>(Go_OnDataObjectChanged);
            }
        }

        private void Go_OnDataObjectChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // If the new value passes none of these tests, including when it is null, all panels
            // are collapsed.
            spAsset.Visibility = e.NewValue is Asset ? Visibility.Visible : Visibility.Collapsed;
            spTimestamp.Visibility = e.NewValue is TrackerTimestamp ? Visibility.Visible : Visibility.Collapsed;
            spLocation.Visibility = e.NewValue is Location ? Visibility.Visible : Visibility.Collapsed;
            spNavPoint.Visibility = e.NewValue is Location_NavPoint ? Visibility.Visible : Visibility.Collapsed;
            // Geofences are recognized by the exact string "Geofence" rather than by a type.
            spGeofence.Visibility = e.NewValue as string == "Geofence" ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
