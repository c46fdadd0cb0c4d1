/*
 * Declares SensQuantity, an internal class that has no members.
 */
namespace WebSensorParser.Verifiers
{
    internal class SensQuantity
    {
    }
}
