/*
 * Controls the battle camera's position and orthographic zoom. Update eases the current zoom
 * toward _newCameraViewScale every frame, so callers only set the target scale. During play,
 * ChangeCameraNextPoint places the camera directly on its first call after Init and passes later
 * points to a PsLerpTaskManager. In menus, StartFlyCameraOverWorld runs an endless tour of random
 * points with eased speed. Init resets zoom, position and the first-update flag and stops the
 * tour, and it must run first because it supplies the lerp task manager.
 */
using System;
using System.Collections;
using UnityEngine;


namespace ValbeZo
{
    class StarCrushCameraInterpollation : MonoBehaviour
    {
        [SerializeField]
        private Camera _camera;

        [SerializeField]
        private float _cameraLerpSpeed = 0.1f;

        [SerializeField]
        private Vector3 _startFlyCameraPosition = new Vector3(0f, -59f, 0f);
        [SerializeField]
        private float _fieldSizeForFlyCamera = 66f;
        [SerializeField]
        private float _timeForFlyCameraSpeedCoeff = 3f;
        [SerializeField]
        private float _flyCameraSpeed = 2f;
        [SerializeField]
        private float _flyCameraScale = 15f;

        private StarCrushGameFieldManager _gameField;

        private Vector3 _previousPosition;

        private float _zoomFactor = 1f;
        private float _newCameraViewScale;
        /// <summary>
        /// Base orthographic size for the current aspect ratio; recomputed by
        /// ChangeScreenResolution and used as the reset zoom and as the multiplier for cameraScale.
        /// </summary>
        private float _screenKoeff = 4.8f;
        
        private bool _receivedUpdate;
        private float _speedCoeff = 1f;

        private bool _isFirstPositionUpdate = true;
        
        private PsLerpTask _lerpTask;

        private Transform _cachedTransform;
        public Transform cachedTransform
        {
            get
            {
                if (_cachedTransform == null)
                {
                    _cachedTransform = transform;
                }
                return _cachedTransform;
            }
        }

        /// <summary>
        /// Current zoom relative to the base size, for example 8.1 / 5.4 = 1.5 once the zoom has
        /// settled at a cameraScale of 1.5.
        /// </summary>
        public float scaleCoeff
        {
            get
            {
                return _zoomFactor / _screenKoeff;
            }
        }

        public Camera battleCamera
        {
            get
            {
                return _camera;
            }
        }

        private PsLerpTaskManager _lerpTaskManager;
        private Coroutine _moveCoroutine;

        private void Update()
        {
            // Moves a fraction _cameraLerpSpeed*dt of the remaining gap per frame, 0.1*0.016 =
            // 0.0016 at 60 fps, so zoom changes settle slowly.
            _zoomFactor = Mathf.Lerp(_zoomFactor, _newCameraViewScale, _cameraLerpSpeed * Time.deltaTime);
            _camera.orthographicSize = _zoomFactor;
        }

        public void Init(StarCrushGameFieldManager gameField, PsLerpTaskManager lerpTaskManager)
        {
            _lerpTask = null;
            _isFirstPositionUpdate = true;
            _speedCoeff = 1;
            _zoomFactor = _screenKoeff;
            _camera.orthographicSize = _screenKoeff;
            _gameField = gameField;
            _zoomFactor = _screenKoeff;
            _newCameraViewScale = _screenKoeff;
            transform.position = Vector3.zero;
            enabled = true;
            _lerpTaskManager = lerpTaskManager;
            StopAllCoroutines();
        }

        public void ChangeScreenResolution()
        {
            // Screens wider than 16:9 shrink the size in proportion: 2340x1080 gives ratio 2.167,
            // 2.167/1.778 = 1.219, and 5.4/1.219 = 4.43. The new value takes effect at the next
            // Init or ChangeCameraNextPoint.
            float deviceRatio = (float)Screen.width / (float)Screen.height; //To calculate the screen ratio
            //check the ratio to 16:9, then perform calculations for ratio
            if (deviceRatio > 16f / 9f)
                _screenKoeff = 5.4f / (deviceRatio / (16f / 9f));
            else
                _screenKoeff = 5.4f;
        }
        
        public void SetUpCameraPositionsForMenu()
        {
            // Setting current and target zoom together skips the zoom easing; the camera picks up
            // the size in the next Update.
            _newCameraViewScale = _flyCameraScale;
            _zoomFactor = _newCameraViewScale;
            cachedTransform.position = _startFlyCameraPosition;
        }

        public void StartFlyCameraOverWorld()
        {
            StartCoroutine(CoFlyCameraOverWorld());
        }

        public void StopFlyCameraOverWorld()
        {
            StopAllCoroutines();
        }
        
        public void ChangeCameraNextPoint(Vector3 nextPoint, float cameraScale, float averageTime, int applyTickNumber, int tickNumberInc, float elapsed)
        {
            // The first point after Init is applied directly; later points go to the lerp task
            // manager with three times averageTime as the duration.
            if (!_isFirstPositionUpdate)
            {
                _lerpTaskManager.AddOrModifyCameraLerpTask(nextPoint, cachedTransform, averageTime * 3, applyTickNumber, tickNumberInc, elapsed);
            }
            else
            {
                cachedTransform.position = nextPoint;
                _isFirstPositionUpdate = false;
            }
            // Target zoom is the base size times cameraScale, e.g. 5.4 * 1.5 = 8.1, and Update
            // eases toward it.
            _newCameraViewScale = _screenKoeff * cameraScale;
        }

        private IEnumerator CoFlyCameraOverWorld()
        {
            //wait some time while loading finish
            yield return new WaitForSeconds(1);

            // Zero speed holds the first move still until CoLerpSpeedCoeff ramps it up.
            _speedCoeff = 0f;
            // The loop ends only when the coroutines are stopped. Each pass ramps the speed up for
            // _timeForFlyCameraSpeedCoeff seconds, holds full speed for time minus that, then
            // ramps down; with the default 3 s each ramp adds about 1.5 s of move progress and the
            // hold adds time-3, totalling time, so the camera reaches each point as its speed
            // returns to zero.
            while (true)
            {
                Vector3 finishPoint = new Vector3(
                    UnityEngine.Random.Range(-_fieldSizeForFlyCamera, _fieldSizeForFlyCamera),
                    UnityEngine.Random.Range(-_fieldSizeForFlyCamera, _fieldSizeForFlyCamera),
                    0f);
                float dist = (finishPoint - transform.position).magnitude;
                // At full speed the trip takes dist/_flyCameraSpeed seconds; anything under twice
                // the ramp time is raised to that plus one, so a 10-unit hop (5 s) becomes 7 s
                // with the defaults.
                float time = dist / _flyCameraSpeed;
                //correct time value
                if (time < _timeForFlyCameraSpeedCoeff * 2f)
                    time = _timeForFlyCameraSpeedCoeff * 2f + 1f;
                //move to point with our speed
                MoveToPointCoroutine(finishPoint, time);

                //start speed up while moving
                yield return StartCoroutine(CoLerpSpeedCoeff());

                //wait until slow down
                yield return new WaitForSeconds(time - _timeForFlyCameraSpeedCoeff);

                //start slow down while moving
                yield return StartCoroutine(CoLerpSpeedCoeffDown());
            }
        }

        private IEnumerator CoLerpSpeedCoeff()
        {
            while (_speedCoeff < 1f)
            {
                // Adds dt/3 per frame by default, so the ramp from 0 to 1 takes about 3 seconds.
                _speedCoeff += Time.deltaTime / _timeForFlyCameraSpeedCoeff;
                yield return null;
                //clamp value
                if (_speedCoeff > 1f)
                    _speedCoeff = 1f;
            }
        }

        private IEnumerator CoLerpSpeedCoeffDown()
        {
            while (_speedCoeff > 0f)
            {
                _speedCoeff -= Time.deltaTime / _timeForFlyCameraSpeedCoeff;
                yield return null;
                //clamp value
                if (_speedCoeff < 0f)
                    _speedCoeff = 0f;
            }
        }

        private void MoveToPointCoroutine(Vector3 point, float time)
        {
            // Only one move runs at a time, and a new target replaces the previous one.
            if (_moveCoroutine != null)
            {
                StopCoroutine(_moveCoroutine);
            }

            _moveCoroutine = StartCoroutine(CoMoveToPoint(point, time));
        }

        private IEnumerator CoMoveToPoint(Vector3 point, float time)
        {
            float elapsed = 0f;
            Vector3 startPos = cachedTransform.position;
            while (elapsed < time)
            {
                cachedTransform.position = Vector3.Lerp(startPos, point, elapsed / time);
                // Progress advances with _speedCoeff, so the move takes longer than time while the
                // speed is below 1 and stalls at zero.
                elapsed += Time.deltaTime * _speedCoeff;
                yield return null;
            }
        }
    }
}
