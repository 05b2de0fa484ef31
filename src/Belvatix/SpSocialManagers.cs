/*
 * Provides sharing back ends behind one Share method that forwards to DoShare. The editor version
 * only logs, the iOS version does nothing, and the web version routes through SpPlatformManager.
 */
using System;
using Belvatix.Debug;


namespace Belvatix.Platform
{
    abstract class SpSharingManager
    {
        protected SpSharingManager() { }

        public void Share(string iconUrl, string message, int param)
        {
            DoShare(iconUrl, message, param);
        }

        protected abstract void DoShare(string iconUrl, string message, int param);
    }

    class SpSmEditor : SpSharingManager
    {
        public SpSmEditor() { }

        protected override void DoShare(string iconUrl, string message, int param)
        {
            SpDebug.Log("cannot share in editor. iconUrl - " + iconUrl + ", message - " + message + ", param - " + param);
        }
    }

    class SpSmIos : SpSharingManager
    {

        public SpSmIos() {}


        protected override void DoShare(string iconUrl, string message, int param)
        {
            return;
        }
    }


    class SpSmWeb : SpSharingManager
    {
        public SpSmWeb(){}

        /// <summary>
        /// VK gets the message formatted with param when param is above zero; for example, "Scored
        /// {0}" with 5 becomes "Scored 5". FB gets the message unchanged, and any other platform
        /// type shares nothing.
        /// </summary>
        protected override void DoShare(string iconUrl, string message, int param)
        {
            switch (SpPlatformManager.sharedInstance.platformType)
            {
                case SpPlatform.Type.tGuidType_VK:
                    if (param > 0)
                    {
                        message = String.Format(message, param);
                    }
                    SpPlatformManager.sharedInstance.Share(iconUrl, message, param);
                    break;

                case SpPlatform.Type.tGuidType_FB:
                    SpPlatformManager.sharedInstance.Share(iconUrl, message, param);
                    break;
            }
        }
    }
}
