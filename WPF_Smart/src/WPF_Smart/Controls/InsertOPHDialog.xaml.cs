/*
 * Modal window that inserts a manual operating-hours reading for an asset. The caller calls Init
 * with a time, an hours value and the asset, then calls ShowDialogGetTimestmap. Edits in the text
 * box are parsed into NewOPH. On Save, CheckCorrect rejects a reading at a time that already has
 * one. When the new value would make the hours go down compared with the nearest earlier or later
 * reading, the user must confirm. Only then does NewTimestamp send a timestamp that carries an
 * OPHOURS attribute, and the dialog closes with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for InsertOPHDialog.xaml
    /// </summary>
    public partial class InsertOPHDialog : Window
    {
        public static readonly DependencyProperty TimeStampProperty = DependencyProperty.Register("TimeStamp", typeof(DateTime), typeof(InsertOPHDialog), new PropertyMetadata(default(DateTime)));
        public static readonly DependencyProperty NewOPHProperty = DependencyProperty.Register("NewOPH", typeof(double), typeof(InsertOPHDialog), new PropertyMetadata(0.0));

        /// <summary>
        /// Set while Init writes the text box, so the TextChanged handler does not reparse that
        /// text and overwrite the exact value that Init put in NewOPH.
        /// </summary>
        private bool initialising = false;

        private Asset _asset = null;
        private TrackerTimestamp result = null;
        
        public InsertOPHDialog()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Must run before the dialog is shown; without it _asset stays null, CheckCorrect returns
        /// false and Save never closes the dialog.
        /// </summary>
        public void Init(DateTime dt, double oph, Asset asset)
        {
            this.initialising = true;

            this.NewOPH = oph;
            this.TimeStamp = dt;
            // ToString and the handler's Double.TryParse both use the current culture, so this
            // text parses back.
            this.OPhoursBox.Text = oph.ToString();
            this._asset = asset;

            this.initialising = false;
        }

        public TrackerTimestamp ShowDialogGetTimestmap()
        {
            if (this.ShowDialog() == true)
            {
                return result;
            }
            return null;
        }

        #region Properties

        public DateTime TimeStamp
        {
            get { return (DateTime)this.GetValue(TimeStampProperty); }
            set { this.SetValue(TimeStampProperty, value); }
        }

        public double NewOPH
        {
            get { return (double)this.GetValue(NewOPHProperty); }
            set { this.SetValue(NewOPHProperty, value); }
        }

        /// <summary>
        /// Returns false without a server call when the asset has no tracker or the OPHOURS type is
        /// missing. Otherwise it returns true once the add call has finished, with that call's
        /// return value stored in result.
        /// </summary>
        private Boolean NewTimestamp(DateTime when, double oph, Asset asset)
        {
            // Neuen Timestamp anlegen
            if (asset == null)
            {
                return false;
            }
            if (asset.AssignedTrackers == null)
            {
                return false;
            }
            if (asset.AssignedTrackers.Count < 1)
            {
                return false;
            }

            TrackerTimestamp ts = new TrackerTimestamp();
            ts.TimestampLocal = when;
            ts.UserID = DataModel.Instance.CurrentUser.UserID;
            ts.Status = 0;
            ts.Asset = asset;
            ts.TrackerID = asset.AssignedTrackers[0].TrackerID;

            // Unlike a location correction, this timestamp gets no Location, Amount or relation;
            // the reading travels only in the attribute added below.
            ts.IsCorrection = true;

            // The attribute type is looked up by the fixed key OPHOURS for tracker entities; if it
            // is not found, Save fails silently.
            AttributeType attyp = Model.Instance.GetFixAttributeType("OPHOURS", EntityTypes.etTracker);
            if (attyp == null)
            {
                return false;
            }

            ElneRel.SmartDispo.BusinessObjects.Attribute attr = new ElneRel.SmartDispo.BusinessObjects.Attribute();
            attr.AttributeType = attyp;
            attr.DoubleAttribute = oph;
            ts.Attributes.Add(attr);

            result = Model.Instance.Client.AddTrackerTimestamp(ts);

            return true;
        }

        /// <summary>
        /// Returns true straight away when the asset has no timestamps at all, so the first reading
        /// needs no comparison.
        /// </summary>
        private Boolean CheckCorrect()
        {
            if (_asset == null)
            {
                return false;
            }
            if (_asset.Timestamps == null)
            {
                return true;
            }
            if (_asset.Timestamps.Count < 1)
            {
                return true;
            }
            // This tracker check is reached only when timestamps exist; an asset with no trackers
            // and no timestamps passes here and is then stopped in NewTimestamp.
            if (_asset.AssignedTrackers == null || _asset.AssignedTrackers.Count < 1)
            {
                MessageBox.Show((string)this.FindResource("NoTracker"), (string)this.FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            AttributeType attyp = Model.Instance.GetFixAttributeType("OPHOURS", EntityTypes.etTracker);
            if (attyp == null)
            {
                return false;
            }

            // The list holds time to hours, sorted by time; for duplicate times the first reading
            // found wins.
            System.Collections.Generic.SortedList<DateTime, double> slist = new System.Collections.Generic.SortedList<DateTime, double>();

            foreach (TrackerTimestamp ts in _asset.Timestamps)
            {
                if (ts != null)
                {
                    // Timestamps without an OPHOURS attribute, or whose value is null, are left
                    // out of the comparison.
                    var attr = ts.GetAttribute(attyp.AttributeTypeID);
                    if (attr != null)
                    {
                        if (attr.DoubleAttribute != null)
                        {
                            if (!slist.ContainsKey(ts.Timestamp))
                            {
                                slist.Add(ts.Timestamp, (double)attr.DoubleAttribute);

                                // Times are compared for exact equality, so a reading one tick
                                // apart is accepted.
                                if (ts.Timestamp == this.TimeStamp) // Gleicher Zeitpunkt ist nicht erlaubt
                                {
                                    MessageBox.Show((string)this.FindResource("TimestampAlreadyThere"), (string)this.FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            // Prüfen ob der neue Wert die anderen verträgt
            int befind = -1, afterind = -1;

            // Finds the nearest reading before and after the new time. The keys are ascending, so
            // befind ends as the last key that is earlier and afterind as the first key that is
            // later. Example: keys 08:00, 10:00 and 12:00 with a new time of 11:00 give befind 1
            // (10:00) and afterind 2 (12:00).
            for (int i = 0; i < slist.Count; i++)
            {
                if (slist.Keys[i] < this.TimeStamp)
                {
                    if (befind < 0)
                    {
                        befind = i;
                    }
                    else if (slist.Keys[befind] < slist.Keys[i])
                        befind = i;
                }
                if (slist.Keys[i] > this.TimeStamp)
                {
                    if (afterind < 0)
                    {
                        afterind = i;
                    }
                    else if (slist.Keys[afterind] > slist.Keys[i])
                        afterind = i;
                }
            }
            if (befind >= 0) // Es gibt einen vorher
            {
                // Example: an earlier reading of 500 and a new value of 480 mean the hours would
                // go down, so the user is asked. No and Cancel both abort; only Yes continues.
                if (slist.Values[befind] > NewOPH)
                {
                    if (MessageBox.Show(string.Format((string)this.FindResource("HigherBefore"), slist.Keys[befind], slist.Values[befind]), (string)this.FindResource("Warning"), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }
            }
            if (afterind >= 0) // Es gibt einen nacher
            {
                // Example: a later reading of 600 and a new value of 650 trigger the same
                // confirmation.
                if (slist.Values[afterind] < NewOPH)
                {
                    if (MessageBox.Show(string.Format((string)this.FindResource("LowerAfter"), slist.Keys[afterind], slist.Values[afterind]), (string)this.FindResource("Warning"),
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void NewOPHSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // NewTimestamp runs only after CheckCorrect has passed; if either returns false, the
            // dialog stays open for another try.
            if (CheckCorrect() && NewTimestamp(this.TimeStamp, this.NewOPH, _asset) == true)
            {
                this.DialogResult = true;
            }
        }

        private void NewOPHCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Text that does not parse leaves NewOPH at its last valid value, which is the value Save
        /// will use.
        /// </summary>
        private void OPhoursBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d;

            if (!initialising)
            {
                if (this.OPhoursBox != null && this.OPhoursBox.Text != null)
                {
                    if (Double.TryParse(this.OPhoursBox.Text, out d))
                    {
                        this.NewOPH = d;
                    }
                }
            }
        }

        /// <summary>
        /// The picker does not change TimeStamp here; TimeStamp keeps the value given to Init.
        /// </summary>
        private void DTPicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        #endregion Properties
    }

}
