/*
 * Turns a color mode and a bound assignment into a brush for timeline bars. The converter
 * parameter chooses foreground or background for the employee view or the location view, values[0]
 * names which property of the assignment supplies the color, and values[1] is the assignment
 * itself. Each branch keeps its default value whenever the mode is unknown, there are too few
 * values, the item is not an employee assignment or the chosen property is missing. The resulting
 * 32-bit value is turned into a color by Helper.UInt32ToColor and wrapped in a new brush.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using WWS.Common;

namespace OBMENO.SMART.Dispo
{
    public class TimelineColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type type, object param, System.Globalization.CultureInfo ci)
        {
            // This value is kept when the parameter matches no case, so an unknown or missing
            // parameter gets it.
            uint color = 0xFF000000;
            // The location-view cases repeat the employee cases mode for mode and read the same
            // properties; only the parameter string differs.
            switch (param as string)
            {
                case "employee_foreground":
                    // Foreground branches start from this value and read ForegroundColor;
                    // background branches start from their own default and read Color.
                    color = 0xFF000000;
                    // With fewer than two values neither a mode nor an item can be read, so the
                    // default stands.
                    if (values.Length >= 2)
                    {
                        // A mode that is not a string, or is not one of these four, leaves the
                        // default in place.
                        switch (values[0] as string)
                        {
                            // values[1] is cast anew inside each case, only after a mode has
                            // matched.
                            case "EmployeeFunction":
                                {
                                    // Anything other than an EmployeeLocationTimespan, such as a
                                    // crew plan, becomes null here and keeps the default.
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    // Uses the employee's function enumeration; a missing employee
                                    // or function keeps the default.
                                    if (timespan?.Employee?.EmployeeFunctionEnum != null)
                                        color = timespan.Employee.EmployeeFunctionEnum.ForegroundColor;
                                }
                                // Each case is wrapped in its own braces so that every case can
                                // reuse the local name timespan.
                                break;
                            case "WorkTimeShift":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    // The shift color is taken only when the assignment also has
                                    // an employee, even though only the shift is read.
                                    if (timespan?.Employee != null && timespan.WorkTimeShift != null)
                                        color = timespan.WorkTimeShift.ForegroundColor;
                                }
                                break;
                            case "EmployeeGroup":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    // Colors by the employee's group enumeration, with the same
                                    // fallback when the employee or group is missing.
                                    if (timespan?.Employee?.GroupEnum != null)
                                        color = timespan.Employee.GroupEnum.ForegroundColor;
                                }
                                break;
                            case "TimespanReason":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    // Colors by the assignment's reason, again only when an
                                    // employee is attached.
                                    if (timespan?.Employee != null && timespan.ReasonEnum != null)
                                        color = timespan.ReasonEnum.ForegroundColor;
                                }
                                break;
                        }
                    }
                    break;
                // Example: parameter employee_background with values ["EmployeeGroup", an
                // assignment whose employee has a group] yields that group's Color. With the same
                // item and the mode WorkTimeShift but no shift assigned, the default below is
                // used.
                case "employee_background":
                    // Background default, used by both background branches.
                    color = 0xFFFFFFFF;
                    if (values.Length >= 2)
                    {
                        switch (values[0] as string)
                        {
                            case "EmployeeFunction":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    // Background counterpart of the function foreground case; it
                                    // reads Color instead of ForegroundColor.
                                    if (timespan?.Employee?.EmployeeFunctionEnum != null)
                                        color = timespan.Employee.EmployeeFunctionEnum.Color;
                                }
                                break;
                            case "WorkTimeShift":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    if (timespan?.Employee != null && timespan.WorkTimeShift != null)
                                        color = timespan.WorkTimeShift.Color;
                                }
                                break;
                            case "EmployeeGroup":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    if (timespan?.Employee?.GroupEnum != null)
                                        color = timespan.Employee.GroupEnum.Color;
                                }
                                break;
                            case "TimespanReason":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    // A reason on an assignment without an employee keeps the
                                    // background default.
                                    if (timespan?.Employee != null && timespan.ReasonEnum != null)
                                        color = timespan.ReasonEnum.Color;
                                }
                                break;
                        }
                    }
                    break;
                // Same four modes as employee_foreground, giving the same result for the same
                // inputs.
                case "locationview_foreground":
                    color = 0xFF000000;
                    if (values.Length >= 2)
                    {
                        switch (values[0] as string)
                        {
                            case "EmployeeFunction":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    if (timespan?.Employee?.EmployeeFunctionEnum != null)
                                        color = timespan.Employee.EmployeeFunctionEnum.ForegroundColor;
                                }
                                break;
                            case "WorkTimeShift":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    if (timespan?.Employee != null && timespan.WorkTimeShift != null)
                                        color = timespan.WorkTimeShift.ForegroundColor;
                                }
                                break;
                            case "EmployeeGroup":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    if (timespan?.Employee?.GroupEnum != null)
                                        color = timespan.Employee.GroupEnum.ForegroundColor;
                                }
                                break;
                            case "TimespanReason":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    if (timespan?.Employee != null && timespan.ReasonEnum != null)
                                        color = timespan.ReasonEnum.ForegroundColor;
                                }
                                break;
                        }
                    }
                    break;
                // Same four modes as employee_background, giving the same result for the same
                // inputs.
                case "locationview_background":
                    color = 0xFFFFFFFF;
                    if (values.Length >= 2)
                    {
                        switch (values[0] as string)
                        {
                            case "EmployeeFunction":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    if (timespan?.Employee?.EmployeeFunctionEnum != null)
                                        color = timespan.Employee.EmployeeFunctionEnum.Color;
                                }
                                break;
                            case "WorkTimeShift":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    // Location-view background shift color, which still requires
                                    // an employee on the assignment.
                                    if (timespan?.Employee != null && timespan.WorkTimeShift != null)
                                        color = timespan.WorkTimeShift.Color;
                                }
                                break;
                            case "EmployeeGroup":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    if (timespan?.Employee?.GroupEnum != null)
                                        color = timespan.Employee.GroupEnum.Color;
                                }
                                break;
                            case "TimespanReason":
                                {
                                    ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                    if (timespan?.Employee != null && timespan.ReasonEnum != null)
                                        color = timespan.ReasonEnum.Color;
                                }
                                break;
                        }
                    }
                    break;
            }
            // A new brush is built on every call; nothing is cached.
            return new SolidColorBrush(Helper.UInt32ToColor(color));
        }

        /// <summary>
        /// Colors cannot be turned back into their inputs, so any two-way binding ends in this
        /// exception.
        /// </summary>
        public object[] ConvertBack(object values, Type[] type, object param, System.Globalization.CultureInfo ci)
        {
            throw new NotSupportedException();
        }
    }
}
