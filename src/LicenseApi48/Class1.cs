/*
 * Declares an empty public class Class1 with no members.
 */
namespace LicenseApi48
{
    public class Class1
    {
    }
}
