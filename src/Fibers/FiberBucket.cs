/*
 * Two fiber buckets: Manual is zero and Update is one.
 */
namespace Fibers
{
	public enum FiberBucket
	{
		Manual = 0,
		Update = 1
	}
}
