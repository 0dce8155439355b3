/*
 * Declares an empty internal class with no members in the PDPControl namespace.
 */
namespace PDPControl
{
    class BaseClass
    {
    }
}
