/*
 * Runs one scenario step as two phases, driven by triggers found on child objects named
 * triggers_begin and triggers_end. Activate arms the begin triggers; the first one to fire disarms
 * them, runs every step part on this object and arms the end triggers. When an end trigger fires,
 * it is recorded, the end set is disarmed, the parts are stopped and the finished handler is
 * notified. The handler takes the next prefab from the recorded trigger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Belvatix.Debug;


namespace Belvatix.Scenario
{
    class SpScenarioStep : MonoBehaviour
    {
        [Tooltip("Set this flag to TRUE, if scenario must be completed after this step was run.")]
        [SerializeField] private bool _isNeedMarkScenarioCompleted;


        List<SpScenarioStepPart> _stepParts;
        List<SpScenarioStepTrigger> _triggersBegin;
        List<SpScenarioStepTrigger> _triggersEnd;

        bool _wasRun;
        Action<SpScenarioStep> _onStepFinished;
        SpScenarioStepTrigger _endTrigger;

        public SpScenarioStep(){}

        public bool isNeedMarkScenarioCompleted
        {
            get
            {
                return _isNeedMarkScenarioCompleted;
            }
        }

        /// <summary>
        /// Null until an end trigger has fired, or when that trigger names no next step.
        /// </summary>
        public GameObject nextStepObjOriginal
        {
            get{
                GameObject nextStepObjOriginal = null;
                if (_endTrigger != null)
                {
                    nextStepObjOriginal = _endTrigger.nextStepObjOriginal;
                }
                return nextStepObjOriginal;
            }
        }

        public void Activate(Action<SpScenarioStep> stepFinishedHandler)
        {
            _onStepFinished = stepFinishedHandler;
            ActivateTriggers(_triggersBegin);
        }

        /// <summary>
        /// Disarms only the set for the current phase, chosen by whether Run has happened.
        /// </summary>
        public void Deactivate()
        {
            if (!_wasRun)
            {
                DeactivateTriggers(_triggersBegin);
            } else {
                DeactivateTriggers(_triggersEnd);
            }
        }


        void Awake()
        {
            Init();
        }

        void Run()
        {
            _wasRun = true;
            DeactivateTriggers(_triggersBegin);
            RunStepParts();
            ActivateTriggers(_triggersEnd);
        }

        void Stop()
        {
            SpDebug.Assert(_wasRun == true, "illegal call stop for step named - " + gameObject.name);
            DeactivateTriggers(_triggersEnd);
            StopStepParts();
            _onStepFinished(this);
        }

        void ActivateTriggers(List<SpScenarioStepTrigger> triggerList)
        {
            for (var i = 0; i < triggerList.Count; ++i)
            {
                triggerList[i].Activate(OnTriggerFired);
            }
        }

        void DeactivateTriggers(List<SpScenarioStepTrigger> triggerList)
        {
            for (var i = 0; i < triggerList.Count; ++i)
            {
                triggerList[i].Deactivate();
            }
        }

        void RunStepParts()
        {
            for (var i = 0; i < _stepParts.Count; ++i)
            {
                _stepParts[i].Run();
            }
        }

        void StopStepParts()
        {
            for (var i = 0; i < _stepParts.Count; ++i)
            {
                _stepParts[i].Stop();
            }
        }

        void Init()
        {
            _stepParts = new List<SpScenarioStepPart>(GetComponents<SpScenarioStepPart>());

            // Transform.FindChild returns null for a missing child, so a step without either child
            // object fails here with a null reference.
            _triggersBegin = new List<SpScenarioStepTrigger>(transform.FindChild("triggers_begin").GetComponents<SpScenarioStepTrigger>());
            _triggersEnd = new List<SpScenarioStepTrigger>(transform.FindChild("triggers_end").GetComponents<SpScenarioStepTrigger>());
        }

        /// <summary>
        /// The begin list is checked first, so a trigger placed in both lists always starts the
        /// step rather than ending it.
        /// </summary>
        void OnTriggerFired(SpScenarioStepTrigger trigger)
        {
            if (_triggersBegin.Contains(trigger))
            {
                Run();
            } else if (_triggersEnd.Contains(trigger))
            {
                _endTrigger = trigger;
                Stop();
            } else {
                SpDebug.Assert(false, "illegal trigger fired on obj - " + gameObject.name);
            }
        }
    }
}
