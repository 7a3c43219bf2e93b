/*
 * Extension methods that follow a dot-separated property path by reflection, e.g. "Owner.Name"
 * reads obj.Owner and then its Name. A missing public property or a null link anywhere returns
 * null, and the generic form turns that null into default(T).
 */
using System;
using System.Reflection;

namespace WPF_Smart
{
    public static class ReflectionClass
    {
      public static object GetPropValue(this object obj, string name)
      {
            foreach (string part in name.Split('.'))
            {
                if (obj == null) { return null; }

                Type type = obj.GetType();
                PropertyInfo info = type.GetProperty(part);
                if (info == null) { return null; }
                obj = info.GetValue(obj, null);
            }
            return obj;
      }
      public static T GetPropValue<T>(this object obj, string name)
      {
            object retval = GetPropValue(obj, name);
            if (retval == null) { return default(T); }
            // A value of a type that cannot be cast to T throws InvalidCastException here.
            return (T)retval;
       }
    }
}
