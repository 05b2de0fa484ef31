/*
 * One fish card in the hangar carousel. Init stores the menu and shop slot, looks up the fish
 * config by ship id and spawns the matching Spine graphic from _fishPrefabs. SetPointIndex tells
 * the card where it sits relative to the current selection, then starts a coroutine that blends
 * the fish tint and the info button's alpha. Only the centered card keeps its skeleton animating;
 * the others are frozen. PlayUnlockAnim plays a one-shot "laugh" and switches to a looping "idle"
 * when it finishes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
    class PsAngarElement : MonoBehaviour
    {
        [SerializeField]
        private SkeletonGraphic[] _fishPrefabs = null;
        private SkeletonGraphic _fishSkeletonGraphic = null;

        [SerializeField]
        private Button _buttonInfo = null;

        [SerializeField]
        private Image _buttonImage = null;

        private PsScreenMainMenu _mainMenu;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private Transform _fishParent;

        /// <summary>
        /// Tint levels are on a 0 to 255 scale. CoChangeColors divides them by 255 for the Color
        /// channels, so 56 gives a grey of about 0.22.
        /// </summary>
        [SerializeField]
        private float _selectedShaderColor = 255f;

        [SerializeField]
        private float _notSelectedShaderColor = 56f;

        public PsFishShopSlot shopSlot { get; private set; }
        public PsFishConfig fishConfig { get; private set; }
        public float alpha { get; set; }

        public void Init(PsScreenMainMenu mainMenu, PsFishShopSlot slot)
        {
            _mainMenu = mainMenu;
            this.shopSlot = slot;

            fishConfig = PsConfigurations.sharedInstance.GetConfigForShipWithId(shopSlot.shipId);

            // Ship ids are treated as 1-based here: id 3 uses _fishPrefabs[2], and id 0 would
            // index out of range.
            _fishSkeletonGraphic = Instantiate(_fishPrefabs[shopSlot.shipId - 1].gameObject).GetComponent<SkeletonGraphic>();
            _fishSkeletonGraphic.transform.SetParent(_fishParent);
            _fishSkeletonGraphic.transform.localPosition = Vector3.zero;
        }

        public void OnBtnClickInfo()
        {
            // Pushes the FishInfo screen, casts it to PsScreenFishInfo and hands it this card and
            // its config.
            PsScreenFishInfo fishInfoScreen = (PsScreenFishInfo)PsUiController.sharedInstance.PushScreenType(PsUiScreen.Type.FishInfo, false);
            fishInfoScreen.Init(_mainMenu, this, fishConfig);

            Debug.LogWarning("Need show fish info");
        }

        /// <summary>
        /// 0 - текущая, 1 - следующая, -1 предыдущая
        /// </summary>
        public void SetPointIndex(PsSwipeSelectFish.PointIndex pointIndex, float moveTime)
        {
            float fishColor = 0f;
            float buttonAlpha = 0f;

            // The centered card gets full tint, a visible button and a running skeleton. Its two
            // neighbours get the dim tint, a hidden button and a frozen skeleton. Any other
            // position goes black and frozen.
            switch (pointIndex)
            {
                case PsSwipeSelectFish.PointIndex.index:
                {
                    fishColor = _selectedShaderColor;
                    buttonAlpha = 1f;

                    _fishSkeletonGraphic.freeze = false;

                    break;
                }
                case PsSwipeSelectFish.PointIndex.indexPlusOne:
                case PsSwipeSelectFish.PointIndex.indexMinusOne:
                {
                    fishColor = _notSelectedShaderColor;
                    buttonAlpha = 0f;

                    _fishSkeletonGraphic.freeze = true;

                    break;
                }
                default:
                {
                    fishColor = 0f;
                    buttonAlpha = 0f;

                    _fishSkeletonGraphic.freeze = true;

                    break;
                }
            }

            // Stops any earlier blend so the new one takes over from the current colors instead of
            // running alongside it.
            StopAllCoroutines();

            StartCoroutine(CoChangeColors(moveTime, fishColor, buttonAlpha));
        }

        public void HideButtonInfo()
        {
            _buttonInfo.gameObject.SetActive(false);
        }

        public void Select()
        {
            _animator.Play("Highlighted");
        }

        public void Deselect()
        {
            _animator.Play("Normal");
        }

        public void PlayUnlockAnim()
        {
            _fishSkeletonGraphic.AnimationState.SetAnimation(0, "laugh", false);
            // The handler unsubscribes itself on the first Complete event, then starts the looping
            // idle.
            _fishSkeletonGraphic.AnimationState.Complete += OnComplete;
        }

        private void OnComplete(Spine.AnimationState state, int trackIndex, int loopCount)
        {
            _fishSkeletonGraphic.AnimationState.Complete -= OnComplete;
            _fishSkeletonGraphic.AnimationState.SetAnimation(0, "idle", true);
        }

        private System.Collections.IEnumerator CoChangeColors(
            float moveTime, float fishColor, float buttonAlpha
            )
        {
            float t = 0f;

            // Start values are read from the current colors, so an interrupted blend carries on
            // from where it stopped. Red alone is taken as the grey level because all three
            // channels are always written equal.
            float startFishColor = _fishSkeletonGraphic.color.r * 255f;
            float startFishAlpha = _buttonImage.color.a;

            while (t < 1f)
            {
                // t reaches 1 after moveTime seconds, or at once when moveTime is zero or
                // negative.
                if (moveTime > 0)
                    t += Time.deltaTime / moveTime;
                else
                    t = 1f;

                if (t > 1f)
                    t = 1f;

                float curColor = Mathf.Lerp(startFishColor, fishColor, t);
                float curAlpha = Mathf.Lerp(startFishAlpha, buttonAlpha, t);

                _fishSkeletonGraphic.color =
                    new Color(curColor / 255f, curColor / 255f, curColor / 255f, 1);

                // Only the alpha of the button image is blended; its RGB is kept as it is.
                _buttonImage.color = new Color(
                    _buttonImage.color.r, _buttonImage.color.g, _buttonImage.color.b,
                    curAlpha);

                yield return null;
            }
        }
    }
}
