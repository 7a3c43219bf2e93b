using System.Collections.Generic;

namespace WPF_Smart
{
    /// <summary>
    /// A list of strings that XAML can declare as a resource, e.g. the names of the user right
    /// types in Strings.xaml.
    /// </summary>
    public class StringList : List<string>
    {
    }
}
