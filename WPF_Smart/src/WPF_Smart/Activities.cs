/*
 * Declares an empty internal Activities class in the WPF_Smart namespace.
 */
namespace WPF_Smart
{
    class Activities
    {
    }
}
