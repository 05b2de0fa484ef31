/*
 * Base for an action that a scenario step starts and ends. Run and Stop forward to the subclass's
 * DoRun and DoStop, and subclasses can read the serialized cleanup flag.
 */
using UnityEngine;
using Belvatix.Debug;


namespace Belvatix.Scenario
{
    abstract class SpScenarioStepPart : MonoBehaviour
    {
        [SerializeField] bool _isNeedCleanup;


        protected bool isNeedCleanup
        {
            get
            {
                return _isNeedCleanup;
            }
        }


        protected SpScenarioStepPart(){}

        public void Run()
        {
            DoRun();
        }

        public void Stop()
        {
            DoStop();
        }

        protected abstract void DoRun();
        protected abstract void DoStop();

    }
}
