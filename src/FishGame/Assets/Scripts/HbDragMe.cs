/*
 * Moves a dragged UI object with the pointer and forwards begin-drag, end-drag and click to
 * callbacks set by its owner. A counter lets several callers lock it at once, and while locked it
 * neither moves nor calls back. Only OnPointerClick comes from an EventSystem interface here; the
 * drag methods are called by other code.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;

class HbDragMe : MonoBehaviour, IPointerClickHandler
{
	public bool fromDeck { get; set; }

	private Action<HbDragMe> _onBeginDragObj;
	private Action<HbDragMe, PointerEventData> _onEndDragObj;
	private Action<HbDragMe> _onClick;

	/// <summary>
	/// Lock count. For example, two Lock calls need two Unlock(false) calls before isLocked is
	/// false.
	/// </summary>
	private int _lockSemaphore;

	public void Init(Action<HbDragMe> onBeginDragObj, Action<HbDragMe, PointerEventData> onEndDragObj)
	{
		_onBeginDragObj = onBeginDragObj;
		_onEndDragObj = onEndDragObj;
	}

	public void SetOnClick(Action<HbDragMe> onClick)
	{
		_onClick = onClick;
	}

	public virtual HbDragMe OnBeginDrag(PointerEventData eventData)
	{
		if (_onBeginDragObj != null && !isLocked)
		{
			_onBeginDragObj(this);
		}

		// Returns this even when locked or when no callback is set.
		return this;
	}

	public virtual void OnDrag(PointerEventData data)
	{
		if (!isLocked)
		{
			// The pointer delta is divided by Screen.width/1024. For example, on a 2048-pixel-wide
			// screen a 10-pixel move shifts the object by 5 units.
			this.transform.position = (Vector2)this.transform.position + data.delta / (Screen.width / 1024.0f);
		}
	}

	public virtual void OnEndDrag(PointerEventData eventData)
	{
		if (_onEndDragObj != null && !isLocked)
		{
			_onEndDragObj(this, eventData);
		}
	}

	public virtual void OnPointerClick(PointerEventData eventData)
	{
		if (_onClick != null && !isLocked)
		{
			_onClick(this);
		}
	}

	public bool isLocked
	{
		get
		{
			return _lockSemaphore > 0;
		}
	}

	public void Lock()
	{
		_lockSemaphore++;
	}

	public void Unlock(bool isForce)
	{
		if (isForce)
		{
			// With force the count is set to 1 before the decrement, so it always ends at 0
			// whatever the nesting depth.
			_lockSemaphore = 1;
		}

		_lockSemaphore--;
	}
}
