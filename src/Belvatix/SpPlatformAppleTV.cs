/*
 * Apple TV variant of the mobile platform. It reports the Apple TV type, and its Init ignores the
 * parameter string and only sets the screen size.
 */
using System;
using Belvatix.Debug;
using UnityEngine;

namespace Belvatix.Platform
{
    class SpPlatformAppleTV : SpPlatformMobile
    {
        public SpPlatformAppleTV()
        {
        }

        public override Type type
        {
            get
            {
                return SpPlatform.Type.tGuidType_APPLETV;
            }
        }

        public override void Init(String paramStr)
        {
            SetScreenSize();
        }
    }
}
