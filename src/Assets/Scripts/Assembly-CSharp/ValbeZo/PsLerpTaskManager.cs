/*
 * Keeps one lerp task per integer id and drives them all. AddOrModifyLerpTask creates a task the
 * first time an id is seen and otherwise gives that task a new target; the camera uses the
 * reserved id -1. Each frame, DoUpdate advances time on every task, then UpdatePositions writes
 * positions and removes the tasks that report themselves dead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeZo
{
	class PsLerpTaskManager
	{
		private const int CAMERA_LERP_TASK_ID = -1;

		private Dictionary<int, PsLerpTask> _tasks = new Dictionary<int, PsLerpTask>();
		/// <summary>
		/// Holds the same keys as _tasks in insertion order and drives every loop, so both
		/// collections must always be changed together.
		/// </summary>
		private List<int> _taskIds = new List<int>();

		private Dictionary<int, PsLerpTask> _tasksWithCorrection = new Dictionary<int, PsLerpTask>();
		private List<int> _taskWithCorrectionIds = new List<int>();
	
		private List<int> _deadTaskIds = new List<int>();

		public void AddOrModifyLerpTask(int taskId, Transform transformToLerp,
			Vector3 positionToLerp, float lerpTime, Vector3 correctionVector,
			int applyTickNumber, int tickNumberInc, float elapsed,
			bool isNeedEnableExtrapolation, bool isNeedApplyCorrection = false)
		{
			// A new task only goes through InitTask and does not move until a second call for the
			// same id reaches ChangeTaskPosition.
			if (!_tasks.ContainsKey(taskId))
			{
				AddNewTaskWithTime(taskId, transformToLerp, positionToLerp, lerpTime,
					isNeedApplyCorrection, correctionVector, applyTickNumber);
			}
			else
			{
				_tasks[taskId].ChangeTaskPosition(positionToLerp, lerpTime,
					correctionVector, applyTickNumber, tickNumberInc, elapsed,
					isNeedEnableExtrapolation);
			}
		}

		public void DoUpdate(float deltaTime)
		{
			for (int i = 0; i < _taskIds.Count; i++)
			{
				var taskId = _taskIds[i];
				_tasks[taskId].UpdateTask(deltaTime);
			}
		}


		public void UpdatePositions()
		{
			_deadTaskIds.Clear();
			for (int i = 0; i < _taskIds.Count; i++)
			{
				var taskId = _taskIds[i];
				_tasks[taskId].UpdatePositions();
				if (_tasks[taskId].isDead)
				{
					_deadTaskIds.Add(taskId);
				}
			}

			// Tasks are removed after the loop so that _taskIds is not changed while it is being
			// indexed.
			for (int i = 0; i < _deadTaskIds.Count; ++i)
			{
				TryDeleteTask(_deadTaskIds[i]);
			}
		}

		public void TryDeleteTask(int taskId)
		{
			if (_taskIds.Contains(taskId))
			{
				_tasks.Remove(taskId);
				_taskIds.Remove(taskId);
			}
		}
	
		public void AddOrModifyCameraLerpTask(Vector3 positionToLerp, Transform cameraTransform, float lerpTime, int applyTickNumber, int tickNumberInc, float elapsed)
		{
			AddOrModifyLerpTask(CAMERA_LERP_TASK_ID, cameraTransform, positionToLerp, lerpTime, Vector3.zero, applyTickNumber, tickNumberInc, elapsed, false);
		}
	
		private void AddNewTaskWithTime(int taskId, Transform blobTransform, Vector3 positionToLerp, float averageTime, bool isNeedApplyCorrection, Vector3 correctionVect, int applyTickNumber)
		{
			var newTask = new PsLerpTask(isNeedApplyCorrection);
			// canDie takes its default of true here, so any task, the camera's included, that gets
			// no new target for three lerp durations is removed, and the next call for its id
			// creates it again.
			newTask.InitTask(blobTransform, positionToLerp, averageTime, correctionVect, applyTickNumber);
			_tasks.Add(taskId, newTask);
			_taskIds.Add(taskId);
		}
	}
}
