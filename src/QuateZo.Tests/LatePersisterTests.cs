/*
 * Holds an empty class with no tests and no NUnit fixture attribute.
 */
namespace QuateZo.Tests
{
    public class LatePersisterTests
    {
    }
}
