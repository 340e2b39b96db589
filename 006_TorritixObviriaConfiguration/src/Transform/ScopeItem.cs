/*
 * Marks the beginning or end of a named scope in the import stream and is always valid.
 */
namespace Torritix.Obviria.Configuration.Transform
{
	sealed class ScopeItem : ImportItem
	{
		public string Name { get; }
		public ScopeOccurence Occurence { get; }
		public override bool IsValid { get { return true; } }

		public ScopeItem(string name, ScopeOccurence eOccurence)
		{
			Name = name;
			Occurence = eOccurence;
		}
	}
}
