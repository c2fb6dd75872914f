/*
 * Scrollable list screen built on CGUI that fills an NGUI grid from a template widget. With
 * _OptimizedMenu set, Awake sizes a recycling pool to the rows that fit the panel plus a buffer,
 * and items are taken from a hidden Pool child instead of being instantiated. Drag and scroll
 * events on each item record the scroll direction, and visibility callbacks from
 * CGUIVisibilityNotify move an off-screen item to the other end of the list and reindex it.
 * ClearMenu returns items to the pool, or destroys them when there is no pool.
 */
using UnityEngine;
using SelneRa;

public class CGUIMenu : CGUI
{
	public UIPanel _Panel;
	public UIGrid _Grid;
	public UIScrollView _ScrollView;
	public GameObject _TemplateWidget;
	public bool _OptimizedMenu = false;
	public int _BufferItemsCount = 5;
	public Transform _Pool;

    /// <summary>
    /// Last drag delta y, or the negated scroll delta; zero, as at start and after ClearMenu, stops
    /// recycling in HandleOnVisibilityChanged.
    /// </summary>
    protected float mDirection = 0f;
    /// <summary>
    /// Rows that fit in the panel; the pool holds this many items plus _BufferItemsCount.
    /// </summary>
    protected int mItemsInMenu = 0;
    /// <summary>
    /// Upper bound on item indices; SetNextItemInMenu never moves an item past index mMaxItems - 1.
    /// </summary>
    protected int mMaxItems = 0;

	protected override void Awake()
	{
		base.Awake();
		
		if(_OptimizedMenu)
		{
			if(_Panel != null)
			{
				// Example: a panel 400 high and a template collider 90 high give CeilToInt(4.44) =
				// 5 rows, so with the default buffer of 5 the pool gets 10 items.
				mItemsInMenu = Mathf.CeilToInt(_Panel.height / _TemplateWidget.GetComponent<BoxCollider>().size.y);
				CreatePool();
			}
		}
	}

	private void CreatePool()
	{
		if(_Pool == null)
		{
			// Reuses an existing child named Pool before creating a new one.
			_Pool = transform.Find("Pool");
		}
		
		if(_Pool == null)
		{
			_Pool = (new GameObject()).transform;
			_Pool.parent = this.transform;
			_Pool.localScale = Vector3.one;
			
			_Pool.name = "Pool";
		}
		
		if(_Pool != null)
		{
			// The pool object is deactivated, so pooled items stay hidden until moved under the
			// grid.
			_Pool.gameObject.SetActive(false);
			
			// Items are created only into an empty pool, so calling this again does not grow it;
			// each item gets its creation order as its index.
			if(_Pool.childCount == 0)
			{
				for(int i = 0; i < (mItemsInMenu + _BufferItemsCount); i++)
				{
					GameObject newWidget = CreateWidget();
					newWidget.transform.parent = _Pool.transform;
					newWidget.transform.localPosition = Vector3.zero;
					
					CGWidget cgWidget = newWidget.GetComponent<CGWidget>();
					if(cgWidget != null)
					{
						cgWidget.SetIndex(i);
					}
				}
			}
		}
	}
	
	public virtual GameObject CreateWidget()
	{
		if(_TemplateWidget != null)
		{
			// Spawned well above the origin, then every item forwards drag and scroll events to
			// this menu so scrolling over items updates mDirection.
			GameObject newWidget = GameObject.Instantiate(_TemplateWidget, Vector3.up*1000f,Quaternion.identity) as GameObject;
			UIEventListener.Get(newWidget).onDrag += OnDrag;
			UIEventListener.Get(newWidget).onDragEnd += OnDragOver;
			UIEventListener.Get(newWidget).onDragOut += OnDragOver;
			UIEventListener.Get(newWidget).onDragOver += OnDragOver;
			UIEventListener.Get(newWidget).onScroll += OnScroll;
			
			CGWidget childCGWIdget = newWidget.GetComponent<CGWidget>();
			if(childCGWIdget == null)
			{
				childCGWIdget = newWidget.AddComponent<CGWidget>();
			}
			
			return newWidget;
		}
		return null;
	}

	public virtual GameObject AddTemplateWidget()
    {
        if (_TemplateWidget != null)
        {
			GameObject newWidget = null;
			
			// Takes the first pooled child if there is one, otherwise makes a new item; either way
			// it is moved under the grid at unit scale and the local origin.
			if(_Pool != null && _Pool.childCount > 0 && _Pool.GetChild(0) != null)
			{
				newWidget = _Pool.GetChild(0).gameObject;
			}
			else
			{
				newWidget = CreateWidget();
			}
			
			CGUIVisibilityNotify v = newWidget.GetComponent<CGUIVisibilityNotify>();
		
			if(v == null)
			{
				v = newWidget.AddComponent<CGUIVisibilityNotify>();
			}
			
			// Clearing the delegate first drops handlers left from earlier uses of a recycled
			// item, so each visibility change reaches HandleOnVisibilityChanged once.
			v._OnVisibilityChanged = null;
			v._OnVisibilityChanged += HandleOnVisibilityChanged;
			
			if(_Grid != null)
			{
				newWidget.transform.parent = _Grid.transform;
	        }
			else
			{
				Debug.LogError("grid is null in "+gameObject.name);
			}

			newWidget.transform.localScale = Vector3.one;
			newWidget.transform.localPosition = Vector3.zero;

            return newWidget;
        }

        Debug.LogError("Template widget is null in " + gameObject.name);
        return null;
    }

	protected virtual void OnDrag(GameObject inObj , Vector2 delta)
	{
		if(NGUITools.GetActive(this))
		{
			mDirection = delta.y;
		}
	}
	
	protected virtual void OnDragOver(GameObject inObj)
	{
	}
	
	protected virtual void OnScroll(GameObject inObj , float delta)
	{
		if(NGUITools.GetActive(this))
		{
			mDirection = delta * -1f;
		}
	}

	/// <summary>
	/// Like the pool branch of AddTemplateWidget, but also activates the item and repositions the
	/// grid; returns null when the pool is missing or empty.
	/// </summary>
	private CGWidget GetPoolItem()
	{
		CGWidget retWidget = null;
		
		if(_Pool != null && _Pool.childCount > 0)
		{
			Transform item = _Pool.GetChild(0);
			item.parent = _Grid.transform;
			item.localPosition = Vector3.zero;
			item.gameObject.SetActive(true);
			
			retWidget = item.GetComponent<CGWidget>();
			
			_Grid.Reposition();
			
			CGUIVisibilityNotify v = item.gameObject.GetComponent<CGUIVisibilityNotify>();
			
			if(v == null)
			{
				v = item.gameObject.AddComponent<CGUIVisibilityNotify>();
			}
			
			v._OnVisibilityChanged = null;
			v._OnVisibilityChanged += HandleOnVisibilityChanged;
		}
		
		return retWidget;
	}

	/// <summary>
	/// Acts only when a widget has just gone out of view while a direction is set. For a positive
	/// direction it looks for a widget _BufferItemsCount places before the hidden one, then one
	/// place closer each step, stopping after _BufferItemsCount/2 + 1 places; a negative direction
	/// looks the same distances ahead. Example: buffer 5 and hidden index 12 with positive
	/// direction try indices 7, 8 and 9, since 5/2 = 2. The first match goes to SetNextItemInMenu.
	/// </summary>
	protected virtual void HandleOnVisibilityChanged(UIWidget widget, bool isVisible)
	{
		if(!isVisible && mDirection != 0f)
		{
			if(_OptimizedMenu)
			{
				CGWidget inWid = widget.GetComponent<CGWidget>();
				
				CGWidget itemToMove = null;
				
				if(mDirection > 0f)
				{
					// Index 0 is the head of the list, so hiding it moves nothing in this
					// direction.
					if(inWid.GetIndex() != 0)
					{
						for(int i = _BufferItemsCount;i>(_BufferItemsCount/2);i--)
						{
							itemToMove = FindWidgetByIndex(inWid.GetIndex() - i);
							if(itemToMove != null)
							{
								break;
							}
						}
					}
				}
				else if(mDirection < 0f)
				{
					if(inWid.GetIndex() <= (mMaxItems - (_BufferItemsCount/2)))
					{
						for(int i = _BufferItemsCount;i>(_BufferItemsCount/2);i--)
						{
							itemToMove = FindWidgetByIndex(inWid.GetIndex() + i);
							
							if(itemToMove != null)
							{
								break;
							}
						}
					}
				}
				
				if(itemToMove == null)
				{
					return;
				}
				
				if(itemToMove != null)
				{
					SetNextItemInMenu(itemToMove);
				}
			}
		}
	}
	
	private int GetItemIndex(UIWidget inWidget)
	{
		if(inWidget != null)
		{
			CGWidget inCGWidget = inWidget.GetComponent<CGWidget>();
			
			if(inCGWidget != null)
			{
				return inCGWidget.GetIndex();
			}
		}
		
		return 0;
	}

	/// <summary>
	/// A positive direction moves the item one pool length further down: its index grows by
	/// mItemsInMenu + _BufferItemsCount and its y becomes that index times the cell height,
	/// negated. Example: 5 rows, buffer 5, cell height 80, index 3 becomes 13 at y = -1040. A
	/// negative direction subtracts the same length from the index and raises y by that many cells
	/// from where it was. Positive moves past mMaxItems - 1 and negative moves below 0 are dropped.
	/// </summary>
	protected virtual void SetNextItemInMenu(CGWidget inWidget)
	{
		if(inWidget != null)
		{
			int currentIndex = inWidget.GetIndex();
			
			Vector3 initialPos = inWidget.transform.localPosition;
			float newY = 0f;
			
			if(mDirection > 0f)
			{
				if(currentIndex > (mMaxItems-1))
				{
					return;
				}
				
				currentIndex = (mItemsInMenu + _BufferItemsCount) + currentIndex;
			
				if(currentIndex > (mMaxItems-1))
				{
					return;
				}
				
				newY = _Grid.cellHeight * currentIndex * -1f;
			}
			else if(mDirection < 0f)
			{
				currentIndex = currentIndex - (mItemsInMenu + _BufferItemsCount);
			
				if(currentIndex < 0)
				{
					return;
				}
				
				newY = _Grid.cellHeight * (mItemsInMenu+_BufferItemsCount);
				newY = initialPos.y + newY;
			}
			
			inWidget.SetIndex(currentIndex);
			
			inWidget.transform.localPosition = new Vector3(initialPos.x,newY,initialPos.z);
		}
	}
	
	public void ClearMenu()
	{
		mDirection = 0f;
		if (_Grid != null && _Grid.transform.childCount > 0)
		{
			int iGridChildCount = _Grid.transform.childCount;
			for (int iChild = 0; iChild < iGridChildCount; iChild++)
			{
				// Always takes child 0: moving it to the pool or detaching it takes it out of the
				// grid at once, so the next child becomes first; detaching before Destroy matters
				// because Destroy only takes effect at the end of the frame.
				Transform child = _Grid.transform.GetChild(0);//first
				if (_Pool != null)
				{
					// Items going back to the pool receive a Reset message, which they may ignore.
					child.gameObject.SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
					child.SetParent(_Pool);
				}
				else
				{
					child.parent = null;
					Destroy(child.gameObject);
				}
			}
		}
	}
}
