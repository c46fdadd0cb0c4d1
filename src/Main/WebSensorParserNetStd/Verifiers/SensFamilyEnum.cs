/*
 * Enumerates sensor families, with sfUnknown as the zero default.
 */
namespace WebSensorParser.Verifiers
{
	public enum SensFamilyEnum
	{
		sfUnknown = 0,
		sfT = 1,
		sfP = 2,
	}
}
