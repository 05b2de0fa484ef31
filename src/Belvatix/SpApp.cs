/*
 * Two small global objects. SpApp passes Unity's pause and resume of the application on to the
 * session controller, unless pausing was forbidden or no front-end session exists. SpTimer keeps a
 * server time and the local moment it was set, so the current server time can be worked out
 * without asking again.
 */
using Belvatix.Debug;
using Belvatix.Global;
using ValbeZo;

namespace Belvatix
{
    /// <summary>The app: its pause (going to the background) and resume drive the sessions' pause and reconnect.</summary>
    class SpApp : SpScriptGlob<SpApp>
    {
        private bool _isPauseAllowed = true;

        public void AllowPause()
        {
            _isPauseAllowed = true;
        }

        public void ForbidPause()
        {
            _isPauseAllowed = false;
        }

        private void OnApplicationPause(bool isPaused)
        {
            if (!_isPauseAllowed || PsSessionController.sharedInstance.frontend == null)
            {
                SpDebug.Log("app", "pause " + isPaused + " ignored");
                return;
            }

            if (isPaused)
            {
                PsSessionController.sharedInstance.Pause();
            }
            else
            {
                PsSessionController.sharedInstance.Unpause();
            }
        }
    }

    /// <summary>The server's time, as the front-end last gave it.</summary>
    class SpTimer : SpScriptSingleton<SpTimer>
    {
        private float _setAtTime;

        public int serverTime { get; private set; }

        public int curServerTime
        {
            // Adds the whole seconds passed since SetTimer: set to 1000 and read 2.7 seconds
            // later, it gives 1002.
            get { return serverTime + (int)(UnityEngine.Time.realtimeSinceStartup - _setAtTime); }
        }

        public void SetTimer(int time)
        {
            serverTime = time;
            _setAtTime = UnityEngine.Time.realtimeSinceStartup;
        }
    }
}
