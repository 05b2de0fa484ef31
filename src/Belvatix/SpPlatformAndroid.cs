/*
 * Android variant of the mobile platform. It overrides only the type property, which reports the
 * Android value.
 */
using System;
using Belvatix.Debug;

namespace Belvatix.Platform
{
    class SpPlatformAndroid : SpPlatformMobile
    {
        public SpPlatformAndroid()
        {

        }

        public override Type type
        {
            get
            {
                return SpPlatform.Type.tGuidType_ANDROID;
            }
        }

    }
}
