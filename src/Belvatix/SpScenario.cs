/*
 * Plays a chain of scenario steps, each instantiated from a prefab as a child of this object. When
 * a step completes, the next prefab named by the end trigger that fired is instantiated; if there
 * is none, the finished handler runs instead. The completed step is destroyed afterwards. A step
 * flagged for it calls the mark-complete handler as soon as it is activated.
 */
using System;
using UnityEngine;
using Belvatix.Debug;


namespace Belvatix.Scenario
{
    class SpScenario : MonoBehaviour
    {
        [SerializeField] private GameObject _startStepOriginal;

        SpScenarioStep _curStep;

        Action<SpScenario> _scenarioFinishedHandler;
        Action<SpScenario> _markScenarioCompleteHandler;

        public SpScenario(){}


        public void Run(Action<SpScenario> finishedHandler, Action<SpScenario> markAsCompleteHandler)
        {
            _scenarioFinishedHandler = finishedHandler;
            _markScenarioCompleteHandler = markAsCompleteHandler;
            CreateStepFromOriginal(_startStepOriginal);
        }

        /// <summary>
        /// Removes the current step without calling either handler.
        /// </summary>
        public void Stop()
        {
            _curStep.Deactivate();
            Destroy(_curStep.gameObject);
        }

        void CreateStepFromOriginal(GameObject original)
        {
            // Awake of an active prefab runs during Instantiate, so the step's part and trigger
            // lists exist before Activate is called.
            var newStepObj = Instantiate(original);
            newStepObj.transform.parent = transform;
            _curStep = newStepObj.GetComponent<SpScenarioStep>();
            SpDebug.Assert(_curStep != null, "cannot find scenarip step on original named - " + original.name);
            _curStep.Activate(OnStepComplete);

            if (_curStep.isNeedMarkScenarioCompleted){
                _markScenarioCompleteHandler(this);
            }

        }

        void OnStepComplete(SpScenarioStep step)
        {
            var nextStepOriginal = step.nextStepObjOriginal;
            if (nextStepOriginal != null)
            {
                CreateStepFromOriginal(nextStepOriginal);
            }
            else
            {
                _scenarioFinishedHandler(this);
            }

            Destroy(step.gameObject);
        }
    }
}
