/*
 * One row of the dispatch timeline, standing either for an employee or for a crew. Which one it is
 * depends on whether Employee or Crew is set; EntityID, Name and MultiLine read the employee first
 * and fall back to the crew. The row carries the collections of location and absence timespans
 * shown on it, plus Items and Ranges objects created for it. A static set records pinned rows by
 * EntityID across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneRel.SmartDispo.BusinessObjects;
using WWS.Common;
using OBMENO.Controls.TimelineControls;

using System.Windows;
using System.Xml.Serialization;

namespace OBMENO.SMART.Dispo
{
    /// <summary>
    /// Zeile für die Disposition Visualisierung
    /// </summary>
    public class EmployeeRow : PropertyNotifyBase, IDataRow
    {
        public EmployeeRow(Employee emp)
        {
            // Each constructor sets only one side, so a row is either an employee row or a crew
            // row. Items and Ranges are created afterwards and receive this row.
            Employee = emp;
            _items = new EmployeeRowItems(this);
            _ranges = new EmployeeRowRanges(this);
        }

        public EmployeeRow(Crew crew)
        {
            Crew = crew;
            _items = new EmployeeRowItems(this);
            _ranges = new EmployeeRowRanges(this);
        }

        /// <summary>
        /// Mitarbeiter
        /// </summary>
        Employee _employee;
        public Employee Employee
        {
            get
            {
                return _employee;
            }
            set
            {
                // The dependent properties are announced as well, because EntityID, MultiLine,
                // IsEmployee and Name are computed from this field.
                _employee = value;
                OnPropertyChanged("Employee");
                OnPropertyChanged("EntityID");
                OnPropertyChanged("MultiLine");
                OnPropertyChanged("IsEmployee");
                OnPropertyChanged("Name");
            }
        }

        public long EntityID
        {
            get
            {
                // With neither Employee nor Crew set, this path reads a null Crew and throws, so
                // every row needs one of them. If both are set, the employee ID wins.
                if (!this.IsEmployee)
                {
                    return this.Crew.CrewID;
                }
                else
                {
                    return this.Employee.EmployeeID;
                }
            }
        }

        public string Name
        {
            get
            {
                if (IsEmployee)
                { 
                    return this.Employee.FullNameReverse; 
                }
                else if (IsCrew)
                {
                    return this.Crew.Name;
                }
                // The name is empty only when neither an employee nor a crew is set.
                return "";
            }
        }

        /// <summary>
        /// Flag zeigt an, ob es ein Mitarbeiter oder Disposplangruppe ist
        /// </summary>
        public bool IsEmployee
        {
            get
            {
                return this.Employee != null;
            }
        }

        /// <summary>
        /// Disposplangruppe
        /// </summary>
        Crew _crew;
        public Crew Crew
        {
            get
            {
                return _crew;
            }
            set
            {
                _crew = value;
                OnPropertyChanged("Crew");
                OnPropertyChanged("EntityID");
                OnPropertyChanged("MultiLine");
                OnPropertyChanged("IsCrew");
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Flag zeigt an, ob es eine Disposplangruppe ist
        /// </summary>
        public bool IsCrew
        {
            get
            {
                return this.Crew != null;
            }
        }

        ObservableCollectionEx<object> _LocationTimespans = new ObservableCollectionEx<object>();
        public ObservableCollectionEx<object> LocationTimespans
        {
            get { return _LocationTimespans; }
        }

        IRowItems _items;
        public IRowItems Items
        {
            get
            {
                return _items;
            }
        }

        IRowRanges _ranges;
        public IRowRanges Ranges
        {
            get
            {
                return _ranges;
            }
        }

        public object GetTimespanBefore(DateTime dt)
        {
            object result = null;
            // Only employee rows look up a preceding location timespan in DispoCache; crew rows
            // get null.
            if (this.IsEmployee)
                result = DispoCache.Instance.GetLocationTimespanBefore(this.EntityID, dt);

            return result;
        }

        ObservableCollectionEx<EmployeeAbsenceTimespan> _AbsenceTimespans = new ObservableCollectionEx<EmployeeAbsenceTimespan>();
        public ObservableCollectionEx<EmployeeAbsenceTimespan> AbsenceTimespans
        {
            get { return _AbsenceTimespans; }
        }

        public bool MultiLine
        {
            get 
            {
                // The employee's setting is used first, then the crew's, and otherwise the row has
                // a single line.
                if (this.IsEmployee)
                    return _employee.MultipleLocations;
                else if (this.IsCrew)
                    return _crew.MultipleLocations;
                return false;
            }
        }

        /// <summary>
        /// These are fixed values: no line number ordering, and no minimum or maximum date bound
        /// for this row.
        /// </summary>
        public bool HasLineNumberOrder
        {
            get { return false; }
        }

        public DateTime? MinimumDate
        {
            get
            {
                return null;
            }
        }

        public DateTime? MaximumDate
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The set is static and shared by all rows, so the pinned state outlives any single row
        /// object. Its keys are EntityID values, so an employee and a crew with the same ID share
        /// one entry.
        /// </summary>
        public static HashSet<long> PinnedEmployees = new HashSet<long>();

        public bool IsPinned
        {
            get
            {
                return PinnedEmployees.Contains(this.EntityID);
            }
            // Add and Remove ignore duplicate and missing keys. This setter raises no property
            // change, so bound views are not told about the new state from here.
            set
            {
                if(value)
                    PinnedEmployees.Add(this.EntityID);
                else
                    PinnedEmployees.Remove(this.EntityID);
            }
        }
    }
}
