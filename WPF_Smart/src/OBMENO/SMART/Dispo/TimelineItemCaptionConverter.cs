/*
 * Produces the caption text shown on an assignment bar. The converter parameter selects the
 * employee view, where bars describe the location an employee works at, or the location view,
 * where bars describe the employee; values[0] names the caption field and values[1] is the
 * assignment. Every field case requires an EmployeeLocationTimespan with both Location and
 * Employee set, even where only one of them is read. When that check fails, the mode is null or
 * the parameter is unknown, an empty string is returned; a field that is itself null comes back as
 * null.
 */
using System;
using System.Windows.Data;

namespace OBMENO.SMART.Dispo
{
    public class TimelineItemCaptionConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns a string, null for a missing field, or the empty string.
        /// </summary>
        public object Convert(object[] values, Type type, object param, System.Globalization.CultureInfo ci)
        {
            // Fewer than two bound values skips all lookups and yields the empty string.
            if (values.Length >= 2)
            {
                // Any parameter other than these two strings falls out of the switch to the empty
                // string.
                switch (param as string)
                {
                    // Only this view offers the Location.* captions; the location view offers
                    // employee contact fields instead.
                    case "employee":
                        {
                            // values[0] is cast with as, so a mode that is not a string lands in
                            // the null case.
                            switch (values[0] as string)
                            {
                                // Example: mode Location.Name with an assignment at a location
                                // named "North" that also has an employee returns "North"; the
                                // same assignment without an employee returns "".
                                case "Location.Name":
                                    {
                                        // values[1] is cast anew in each case; a crew plan or any
                                        // other object becomes null and fails the guard.
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        // The guard checks Location and Employee although only the
                                        // location is read, so a bar without an employee shows no
                                        // caption.
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Location.Name;
                                    }
                                    // Breaking out of a case leads to the empty-string return at
                                    // the end.
                                    break;
                                // Returns the location's CostCenter value unchanged.
                                case "Location.CostCenter":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Location.CostCenter;
                                    }
                                    break;
                                // Formats the name and cost center as "Name (CostCenter)", for
                                // example "North (100)"; a null part becomes empty inside the
                                // format, giving "North ()".
                                case "Location.Name_CostCenter":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        // A missing location or employee ends in the empty string
                                        // rather than in a half-filled format.
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return string.Format("{0} ({1})", timespan.Location.Name, timespan.Location.CostCenter);
                                    }
                                    break;
                                // Same pattern, with the short text of main responsibles in the
                                // parentheses.
                                case "Location.Name_MainResponsiblesShort":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return string.Format("{0} ({1})", timespan.Location.Name, timespan.Location.MainResponsiblesShort);
                                    }
                                    break;
                                // Only the short responsibles text, without the location name.
                                case "Location.MainResponsiblesShort":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Location.MainResponsiblesShort;
                                    }
                                    break;
                                // Converted with ToString, so the caption shows the text form of
                                // that value rather than a caption property.
                                case "Location.LocationType":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Location.LocationTypeEnum.ToString();
                                    }
                                    break;
                                // Location description, returned as is.
                                case "Location.Description":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Location.Description;
                                    }
                                    break;
                                // An employee without a function yields null here, not the empty
                                // string.
                                case "Employee.EmployeeFunction":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        // Employee is known to be non-null here, so only the
                                        // function needs the null-conditional operator.
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.EmployeeFunctionEnum?.Caption;
                                    }
                                    break;
                                // Role comes straight from the employee.
                                case "Employee.Role":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.Role;
                                    }
                                    break;
                                // Group caption, or null when the employee has no group.
                                case "Employee.Group":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.GroupEnum?.Caption;
                                    }
                                    break;
                                // Name of the employee's OrgUnit, or null when none is set.
                                case "Employee.OrgUnit":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.OrgUnit?.Name;
                                    }
                                    break;
                                // Reads the assignment's Comment field.
                                case "Timestamp.Comment":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        // The location must be set even though only the comment is
                                        // read.
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Comment;
                                    }
                                    break;
                                // Shift name, or null for an assignment without a shift.
                                case "WorkTimeShift.Name":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.WorkTimeShift?.Name;
                                    }
                                    break;
                                // Short shift name, or null without a shift.
                                case "WorkTimeShift.ShortName":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.WorkTimeShift?.ShortName;
                                    }
                                    break;
                                // Caption of the assignment's reason, or null when no reason is
                                // set.
                                case "Timestamp.Reason":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.ReasonEnum?.Caption;
                                    }
                                    break;
                                // An explicit null mode shows nothing, unlike an unknown mode.
                                case null:
                                    break;
                                // Any other mode string, such as a misspelled field, falls back to
                                // the location name: "Location.Nam" on an assignment at "North"
                                // shows "North".
                                default:
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        // The fallback applies the same guard, so it returns ""
                                        // for a partial assignment just like the named cases.
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Location.Name;
                                    }
                                    break;
                            }
                        }
                        // Ends the employee view; neither view falls through into the other.
                        break;
                    // The location view describes the employee on each bar instead of the
                    // location.
                    case "locationview":
                        {
                            switch (values[0] as string)
                            {
                                // Example: mode Employee.Name returns FullName, with the same
                                // Location and Employee check as every other case.
                                case "Employee.Name":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        // A bar without a location shows no employee name, because
                                        // the shared guard demands both.
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.FullName;
                                    }
                                    break;
                                // Last name only.
                                case "Employee.LastName":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.LastName;
                                    }
                                    break;
                                // The employee's own cost center, not the location's.
                                case "Employee.CostCenter":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.CostCenter;
                                    }
                                    break;
                                // Formats as "FullName (CostCenter)"; a cost center of 100 yields
                                // the full name followed by " (100)".
                                case "Employee.Name_CostCenter":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        // Unlike the employee view, both values here come from the
                                        // employee.
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return string.Format("{0} ({1})", timespan.Employee.FullName, timespan.Employee.CostCenter);
                                    }
                                    break;
                                // Same format, with the last name in front.
                                case "Employee.LastName_CostCenter":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return string.Format("{0} ({1})", timespan.Employee.LastName, timespan.Employee.CostCenter);
                                    }
                                    break;
                                // Same result as Employee.EmployeeFunction in the employee view,
                                // under a shorter mode name.
                                case "Employee.Function":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        // Mirrors the employee-view function case: the
                                        // null-conditional operator applies to the function only.
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.EmployeeFunctionEnum?.Caption;
                                    }
                                    break;
                                // Group caption, or null without a group.
                                case "Employee.Group":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.GroupEnum?.Caption;
                                    }
                                    break;
                                // Role text as stored on the employee.
                                case "Employee.Role":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.Role;
                                    }
                                    break;
                                // Returns the EMail value as is.
                                case "Employee.EMail":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.EMail;
                                    }
                                    break;
                                // Returns the Phone value as is.
                                case "Employee.Phone":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.Phone;
                                    }
                                    break;
                                // OrgUnit name, or null when the employee has none.
                                case "Employee.OrgUnit":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.OrgUnit?.Name;
                                    }
                                    break;
                                // Same Comment lookup as in the employee view.
                                case "Timestamp.Comment":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Comment;
                                    }
                                    break;
                                // Reason caption, or null without a reason.
                                case "Timestamp.Reason":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.ReasonEnum?.Caption;
                                    }
                                    break;
                                // Shift name, or null without a shift.
                                case "WorkTimeShift.Name":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.WorkTimeShift?.Name;
                                    }
                                    break;
                                // Short shift name, or null without a shift.
                                case "WorkTimeShift.ShortName":
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.WorkTimeShift?.ShortName;
                                    }
                                    break;
                                // A null mode shows nothing here too.
                                case null:
                                    break;
                                // Unknown modes fall back to the employee's full name in this
                                // view.
                                default:
                                    {
                                        ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan timespan = values[1] as ElneRel.SmartDispo.BusinessObjects.EmployeeLocationTimespan;
                                        // Same guard as the named cases, so a partial assignment
                                        // still gets "".
                                        if (timespan != null && timespan.Location != null && timespan.Employee != null)
                                            return timespan.Employee.FullName;
                                    }
                                    break;
                            }
                        }
                        // Ends the location view; execution continues at the empty-string return.
                        break;
                }
            }
            // Reached after every failed check, a null mode or an unmatched parameter.
            return "";
        }

        /// <summary>
        /// Captions cannot be mapped back to bound values, so any ConvertBack call throws.
        /// </summary>
        public object[] ConvertBack(object values, Type[] type, object param, System.Globalization.CultureInfo ci)
        {
            throw new NotSupportedException();
        }
    }
}
