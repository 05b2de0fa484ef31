/*
 * iOS variant of the mobile platform. It overrides only the type property, which reports the iOS
 * value.
 */
using System;
using Belvatix.Debug;

namespace Belvatix.Platform
{
    class SpPlatformIos : SpPlatformMobile
    {
        public SpPlatformIos()
        {

        }

        public override Type type
        {
            get
            {
                return SpPlatform.Type.tGuidType_IOS;
            }
        }

    }
}
