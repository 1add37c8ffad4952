/*
 * Lists three process kinds: saving, loading and generating a default instance.
 */
namespace Archmage
{
	public enum ThreadProcess
	{
		Saving,
		Loading,
		GeneratingDefaultInstance,
	}
}
