#pragma warning disable 1591

namespace WPF_Smart.Controls {
    
    
    /// <summary>
    /// SettingsControl
    /// </summary>
    public partial class SettingsControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 26 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'instance'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal WPF_Smart.Controls.SettingsControl settingscontrol;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'instance'" in Typ "'SettingsControl'"
        
        
        #line 30 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'SettingsTabControl'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TabControl SettingsTabControl;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'SettingsTabControl'" in Typ "'SettingsControl'"
        
        
        #line 77 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioVeryBig'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioVeryBig;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioVeryBig'" in Typ "'SettingsControl'"
        
        
        #line 78 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioBigger'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioBigger;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioBigger'" in Typ "'SettingsControl'"
        
        
        #line 79 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioBig'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioBig;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioBig'" in Typ "'SettingsControl'"
        
        
        #line 80 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioNormal'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioNormal;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioNormal'" in Typ "'SettingsControl'"
        
        
        #line 81 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioSmall'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioSmall;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioSmall'" in Typ "'SettingsControl'"
        
        
        #line 82 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioSmaller'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioSmaller;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioSmaller'" in Typ "'SettingsControl'"
        
        
        #line 83 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioVerySmall'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioVerySmall;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioVerySmall'" in Typ "'SettingsControl'"
        
        
        #line 186 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'daysyellowbox'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox daysyellowbox;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'daysyellowbox'" in Typ "'SettingsControl'"
        
        
        #line 187 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'daysredbox'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox daysredbox;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'daysredbox'" in Typ "'SettingsControl'"
        
        
        #line 188 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'hoursyellowbox'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox hoursyellowbox;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'hoursyellowbox'" in Typ "'SettingsControl'"
        
        
        #line 189 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'hoursredbox'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox hoursredbox;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'hoursredbox'" in Typ "'SettingsControl'"
        
        
        #line 193 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioPerErpID'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioPerErpID;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioPerErpID'" in Typ "'SettingsControl'"
        
        
        #line 194 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioPerAssetName'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioPerAssetName;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioPerAssetName'" in Typ "'SettingsControl'"
        
        
        #line 219 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_reserved'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_reserved;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_reserved'" in Typ "'SettingsControl'"
        
        
        #line 222 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_fixreserved'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_fixreserved;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_fixreserved'" in Typ "'SettingsControl'"
        
        
        #line 225 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_delivered'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_delivered;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_delivered'" in Typ "'SettingsControl'"
        
        
        #line 228 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_maintenance'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_maintenance;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_maintenance'" in Typ "'SettingsControl'"
        
        
        #line 231 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_transport'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_transport;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_transport'" in Typ "'SettingsControl'"
        
        
        #line 234 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_released'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_released;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_released'" in Typ "'SettingsControl'"
        
        
        #line 237 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_tracking1'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_tracking1;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_tracking1'" in Typ "'SettingsControl'"
        
        
        #line 240 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_tracking2'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_tracking2;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_tracking2'" in Typ "'SettingsControl'"
        
        
        #line 243 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_span1'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_span1;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_span1'" in Typ "'SettingsControl'"
        
        
        #line 246 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_span2'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_span2;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_span2'" in Typ "'SettingsControl'"
        
        
        #line 249 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_ok'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_ok;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_ok'" in Typ "'SettingsControl'"
        
        
        #line 252 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_warning'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_warning;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_warning'" in Typ "'SettingsControl'"
        
        
        #line 255 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_error'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.ColorPicker cp_error;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'cp_error'" in Typ "'SettingsControl'"
        
        
        #line 262 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ResetColorsButton'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button ResetColorsButton;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ResetColorsButton'" in Typ "'SettingsControl'"
        
        
        #line 272 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioNoLocationSize'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioNoLocationSize;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioNoLocationSize'" in Typ "'SettingsControl'"
        
        
        #line 273 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioLocationSize'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioLocationSize;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioLocationSize'" in Typ "'SettingsControl'"
        
        
        #line 275 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxLocationRadius'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox BoxLocationRadius;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxLocationRadius'" in Typ "'SettingsControl'"
        
        
        #line 284 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxAutomaticLocationAccuracy'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox BoxAutomaticLocationAccuracy;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxAutomaticLocationAccuracy'" in Typ "'SettingsControl'"
        
        
        #line 299 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioNoAutomaticLocation'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioNoAutomaticLocation;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioNoAutomaticLocation'" in Typ "'SettingsControl'"
        
        
        #line 300 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioAutomaticLocation'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioAutomaticLocation;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioAutomaticLocation'" in Typ "'SettingsControl'"
        
        
        #line 312 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'AssetTab'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TabItem AssetTab;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'AssetTab'" in Typ "'SettingsControl'"
        
        
        #line 324 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'CheckEditNewAsset'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.CheckBox CheckEditNewAsset;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'CheckEditNewAsset'" in Typ "'SettingsControl'"
        
        
        #line 330 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'CheckEditNewAssetType'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.CheckBox CheckEditNewAssetType;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'CheckEditNewAssetType'" in Typ "'SettingsControl'"
        
        
        #line 434 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'geofenceMap'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal OBMENO.SMART.Map.MapDockControl geofenceMap;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'geofenceMap'" in Typ "'SettingsControl'"
        
        
        #line 497 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'TrackerTab'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TabItem TrackerTab;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'TrackerTab'" in Typ "'SettingsControl'"
        
        
        #line 500 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'AssetWorkTimeSheet'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal WPF_Smart.WorkTimeAssetShiftControl AssetWorkTimeSheet;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'AssetWorkTimeSheet'" in Typ "'SettingsControl'"
        
        
        #line 533 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioClipOPH'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioClipOPH;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioClipOPH'" in Typ "'SettingsControl'"
        
        
        #line 534 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioNoClip'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioNoClip;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioNoClip'" in Typ "'SettingsControl'"
        
        
        #line 536 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioSortTAInParts'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioSortTAInParts;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioSortTAInParts'" in Typ "'SettingsControl'"
        
        
        #line 537 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioSortTAAll'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioSortTAAll;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioSortTAAll'" in Typ "'SettingsControl'"
        
        
        #line 592 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'SnapToCombo'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.ComboBox SnapToCombo;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'SnapToCombo'" in Typ "'SettingsControl'"
        
        
        #line 626 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'locationcombo'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal WPF_Smart.LocationComboControl locationcombo;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'locationcombo'" in Typ "'SettingsControl'"
        
        
        #line 629 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonClearDefault'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button ButtonClearDefault;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonClearDefault'" in Typ "'SettingsControl'"
        
        
        #line 639 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'PickLater'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton PickLater;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'PickLater'" in Typ "'SettingsControl'"
        
        
        #line 640 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'PickDirect'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton PickDirect;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'PickDirect'" in Typ "'SettingsControl'"
        
        
        #line 645 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'DelayCombo'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.ComboBox DelayCombo;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'DelayCombo'" in Typ "'SettingsControl'"
        
        
        #line 650 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'pickuplocationcombo'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal WPF_Smart.LocationComboControl pickuplocationcombo;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'pickuplocationcombo'" in Typ "'SettingsControl'"
        
        
        #line 653 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonClearPickup'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button ButtonClearPickup;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonClearPickup'" in Typ "'SettingsControl'"
        
        
        #line 662 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioSyncDispo'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioSyncDispo;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioSyncDispo'" in Typ "'SettingsControl'"
        
        
        #line 663 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioNotSyncDispo'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.RadioButton RadioNotSyncDispo;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'RadioNotSyncDispo'" in Typ "'SettingsControl'"
        
        
        #line 688 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ClearLocationOnNew'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.CheckBox ClearLocationOnNew;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ClearLocationOnNew'" in Typ "'SettingsControl'"
        
        
        #line 728 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'buttonSaveMask'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button buttonSaveMask;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'buttonSaveMask'" in Typ "'SettingsControl'"
        
        
        #line 750 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonHelpForMask'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button ButtonHelpForMask;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonHelpForMask'" in Typ "'SettingsControl'"
        
        
        #line 781 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ERPHelpPopup'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Primitives.Popup ERPHelpPopup;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ERPHelpPopup'" in Typ "'SettingsControl'"
        
        
        #line 784 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxERPMask'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox BoxERPMask;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxERPMask'" in Typ "'SettingsControl'"
        
        
        #line 788 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxERPHelp'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox BoxERPHelp;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxERPHelp'" in Typ "'SettingsControl'"
        
        
        #line 810 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonONHelpForMask'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button ButtonONHelpForMask;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonONHelpForMask'" in Typ "'SettingsControl'"
        
        
        #line 832 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ONHelpPopup'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Primitives.Popup ONHelpPopup;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ONHelpPopup'" in Typ "'SettingsControl'"
        
        
        #line 835 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxON'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox BoxON;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxON'" in Typ "'SettingsControl'"
        
        
        #line 848 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'buttonSaveONScheme'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button buttonSaveONScheme;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'buttonSaveONScheme'" in Typ "'SettingsControl'"
        
        
        #line 859 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonDNHelpForMask'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button ButtonDNHelpForMask;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonDNHelpForMask'" in Typ "'SettingsControl'"
        
        
        #line 881 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'DNHelpPopup'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Primitives.Popup DNHelpPopup;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'DNHelpPopup'" in Typ "'SettingsControl'"
        
        
        #line 884 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxDN'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox BoxDN;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxDN'" in Typ "'SettingsControl'"
        
        
        #line 897 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'buttonSaveDNScheme'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button buttonSaveDNScheme;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'buttonSaveDNScheme'" in Typ "'SettingsControl'"
        
        
        #line 908 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonSTHelpForMask'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button ButtonSTHelpForMask;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'ButtonSTHelpForMask'" in Typ "'SettingsControl'"
        
        
        #line 930 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'STHelpPopup'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Primitives.Popup STHelpPopup;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'STHelpPopup'" in Typ "'SettingsControl'"
        
        
        #line 932 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxST'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox BoxST;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'BoxST'" in Typ "'SettingsControl'"
        
        
        #line 942 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'buttonSaveSTScheme'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button buttonSaveSTScheme;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'buttonSaveSTScheme'" in Typ "'SettingsControl'"
        
        
        #line 946 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'pbSMTP'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.PasswordBox pbSMTP;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'pbSMTP'" in Typ "'SettingsControl'"
        
        
        #line 952 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'btSaveSMTP'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button btSaveSMTP;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'btSaveSMTP'" in Typ "'SettingsControl'"
        
        
        #line 954 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'tbTestMail'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox tbTestMail;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'tbTestMail'" in Typ "'SettingsControl'"
        
        
        #line 977 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'btSelectReportLogo'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button btSelectReportLogo;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'btSelectReportLogo'" in Typ "'SettingsControl'"
        
        
        #line 980 "..\..\..\Controls\SettingsControl.xaml"
#pragma warning disable 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'btDeleteReportLogo'" in Typ "'SettingsControl'"
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Button btDeleteReportLogo;
        
        #line default
        #line hidden
#pragma warning restore 1591 // Nichtordnungsgemäße XML-Kommentarwarnung für sichtbares Element "'btDeleteReportLogo'" in Typ "'SettingsControl'"
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Smart;component/controls/settingscontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Controls\SettingsControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.settingscontrol = ((WPF_Smart.Controls.SettingsControl)(target));
            return;
            case 2:
            this.SettingsTabControl = ((System.Windows.Controls.TabControl)(target));
            return;
            case 3:
            this.RadioVeryBig = ((System.Windows.Controls.RadioButton)(target));
            
            #line 77 "..\..\..\Controls\SettingsControl.xaml"
            this.RadioVeryBig.Click += new System.Windows.RoutedEventHandler(this.RadioVeryBig_Click);
            
            #line default
            #line hidden
            return;
            case 4:
            this.RadioBigger = ((System.Windows.Controls.RadioButton)(target));
            
            #line 78 "..\..\..\Controls\SettingsControl.xaml"
            this.RadioBigger.Click += new System.Windows.RoutedEventHandler(this.RadioBigger_Click);
            
            #line default
            #line hidden
            return;
            case 5:
            this.RadioBig = ((System.Windows.Controls.RadioButton)(target));
            
            #line 79 "..\..\..\Controls\SettingsControl.xaml"
            this.RadioBig.Click += new System.Windows.RoutedEventHandler(this.RadioBig_Click);
            
            #line default
            #line hidden
            return;
            case 6:
            this.RadioNormal = ((System.Windows.Controls.RadioButton)(target));
            
            #line 80 "..\..\..\Controls\SettingsControl.xaml"
            this.RadioNormal.Click += new System.Windows.RoutedEventHandler(this.RadioNormal_Click);
            
            #line default
            #line hidden
            return;
            case 7:
            this.RadioSmall = ((System.Windows.Controls.RadioButton)(target));
            
            #line 81 "..\..\..\Controls\SettingsControl.xaml"
            this.RadioSmall.Click += new System.Windows.RoutedEventHandler(this.RadioSmall_Click);
            
            #line default
            #line hidden
            return;
            case 8:
            this.RadioSmaller = ((System.Windows.Controls.RadioButton)(target));
            
            #line 82 "..\..\..\Controls\SettingsControl.xaml"
            this.RadioSmaller.Click += new System.Windows.RoutedEventHandler(this.RadioSmaller_Click);
            
            #line default
            #line hidden
            return;
            case 9:
            this.RadioVerySmall = ((System.Windows.Controls.RadioButton)(target));
            
            #line 83 "..\..\..\Controls\SettingsControl.xaml"
            this.RadioVerySmall.Click += new System.Windows.RoutedEventHandler(this.RadioVerySmall_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            this.daysyellowbox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 11:
            this.daysredbox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 12:
            this.hoursyellowbox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 13:
            this.hoursredbox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 14:
            this.RadioPerErpID = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 15:
            this.RadioPerAssetName = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 16:
            this.cp_reserved = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 17:
            this.cp_fixreserved = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 18:
            this.cp_delivered = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 19:
            this.cp_maintenance = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 20:
            this.cp_transport = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 21:
            this.cp_released = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 22:
            this.cp_tracking1 = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 23:
            this.cp_tracking2 = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 24:
            this.cp_span1 = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 25:
            this.cp_span2 = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 26:
            this.cp_ok = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 27:
            this.cp_warning = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 28:
            this.cp_error = ((Xceed.Wpf.Toolkit.ColorPicker)(target));
            return;
            case 29:
            this.ResetColorsButton = ((System.Windows.Controls.Button)(target));
            
            #line 262 "..\..\..\Controls\SettingsControl.xaml"
            this.ResetColorsButton.Click += new System.Windows.RoutedEventHandler(this.ResetColorsButton_Click);
            
            #line default
            #line hidden
            return;
            case 30:
            this.RadioNoLocationSize = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 31:
            this.RadioLocationSize = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 32:
            this.BoxLocationRadius = ((System.Windows.Controls.TextBox)(target));
            
            #line 275 "..\..\..\Controls\SettingsControl.xaml"
            this.BoxLocationRadius.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.BoxLocationRadius_TextChanged);
            
            #line default
            #line hidden
            return;
            case 33:
            this.BoxAutomaticLocationAccuracy = ((System.Windows.Controls.TextBox)(target));
            return;
            case 34:
            this.RadioNoAutomaticLocation = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 35:
            this.RadioAutomaticLocation = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 36:
            this.AssetTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 37:
            this.CheckEditNewAsset = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 38:
            this.CheckEditNewAssetType = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 39:
            this.geofenceMap = ((OBMENO.SMART.Map.MapDockControl)(target));
            return;
            case 40:
            this.TrackerTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 41:
            
            #line 505 "..\..\..\Controls\SettingsControl.xaml"
            ((System.Windows.Controls.TextBox)(target)).TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextBox_TextChanged);
            
            #line default
            #line hidden
            return;
            case 42:
            this.AssetWorkTimeSheet = ((WPF_Smart.WorkTimeAssetShiftControl)(target));
            return;
            case 43:
            this.RadioClipOPH = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 44:
            this.RadioNoClip = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 45:
            this.RadioSortTAInParts = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 46:
            this.RadioSortTAAll = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 47:
            this.SnapToCombo = ((System.Windows.Controls.ComboBox)(target));
            
            #line 592 "..\..\..\Controls\SettingsControl.xaml"
            this.SnapToCombo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.SnapToCombo_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 48:
            this.locationcombo = ((WPF_Smart.LocationComboControl)(target));
            return;
            case 49:
            this.ButtonClearDefault = ((System.Windows.Controls.Button)(target));
            
            #line 629 "..\..\..\Controls\SettingsControl.xaml"
            this.ButtonClearDefault.Click += new System.Windows.RoutedEventHandler(this.ButtonClearDefault_Click);
            
            #line default
            #line hidden
            return;
            case 50:
            this.PickLater = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 51:
            this.PickDirect = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 52:
            this.DelayCombo = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 53:
            this.pickuplocationcombo = ((WPF_Smart.LocationComboControl)(target));
            return;
            case 54:
            this.ButtonClearPickup = ((System.Windows.Controls.Button)(target));
            
            #line 653 "..\..\..\Controls\SettingsControl.xaml"
            this.ButtonClearPickup.Click += new System.Windows.RoutedEventHandler(this.ButtonClearPickup_Click);
            
            #line default
            #line hidden
            return;
            case 55:
            this.RadioSyncDispo = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 56:
            this.RadioNotSyncDispo = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 57:
            this.ClearLocationOnNew = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 58:
            this.buttonSaveMask = ((System.Windows.Controls.Button)(target));
            
            #line 728 "..\..\..\Controls\SettingsControl.xaml"
            this.buttonSaveMask.Click += new System.Windows.RoutedEventHandler(this.buttonSaveMask_Click);
            
            #line default
            #line hidden
            return;
            case 59:
            this.ButtonHelpForMask = ((System.Windows.Controls.Button)(target));
            
            #line 750 "..\..\..\Controls\SettingsControl.xaml"
            this.ButtonHelpForMask.Click += new System.Windows.RoutedEventHandler(this.ButtonHelpForMask_Click);
            
            #line default
            #line hidden
            return;
            case 60:
            this.ERPHelpPopup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 61:
            this.BoxERPMask = ((System.Windows.Controls.TextBox)(target));
            
            #line 784 "..\..\..\Controls\SettingsControl.xaml"
            this.BoxERPMask.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.BoxERPMask_TextChanged);
            
            #line default
            #line hidden
            return;
            case 62:
            this.BoxERPHelp = ((System.Windows.Controls.TextBox)(target));
            
            #line 788 "..\..\..\Controls\SettingsControl.xaml"
            this.BoxERPHelp.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.BoxERPHelp_TextChanged);
            
            #line default
            #line hidden
            return;
            case 63:
            this.ButtonONHelpForMask = ((System.Windows.Controls.Button)(target));
            
            #line 810 "..\..\..\Controls\SettingsControl.xaml"
            this.ButtonONHelpForMask.Click += new System.Windows.RoutedEventHandler(this.ButtonONHelpForMask_Click);
            
            #line default
            #line hidden
            return;
            case 64:
            this.ONHelpPopup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 65:
            this.BoxON = ((System.Windows.Controls.TextBox)(target));
            
            #line 835 "..\..\..\Controls\SettingsControl.xaml"
            this.BoxON.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.BoxON_TextChanged);
            
            #line default
            #line hidden
            return;
            case 66:
            this.buttonSaveONScheme = ((System.Windows.Controls.Button)(target));
            
            #line 848 "..\..\..\Controls\SettingsControl.xaml"
            this.buttonSaveONScheme.Click += new System.Windows.RoutedEventHandler(this.ButtonSaveONScheme_Click);
            
            #line default
            #line hidden
            return;
            case 67:
            this.ButtonDNHelpForMask = ((System.Windows.Controls.Button)(target));
            
            #line 859 "..\..\..\Controls\SettingsControl.xaml"
            this.ButtonDNHelpForMask.Click += new System.Windows.RoutedEventHandler(this.ButtonDNHelpForMask_Click);
            
            #line default
            #line hidden
            return;
            case 68:
            this.DNHelpPopup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 69:
            this.BoxDN = ((System.Windows.Controls.TextBox)(target));
            
            #line 884 "..\..\..\Controls\SettingsControl.xaml"
            this.BoxDN.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.BoxDN_TextChanged);
            
            #line default
            #line hidden
            return;
            case 70:
            this.buttonSaveDNScheme = ((System.Windows.Controls.Button)(target));
            
            #line 897 "..\..\..\Controls\SettingsControl.xaml"
            this.buttonSaveDNScheme.Click += new System.Windows.RoutedEventHandler(this.ButtonSaveDNScheme_Click);
            
            #line default
            #line hidden
            return;
            case 71:
            this.ButtonSTHelpForMask = ((System.Windows.Controls.Button)(target));
            
            #line 908 "..\..\..\Controls\SettingsControl.xaml"
            this.ButtonSTHelpForMask.Click += new System.Windows.RoutedEventHandler(this.ButtonSTHelpForMask_Click);
            
            #line default
            #line hidden
            return;
            case 72:
            this.STHelpPopup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 73:
            this.BoxST = ((System.Windows.Controls.TextBox)(target));
            
            #line 932 "..\..\..\Controls\SettingsControl.xaml"
            this.BoxST.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.BoxST_TextChanged);
            
            #line default
            #line hidden
            return;
            case 74:
            this.buttonSaveSTScheme = ((System.Windows.Controls.Button)(target));
            
            #line 942 "..\..\..\Controls\SettingsControl.xaml"
            this.buttonSaveSTScheme.Click += new System.Windows.RoutedEventHandler(this.ButtonSaveSTScheme_Click);
            
            #line default
            #line hidden
            return;
            case 75:
            this.pbSMTP = ((System.Windows.Controls.PasswordBox)(target));
            
            #line 946 "..\..\..\Controls\SettingsControl.xaml"
            this.pbSMTP.PasswordChanged += new System.Windows.RoutedEventHandler(this.PbSMTP_PasswordChanged);
            
            #line default
            #line hidden
            return;
            case 76:
            this.btSaveSMTP = ((System.Windows.Controls.Button)(target));
            
            #line 952 "..\..\..\Controls\SettingsControl.xaml"
            this.btSaveSMTP.Click += new System.Windows.RoutedEventHandler(this.BtSaveSMTP_Click);
            
            #line default
            #line hidden
            return;
            case 77:
            this.tbTestMail = ((System.Windows.Controls.TextBox)(target));
            return;
            case 78:
            this.btSelectReportLogo = ((System.Windows.Controls.Button)(target));
            
            #line 977 "..\..\..\Controls\SettingsControl.xaml"
            this.btSelectReportLogo.Click += new System.Windows.RoutedEventHandler(this.BtSelectReportLogo_Click);
            
            #line default
            #line hidden
            return;
            case 79:
            this.btDeleteReportLogo = ((System.Windows.Controls.Button)(target));
            
            #line 980 "..\..\..\Controls\SettingsControl.xaml"
            this.btDeleteReportLogo.Click += new System.Windows.RoutedEventHandler(this.BtDeleteReportLogo_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
