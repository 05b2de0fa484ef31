/*
 * Gives a carousel of PsAngarElement items the same drag, swipe and slide behaviour, with items
 * added at runtime through AddItem. Each index change also calls the callback given to Init, and
 * while selected it moves Select from the old element to the new one. Init has to run before the
 * first index change, because the setter calls _onChangeElement directly.
 * SetIndexToLastSelectedFish jumps to the last-used fish with zero duration, so it snaps into
 * place.
 */
namespace ValbeZo {
	using UnityEngine;
	using UnityEngine.UI;
	using Belvatix.Audio;
	using Belvatix.Global;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	class PsSwipeSelectFish : MonoBehaviour {

		/// <summary>
		/// Values index _movePoints: 1 is the centre slot and 3 is the slot for items beyond the
		/// neighbours.
		/// </summary>
		public enum PointIndex {
			indexMinusOne,
			index,
			indexPlusOne,
			others
		};

		private int _index;
		private float _currTime;

		private List<PsAngarElement> _arenaButtons = new List<PsAngarElement>();

		[SerializeField]
		private float _moveTime = 0.3f;

		[SerializeField]
		private Transform[] _movePoints;

		[SerializeField]
		private AnimationCurve _moveCurve;

		[SerializeField]
		private AnimationCurve _timeCurve;

		[SerializeField]
		private float _moveCurveMultiplier = 100f;

		private bool _mouseDown;

		private Vector3 _startClickPos = Vector3.zero;

		[SerializeField]
		private float _distanceForSwipe = 100f;

		[SerializeField]
		private Transform _itemsParent;

		/// <summary>
		/// Receives the previous element, the new element and the move duration in seconds.
		/// </summary>
		private Action<PsAngarElement, PsAngarElement, float> _onChangeElement;

		private bool _isSelected;

		private bool _wasSwipe;

		[SerializeField]
		private float _swipeBackSpeed = 10f;

		private Coroutine _coMoveNotSwipedBack;

		public int index {
			get {
				return _index;
			}

			// prevIndex is taken before wrapping. With 3 items at index 2, ++index stores 0, and
			// the callback gets item 2, item 0 and _currTime.
			set {

				int prevIndex = _index;
				_index = value;
				if (_index >= _arenaButtons.Count) {
					_index = 0;
				}

				if (_index < 0) {
                    _index = _arenaButtons.Count - 1;
				}

				ShowCurrentItem();

				// Selection moves with the index only after OnSelect and before OnDeselect. With
				// one item, prevIndex equals the new index, so that element is deselected and then
				// selected again.
				if (_isSelected) {
					_arenaButtons[prevIndex].Deselect();
					_arenaButtons[_index].Select();
				}

				_onChangeElement(_arenaButtons[prevIndex], _arenaButtons[_index], _currTime);

			}
		}

		private void OnDisable() {
			_mouseDown = false;
		}

		/// <summary>
		/// Same drag handling as the help carousel: the dragged item follows the pointer, a long
		/// horizontal drag changes the index, and a release without a swipe starts the return.
		/// </summary>
		void Update() {
			if (_mouseDown) {
				if (Input.GetMouseButtonUp(0)) {
					_mouseDown = false;
					if (!_wasSwipe) {
						_coMoveNotSwipedBack = StartCoroutine(CoMoveNotSwipedBack());
					}
				}

				// A leftward drag calls OnRightArrowClick and advances the index; a rightward drag
				// goes back.
				if (Mathf.Abs (Input.mousePosition.x - _startClickPos.x) > Mathf.Abs (Input.mousePosition.y - _startClickPos.y) && (Input.mousePosition - _startClickPos).magnitude > _distanceForSwipe) {

					if (Input.mousePosition.x - _startClickPos.x < 0) {
						OnRightArrowClick();
						_wasSwipe = true;
					} else {
						OnLeftArrowClick();
						_wasSwipe = true;
					}
					_mouseDown = false;
				} else {
					if (_mouseDown) {
						float newPosx = _movePoints[1].position.x + (Input.mousePosition.x - _startClickPos.x);
						_arenaButtons[index].transform.position = new Vector3 (newPosx, _arenaButtons[index].transform.position.y, _arenaButtons[index].transform.position.z);
					}
				}
			}
		}

		public void Init(Action<PsAngarElement, PsAngarElement, float> onChangeElement) {
			_onChangeElement = onChangeElement;
		}

		/// <summary>
		/// The call order sets each item's list position, which the index and
		/// SetIndexToLastSelectedFish rely on. The item is reparented and its scale set to one; its
		/// position is set by the next index change.
		/// </summary>
		public void AddItem(PsAngarElement item) {
			_arenaButtons.Add(item);
			item.transform.SetParent(_itemsParent);
			item.transform.localScale = Vector3.one;
		}

		/// <summary>
		/// The index is the fish's numeric value minus one, so item k must stand for the FishType
		/// with value k + 1. None falls back to Piranha.
		/// </summary>
		public void SetIndexToLastSelectedFish() {
			FishType lastUsedFish = SpScriptSingleton<PsGlobalData>.sharedInstance.clientCustomData.GetLastUsedFish();
			if (lastUsedFish == FishType.None) {
				lastUsedFish = FishType.Piranha;
			}

			// Zero duration makes the jump instant and is also passed to the callback; _moveTime
			// is restored afterwards.
			_currTime = 0;
			index = (int)lastUsedFish - 1;
			_currTime = _moveTime;
		}

		public void OnLeftArrowClick() {
			SpCommonAudioManager.sharedInstance.Play("character_swipe");
			--index;
		}

		public void OnRightArrowClick() {
			SpCommonAudioManager.sharedInstance.Play("character_swipe");
			++index;
		}

		public void OnSelect() {
			_isSelected = true;
			_arenaButtons[index].Select();
		}

		public void OnDeselect() {
			_isSelected = false;
			_arenaButtons[index].Deselect();
		}

		public void OnPointerDown() {
			_startClickPos = Input.mousePosition;
			_mouseDown = true;
			_wasSwipe = false;

			if (_coMoveNotSwipedBack != null) {
				StopCoroutine(_coMoveNotSwipedBack);
			}
		}

		/// <summary>
		/// Places every item relative to the new index; the checks below let a neighbour override
		/// the centre when there are fewer than three items.
		/// </summary>
		private void ShowCurrentItem() {
			StopAllCoroutines();
			int indexMinusOne = index - 1;
			if (indexMinusOne < 0) {
				indexMinusOne = _arenaButtons.Count - 1;
			}

			int indexPlusOne = index + 1;
			if (indexPlusOne >= _arenaButtons.Count) {
				indexPlusOne = 0;
			}

			for (int i = 0; i < _arenaButtons.Count; i++) {

				int siblingIndex = 0;
				PointIndex pointIndex = PointIndex.others;
				if (i == index) {
					pointIndex = PointIndex.index;
					siblingIndex = _arenaButtons.Count - 1;
				}
				if (i == indexMinusOne) {
					pointIndex = PointIndex.indexMinusOne;
					siblingIndex = _arenaButtons.Count - 2;
				}
				if (i == indexPlusOne) {
					pointIndex = PointIndex.indexPlusOne;
					siblingIndex = _arenaButtons.Count - 2;
				}
				StartCoroutine(CoMoveToPos(_arenaButtons[i], _movePoints[(int)pointIndex].position, _movePoints[(int)pointIndex].localScale, _currTime, siblingIndex, pointIndex));
			}
		}

		/// <summary>
		/// Slides, scales and fades one item over moveTime seconds. A sibling index of 0 is applied
		/// at once; any other is applied when eased progress passes 0.5.
		/// </summary>
		private IEnumerator CoMoveToPos(PsAngarElement item, Vector3 pos, Vector3 scale, float moveTime, int siblingIndex, PointIndex pointIndex) {

			var t = 0f;
			Vector3 startPos = item.transform.position;
			Vector3 startScale = item.transform.localScale;

			bool isSetSiblingIndex = false;
			if (siblingIndex == 0) {
				isSetSiblingIndex = true;
				item.transform.SetSiblingIndex(siblingIndex);
			}

			item.SetPointIndex(pointIndex, moveTime);
			var time = 0f;
			while (t < 1) {
				if (moveTime > 0) {
					t += Time.deltaTime / moveTime;
				} else {
					t = 1;
				}

				if (t > 1) {
					t = 1;
				}
				time = _timeCurve.Evaluate(t);

				if (!isSetSiblingIndex && time > 0.5f) {
					isSetSiblingIndex = true;
					item.transform.SetSiblingIndex(siblingIndex);
				} 
				Vector3 newPos = Vector3.Lerp(startPos, pos, time);
				if (pointIndex == PointIndex.indexMinusOne || (pointIndex == PointIndex.index && startPos.x < pos.x)) {
					newPos.x -= (_moveCurve.Evaluate(time) * _moveCurveMultiplier);
				}
				if (pointIndex == PointIndex.indexPlusOne || (pointIndex == PointIndex.index && startPos.x > pos.x)) {
					newPos.x += (_moveCurve.Evaluate(time) * _moveCurveMultiplier);
				}
				item.transform.position = newPos;
				item.transform.localScale = Vector3.Lerp(startScale, scale, time);
				// Items moving to the others slot fade as 1 - t; the rest ease back to full alpha
				// by t = 1.
				if (pointIndex == PointIndex.others) {
					item.alpha = 1 - t;
				} else {
					item.alpha = Mathf.Lerp(item.alpha, 1, t);
				}

				yield return null;
			}
		}

		/// <summary>
		/// Returns the current item to the centre point at _swipeBackSpeed per second of progress.
		/// </summary>
		private IEnumerator CoMoveNotSwipedBack() {
			Vector3 startPos = _arenaButtons[index].transform.position;
			float t = 0;
			while (t < 1) {
				t += Time.deltaTime * _swipeBackSpeed;
				if (t > 1) {
					t = 1;
				}
				_arenaButtons[index].transform.position = Vector3.Lerp(startPos, _movePoints[1].position, t);
				yield return null;
			}
			_coMoveNotSwipedBack = null;
		}
	}
}
