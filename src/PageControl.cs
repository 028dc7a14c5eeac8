/*
 * Runs a horizontal swipe pager that lays MenuControl pages out one screen width apart under
 * pageTransform. It drags that transform with touch or mouse, then tweens it to the nearest page
 * or the flicked-to page. Update turns input into OnDown, OnMove and OnUp. Drags go through
 * UpdatePageTransform, which shares Button.CurrentControl with buttons, so a drag longer than 0.3
 * units cancels a pressed button and takes over. During drag and snap, the indicator's index
 * tracks the page; it is copied into _currentIndex when the snap finishes. onMove receives the two
 * neighbouring pages and the fraction between them.
 */
using UnityEngine;

public class PageControl : MonoBehaviour
{
	public PageIndicator indicator;
	public Transform pageTransform;
	public float vertMargin = 0.66f;
	public bool interactive = true;
	
	BoxCollider2D _boxCollider;
	protected bool _mouseDown;
	public PageControlMoveMethod onMove;

	Vector3 lastPos;
	Vector3 startPos;
	float startTime;
	
	MenuControl[] _pages;
	int _currentIndex;
	
	float pageWidth;
	float dist;

	public BoxCollider2D boxCollider
	{
		get { 
			if (_boxCollider == null) _boxCollider = (BoxCollider2D)collider2D;
			return _boxCollider; 
		}
	}
	
	public bool mouseDown
	{
		get { return _mouseDown; }
	}
	
	public MenuControl[] pages
	{
		get { return _pages; }
		set 
		{ 
			_pages = value;
			// Assigning pages resizes the indicator, then lays the pages out and parents them
			// under pageTransform.
			indicator.pageCount = _pages.Length;
			Resize();
		}
	}
	
	public int currentIndex
	{
		get { return _currentIndex; }
		set {
			if (_pages == null)
			{
				_currentIndex = 0;
			}
			else
			{
				_currentIndex = Mathf.Clamp(value, 0, _pages.Length - 1);
				// Jumps straight to the page without animation, since page i sits at i *
				// pageWidth.
				pageTransform.localPosition = new Vector3(-_currentIndex * pageWidth, 0);
				indicator.currentIndex = _currentIndex;
			}
		}
	}
	
	public MenuControl currentPage
	{
		get { return _pages != null ? _pages[_currentIndex] : null; }
	}

	void Start ()
	{
		MetaCam.instance.onResize += Resize;
		Resize();
	}
	
	void OnDestroy()
	{
		if (MetaCam.instance != null)
			MetaCam.instance.onResize -= Resize;
	}
	
	void Resize()
	{
		Camera cam = Camera.main;
		// The page width equals the visible world width; the collider height leaves vertMargin
		// free at the top and bottom, so a view 10 units tall gives 8.68.
		Vector2 camSize = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight)) - cam.ScreenToWorldPoint(new Vector3(0, 0));
		pageWidth = camSize.x;
		boxCollider.size = new Vector2(camSize.x, camSize.y - 2 * vertMargin);
		if (_pages != null)
		{
			for (int i = 0, iLen = _pages.Length; i < iLen; ++i)
			{
				_pages[i].transform.localPosition = new Vector3(i * pageWidth, 0);
				_pages[i].transform.parent = pageTransform;
			}
		}
		pageTransform.localPosition = new Vector3(-_currentIndex * pageWidth, 0);
	}
	
	void OnDown(Vector3 position)
	{
		if (interactive && !_mouseDown && Button.ColliderIsHit(position, collider2D))
		{
			_mouseDown = true;
			startPos = lastPos = Camera.main.ScreenToWorldPoint(position);
			startTime = Time.realtimeSinceStartup;
			dist = 0;
			// Touching during a snap stops it and adopts the page the indicator had reached.
			if (LeanTween.isTweening(pageTransform.gameObject))
			{
				LeanTween.cancel(pageTransform.gameObject);
				_currentIndex = indicator.currentIndex;
			}
		}
	}
	
	void OnMove(Vector3 position)
	{
		if (_mouseDown)
		{
			UpdatePageTransform(position);
			UpdateIndicator();
		}
	}
	
	void OnUp(Vector3 position)
	{
		if (_mouseDown)
		{
			_mouseDown = false;
			
			UpdatePageTransform(position);
			
			float deltaT = Time.realtimeSinceStartup - startTime;
			// Speed is in world units per second over the whole gesture. Above 5, it counts as a
			// flick and moves exactly one page against the drag: a leftward drag (negative speed)
			// gives _currentIndex + 1.
			float speed = (lastPos.x - startPos.x) / deltaT;
			float speedAbs = Mathf.Abs(speed);

			if (speedAbs > 5)
			{
				int min = 0;
				int max = pages.Length - 1;
				indicator.currentIndex = Mathf.Clamp(_currentIndex - Mathf.RoundToInt(speed / speedAbs), min, max);
			}
			else
			{
				UpdateIndicator();
			}
			
		    float snap = -(indicator.currentIndex * pageWidth);
			float snapDist = Mathf.Abs(snap - pageTransform.position.x);
			// Snap time is 0.15 seconds per unit of distance, so a 4-unit gap takes 0.6 seconds.
			float snapDuration = snapDist * 0.15f;

			LeanTween.value(pageTransform.gameObject, OnSnapUpdate, pageTransform.position.x, snap, snapDuration)
				.setEase(LeanTweenType.easeOutCubic)
				.setOnComplete(OnSnapComplete);
		}
	}
	
	void OnSnapUpdate(float x)
	{
		Vector3 p = pageTransform.localPosition;
		p.x = x;
			pageTransform.localPosition = p;
		OnMovePages();
	}
	
	void OnSnapComplete()
	{
		_currentIndex = indicator.currentIndex;
		// Every page is cast to PuzzleListMenuControl to record the chapter shown; clearing
		// CurrentControl ends the drag's ownership of input.
		GameControl.instance.currentChapterIndex = ((PuzzleListMenuControl)_pages[_currentIndex]).chapterIndex;
		Button.CurrentControl = null;
	}

	void OnMovePages()
	{
		if (onMove != null)
		{
			// The fractional page index: x = -7.5 with width 5 gives 1.5, so onMove(1, 2, 0.5).
			float fpi = -pageTransform.position.x / pageWidth;
			int pi = Mathf.FloorToInt(fpi);

			onMove(Mathf.Clamp(pi, 0, _pages.Length - 1),
				   Mathf.Clamp(pi + 1, 0, _pages.Length - 1),
				   fpi - pi);
		}
	}

	void UpdatePageTransform(Vector3 position)
    {
		Vector3 mousePos = Camera.main.ScreenToWorldPoint(position);
		float startX = pageTransform.position.x;
		// Rubber banding: between the first and last page, the pages follow the pointer fully;
		// past either end, only 15% of the motion is applied.
		float div = (startX > (1 - pages.Length) * pageWidth && startX < 0) ? 1.0f : 0.15f;
        float deltaX = (mousePos.x - lastPos.x) * div;
		
		if (Button.CurrentControl == null)
		{
			Button.CurrentControl = this;
		}
		// Another control holds input: the drag distance accumulates until 0.3 units, then that
		// button is cancelled and the pager takes over.
		if (Button.CurrentControl != this)
		{
			dist += Mathf.Abs(deltaX);
			if (dist > 0.3f)
			{
				((Button)Button.CurrentControl).Cancel();
				Button.CurrentControl = this;
			}
		}
		if (Button.CurrentControl == this)
		{
			pageTransform.Translate(deltaX, 0, 0);
			OnMovePages();
		}
		
		lastPos = mousePos;
	}
	
	void UpdateIndicator()
	{
		// Rounds to the nearest page, e.g. x = -6 with width 5 gives 1.2, so page 1.
		indicator.currentIndex = Mathf.Clamp(Mathf.RoundToInt(-pageTransform.position.x / pageWidth), 0, pages.Length - 1);
	}

	void Update()
	{
	    // Only the first touch is read; the mouse is the fallback. Losing the button while
	    // mouseDown is still set is treated as a release.
	    if (0 < Input.touchCount) {
	        Touch touch = Input.GetTouch(0);
	        switch (touch.phase)
			{
				case TouchPhase.Began:
					OnDown(touch.position);
					break;
				case TouchPhase.Moved:
					OnMove(touch.position);
					break;
				case TouchPhase.Ended:
					OnUp(touch.position);
					break;
				case TouchPhase.Canceled:
					OnUp(touch.position);
					break;
			}
	    } else if(Input.mousePresent) {
	        if(Input.GetMouseButtonDown(0))
				OnDown(Input.mousePosition);
	        else if(Input.GetMouseButtonUp(0) || (!Input.GetMouseButton(0) && mouseDown))
				OnUp(Input.mousePosition);
	        else if(Input.GetMouseButton(0))
				OnMove(Input.mousePosition);
	    }
	}
}
