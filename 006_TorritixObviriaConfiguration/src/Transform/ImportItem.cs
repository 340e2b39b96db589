/*
 * Common base of the scope and property items that ConfigImporter.Read yields.
 */
namespace Torritix.Obviria.Configuration.Transform
{
	abstract class ImportItem
	{
		public abstract bool IsValid { get; }
	}
}
