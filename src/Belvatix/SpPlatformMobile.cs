/*
 * Abstract base that puts mobile platforms under SpPlatform. It declares nothing beyond a
 * protected constructor.
 */
using Belvatix.Global;

namespace Belvatix.Platform
{
	abstract class SpPlatformMobile : SpPlatform
	{
		protected SpPlatformMobile()
		{
			
		}
	}
}
