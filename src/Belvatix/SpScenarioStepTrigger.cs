/*
 * Base for a condition that advances a scenario step. Activate stores the callback and lets the
 * subclass start watching, and the subclass calls Fire when the condition is met. Each trigger can
 * also name the prefab of the step that follows.
 */
using System;
using UnityEngine;
using Belvatix.Debug;


namespace Belvatix.Scenario
{

    abstract class SpScenarioStepTrigger : MonoBehaviour
    {
        [SerializeField, SpSstNextStep] GameObject _nextStepObjOriginal;


        Action<SpScenarioStepTrigger> _triggerHandler;

        protected SpScenarioStepTrigger(){}

        public GameObject nextStepObjOriginal
        {
            get{
                return _nextStepObjOriginal;
            }
        }


        public void Activate(Action<SpScenarioStepTrigger> triggerHandler)
        {
            _triggerHandler = triggerHandler;
            DoActivate();
        }

        /// <summary>
        /// Leaves the stored callback in place, so a Fire after deactivation still reaches the
        /// step.
        /// </summary>
        public void Deactivate()
        {
            DoDeactivate();
        }

        protected abstract void DoActivate();

        protected abstract void DoDeactivate();

        protected void Fire()
        {
            if (_triggerHandler != null)
            {
                _triggerHandler(this);
            } else
            {
                SpDebug.Assert(false, "cannot find handler to notify about trigger");
            }
        }
    }
}
