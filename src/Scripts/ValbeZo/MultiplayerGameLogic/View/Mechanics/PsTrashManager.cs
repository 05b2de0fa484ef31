/*
 * Holds field settings, a trash prototype and a list of PsTrashMover objects. Private helpers
 * switch every listed object's GameObject on or off together.
 */
using System.Collections.Generic;
using Belvatix.Debug;
using UnityEngine;

namespace ValbeZo
{
    class PsTrashManager : MonoBehaviour
    {
        [SerializeField]
        private Vector2 _fieldSize;

        [SerializeField]
        private float _cellSide;

        [SerializeField]
        private PsTrashMover _trashOrigin;

        private StarCrushCameraInterpollation _cameraInterpolation;

        private List<PsTrashMover> _trashList = new List<PsTrashMover>();

        private bool _isShowTrash = true;

        public void GenerateTrash(StarCrushCameraInterpollation cameraInterpolation)
        {
        }

        private void HideTrash()
        {
            // Acts only on objects already in _trashList; an empty list changes nothing.
            for (int i = 0; i < _trashList.Count; ++i)
            {
                _trashList[i].gameObject.SetActive(false);
            }
        }

        private void ShowTrash()
        {
            for (int i = 0; i < _trashList.Count; ++i)
            {
                _trashList[i].gameObject.SetActive(true);
            }
        }

    }
}
