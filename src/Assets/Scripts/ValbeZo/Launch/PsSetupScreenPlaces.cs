using UnityEngine;

namespace ValbeZo
{
    /// <summary>
    /// The scene's start object: the places the screens go to, the UI camera and the bad Wi-Fi sign. It hands
    /// them to the UI controller, which pushes the first screen, and shows the battle world behind the menu.
    /// </summary>
    internal class PsSetupScreenPlaces : MonoBehaviour
    {
        [SerializeField] private Transform _screensParent;
        [SerializeField] private Transform _resourcePanelParent;
        [SerializeField] private Transform _windowsParent;
        [SerializeField] private Transform _overAllParent;
        [SerializeField] private Camera _uiCamera;
        [SerializeField] private PsBadWiFi _badWiFi;
        [SerializeField] private StarCrushCameraInterpollation _battleCamera;
        [SerializeField] private StarCrushGameFieldManager _battleBackgroundPrefab;

        private StarCrushGameFieldManager _battleBackground;

        private void Start()
        {
            PsUiController.SetUpScreenPlaces(this, _screensParent, _resourcePanelParent, _windowsParent, _overAllParent, _uiCamera, _badWiFi);
        }

        public void TryShowBattleBackgroundInMenu()
        {
            if (_battleBackground == null)
            {
                _battleBackground = Instantiate(_battleBackgroundPrefab);
                _battleBackground.InitForMenu(_battleCamera);
                _battleCamera.SetUpCameraPositionsForMenu();
            }
        }

        public void TryStartFlyCameraOverWorld()
        {
            _battleCamera.StopFlyCameraOverWorld();
            _battleCamera.StartFlyCameraOverWorld();
        }

        public void TryHideBattleBackgroundInMenu()
        {
            _battleCamera.StopFlyCameraOverWorld();
            if (_battleBackground != null)
            {
                Destroy(_battleBackground.gameObject);
                _battleBackground = null;
            }
        }
    }
}
