/*
 * Drives StarCrushLerpTask objects that move transforms toward target positions, keyed by task id,
 * with a list that keeps the iteration order. Callers add or retarget tasks, advance them with
 * DoUpdate, then apply them with UpdatePositions. UpdatePositions also drops tasks that report
 * isDead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValbeZo
{
    class StarCrushLerpTaskManager
    {
        Dictionary<int, StarCrushLerpTask> _tasks = new Dictionary<int, StarCrushLerpTask>();
        List<int> _taskIds = new List<int>();

        Dictionary<int, StarCrushLerpTask> _tasksWithCorrection = new Dictionary<int, StarCrushLerpTask>();
        List<int> _taskWithCorrectionIds = new List<int>();

        List<int> _deadTaskIds = new List<int>();
        public StarCrushLerpTaskManager() { }

        public void AddOrModifyLerpTask(int taskId, Transform blobTransform, Vector3 positionToLerp, float lerpTime, Vector3 correctionVector,
            int applyTickNumber, int curTickNumber, float elapsed, bool isNeedApplyCorrection = false)
        {
            // A new id creates a task with the given correction flag. An existing id only gets its
            // target, time, correction vector, tick and elapsed time changed, and the flag is
            // ignored.
            if (!_tasks.ContainsKey(taskId))
            {
                AddNewTaskWithTime(taskId, blobTransform, positionToLerp, lerpTime, isNeedApplyCorrection, correctionVector, applyTickNumber);
            }
            else
            {
                _tasks[taskId].ChangeTaskPosition(positionToLerp, lerpTime, correctionVector, applyTickNumber, elapsed);
            }
        }

        public void DoUpdate(float deltaTime)
        {
            for (int i = 0; i < _taskIds.Count; ++i)
            {
                int taskId = _taskIds[i];
                _tasks[taskId].UpdateTask(deltaTime);
            }
        }

        public void UpdatePositions()
        {
            _deadTaskIds.Clear();
            for (int i = 0; i < _taskIds.Count; ++i)
            {
                int taskId = _taskIds[i];
                _tasks[taskId].UpdatePositions();
                if (_tasks[taskId].isDead)
                {
                    _deadTaskIds.Add(taskId);
                }
            }
            // Dead ids are removed after the loop so that _taskIds is not changed while it is
            // being walked. Each removal is logged.
            for (int i = 0; i < _deadTaskIds.Count; ++i)
            {
                TryDeleteTask(_deadTaskIds[i]);
                Belvatix.Debug.SpDebug.Log("delete");
            }
        }

        public void TryDeleteTask(int taskId)
        {
            // Ids that are not present are ignored. The dictionary and the list are changed
            // together so they stay in step.
            if (_taskIds.Contains(taskId))
            {
                _tasks.Remove(taskId);
                _taskIds.Remove(taskId);
            }
        }

        private void AddNewTaskWithTime(int taskId, Transform blobTransform, Vector3 positionToLerp, float averageTime,
            bool isNeedApplyCorrection, Vector3 correctionVect, int applyTickNumber)
        {
            var task = new StarCrushLerpTask(isNeedApplyCorrection);
            task.InitTask(blobTransform, positionToLerp, averageTime, correctionVect, applyTickNumber);

            _tasks.Add(taskId, task);
            _taskIds.Add(taskId);
        }
    }

}
