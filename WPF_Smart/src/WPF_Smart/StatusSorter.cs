/*
 * Orders ServiceTask objects by their State; any pair that is not two ServiceTasks compares as
 * equal.
 */
using System.Collections;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    public class StatusSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x is ServiceTask xTask && y is ServiceTask yTask)
                return xTask.State.CompareTo(yTask.State);

            return 0;
        }
    }
}
