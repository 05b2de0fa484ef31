/*
 * A ScrollRect that shares one pointer gesture between scrolling and dragging an item. OnBeginDrag
 * finds an HbDragMe under the pointer. On the first moving event, OnDrag decides whether the
 * gesture is a vertical item drag or a horizontal scroll, and OnEndDrag clears that choice.
 * Optional left and right buttons step the view, and their interactable state is refreshed
 * whenever the content moves.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal class HbScrollRectAndDrag : ScrollRect
{
    public HbScrollRectAndDrag()
    {
    }

    private bool _isScrollDetected;
    private bool _isDragDetected;
    private HbDragMe _dragObj;
    private bool _lockDrag = false;

    [SerializeField]
    private Button _leftScrollbutton;
    [SerializeField]
    private Button _rightScrollbutton;
    [SerializeField]
    private float _scrollButtonSpeed = 12f;
    [SerializeField]
    private int _minChildCount = 5;

    private void Start()
    {
        if (_leftScrollbutton != null)
        {
            _leftScrollbutton.onClick.AddListener(OnLeftClick);
        }
        if (_rightScrollbutton != null)
        {
            _rightScrollbutton.onClick.AddListener(OnRightClick);
        }

        // The view starts at the left end.
        horizontalNormalizedPosition = 0;

        SetUpScrollButtons();
    }

    protected override void SetContentAnchoredPosition(Vector2 position)
    {
        base.SetContentAnchoredPosition(position);
        SetUpScrollButtons();
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (!_lockDrag)
        {
            base.OnBeginDrag(eventData);
        }

        _isScrollDetected = false;
        _isDragDetected = false;

        var raycastResults = new List<RaycastResult>();
        // The loop assigns _dragObj on each hit it tests, so it ends null when no hit lies under
        // an HbDragMe.
        EventSystem.current.RaycastAll(eventData, raycastResults);

        foreach (var raycast in raycastResults)
        {
            if (raycast.gameObject.transform.parent != null 
                && (_dragObj = raycast.gameObject.transform.parent.GetComponentInParent<HbDragMe>()) != null)
            {
                break;
            }
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (_dragObj != null && !_isScrollDetected && !_isDragDetected)
        {
            // Mostly vertical movement hands the gesture to the item, whose OnBeginDrag returns
            // the object that will follow the pointer, or null. Horizontal movement commits to
            // scrolling for the rest of the gesture. A zero delta decides nothing and waits for
            // the next event.
            if (eventData.delta.y != 0 && Mathf.Abs(eventData.delta.y) > Mathf.Abs(eventData.delta.x))
            {
                _dragObj = _dragObj.OnBeginDrag(eventData);
                if (_dragObj != null)
                {
                    _isDragDetected = true;
                }
            }
            else if (eventData.delta.x != 0)
            {
                _isScrollDetected = true;
                _dragObj = null;
            }
        }

        // While an item is dragged the ScrollRect gets no drag events, so the content does not
        // move.
        if (_isDragDetected)
        {
            _dragObj.OnDrag(eventData);
        }
        else if (!_lockDrag)
        {
            base.OnDrag(eventData);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (!_lockDrag)
        {
            base.OnEndDrag(eventData);
        }

        if (_isDragDetected && _dragObj != null)
        {
            _dragObj.OnEndDrag(eventData);
        }

        // Reset so that the next gesture starts undecided.
        _dragObj = null;
        _isScrollDetected = false;
        _isDragDetected = false;
    }

    public void ContentUpdated()
    {
        SetUpScrollButtons();
    }

    private void OnLeftClick()
    {
        if (!_lockDrag)
        {
            StopAllCoroutines();
            // Each press moves by one child's share of the range. With 10 children, 0.3 goes to
            // 0.2.
            StartCoroutine(SetToDesiredPosition(horizontalNormalizedPosition - 1f / content.childCount));
        }
    }

    private void OnRightClick()
    {
        if (!_lockDrag)
        {
            StopAllCoroutines();
            StartCoroutine(SetToDesiredPosition(horizontalNormalizedPosition + 1f / content.childCount));
        }
    }

    private IEnumerator SetToDesiredPosition(float desiredPosition)
    {
        desiredPosition = Mathf.Clamp01(desiredPosition);
        // Eases toward the clamped target each frame and snaps once within 0.01. A new press stops
        // the running move first.
        while (Mathf.Abs(horizontalNormalizedPosition - desiredPosition) > 0.01f)
        {
            horizontalNormalizedPosition = Mathf.Lerp(horizontalNormalizedPosition, desiredPosition, Time.deltaTime * _scrollButtonSpeed);
            yield return null;
        }

        horizontalNormalizedPosition = desiredPosition;

        SetUpScrollButtons();
    }

    private void SetUpScrollButtons()
    {
        if (_leftScrollbutton != null && _rightScrollbutton != null)
        {
            // With no more than _minChildCount children (5 by default) both buttons stay disabled.
            // Otherwise each button is enabled while there is room to move that way.
            if (content.childCount <= _minChildCount)
            {
                _leftScrollbutton.interactable = false;
                _rightScrollbutton.interactable = false;

                return;
            }

            _leftScrollbutton.interactable = horizontalNormalizedPosition > 0 ? true : false;
            _rightScrollbutton.interactable = horizontalNormalizedPosition < 1 ? true : false;
        }
    }

}
