/*
 * Abstract base for game objects that, on Start, hook themselves to the GameDirector on the object
 * named "Director". Director broadcasts reach the subclass's changeState and goToPoint, and this
 * object's collision events reach the director's listeners. Tag-based broadcasts act only when the
 * tag matches the GameObject tag saved at Start, and object-based ones only when the GameObject
 * matches. toDestroy undoes the same subscriptions.
 */
using UnityEngine;

public abstract class Entity : MonoBehaviour {
    public delegate void EventCollision(Entity e, GameObject g);
	
    public event EventCollision collisionStarted;
    public event EventCollision collisionEnded;
    public event EventCollision collisionStay;
	
	// Orientation sides
	public const short LEFT = 1;
	public const short RIGHT = 2;
	
	// Orientation up/down
	public const short UP = 3;
	public const short DOWN = 4;
	/// <summary>
	/// TOP and BOTTOM are aliases, so they compare equal to UP and DOWN.
	/// </summary>
	public const short TOP = UP;
	public const short BOTTOM = DOWN;
	
	/// <summary>
	/// NONE shares no value with the four directions, which lets Conga use it for "no pending
	/// turn".
	/// </summary>
	public const short NONE = 6;
	
	// Contact states of a collision
	public const short   	CSTART             	 	= 0;
	public const short 		CEND               	 	= 1;
	public const short	 	CDURING            	 	= 3;	
	public const short   	CACTION				 	= 4;
	
	/// <summary>
	/// These state codes overlap numerically with the direction constants (READY equals LEFT), so a
	/// short's meaning depends on the method that receives it.
	/// </summary>
	public static short READY = 1;
	public static short ACTIVE = 2;
	public static short PAUSED = 3;
	public static short FINISH = 4;
	
	protected short state;
	
	private short orientation;
	private bool isMoving;
	
	public string getTagEnt()
	{
		return tagEnt;
	}
	
	protected string tagEnt;
	
	/// <summary>
	/// Listeners are added before tagEnt is set, and then READY is applied; a subclass that
	/// overrides Start must call this base version to be registered.
	/// </summary>
	protected virtual void Start () 
	{
		addListeners();
		tagEnt = gameObject.tag;
		changeState(READY);
	}
	
	// Update is called once per frame
	protected virtual void Update () 
	{
		
	}
	
	// change entity state
	public abstract void changeState(short _state);	
	
	public abstract void goToPoint(Vector2 _point);
	
	public void toDestroy()
	{
		removeListeners();
	}

	private void addListeners()
	{
		GameDirector director = GameObject.Find("Director").GetComponent<GameDirector>();
		
		director.changeAllEntitiesState += changeState;
		director.changeStateToGameObject += changeStateToGameObjectListener;
		director.changeState += changeStateListener;	
		director.goToPoint += goToPoint;
		
		collisionStarted += director.collisionStartListener;
		collisionEnded += director.collisionEndListener;
		collisionStay += director.collisionStayListener;
	}

	/// <summary>
	/// Looks the director up again and removes exactly the delegates that addListeners added, so
	/// the two methods must stay in step.
	/// </summary>
	private void removeListeners()
	{
		GameDirector director = GameObject.Find("Director").GetComponent<GameDirector>();
		
		director.changeAllEntitiesState -= changeState;
		director.changeStateToGameObject -= changeStateToGameObjectListener;
		director.changeState -= changeStateListener;
		director.goToPoint -= goToPoint;
		
		collisionStarted -= director.collisionStartListener;
		collisionEnded -= director.collisionEndListener;
		collisionStay -= director.collisionStayListener;
    }
	
	public short getState()
	{
		return state;
	}
	
	public short getOrientation()
	{
		return orientation;
	}
	
	public void changeOrientation(short _orientation)
	{
		orientation = _orientation;
	}
	
	public bool getIsMoving()
	{
		return isMoving;
	}
	
	public void setIsMoving(bool _isMoving)
	{
		isMoving = _isMoving;
	}
	
	private void changeStateListener(short _state, string _tagEnt)
	{
		if(_tagEnt.Equals(tagEnt))
		{
			changeState(_state);
		}
	}
	
	private void changeStateToGameObjectListener(GameObject g, short _state)
	{
		if(g == gameObject)
		{
			changeState(_state);
		}
	}
	
	/// <summary>
	/// Overloads goToPoint so a tag-addressed move from the director only reaches entities with
	/// that tag.
	/// </summary>
	private void goToPoint(Vector2 _point, string _tagEnt)
	{
		if(_tagEnt.Equals(tagEnt))
		{
			goToPoint(_point);
		}
	}

	/// <summary>
	/// Raises the event only when it has a subscriber and the OTObject reports a collision object,
	/// and passes that object's GameObject.
	/// </summary>
	protected virtual void onEnterCollision(OTObject owner) 
	{
        if (collisionStarted != null && owner.collisionObject != null)
            collisionStarted(this,owner.collisionObject.gameObject);
    }

    protected virtual void onExitCollision(OTObject owner) 
	{
        if (collisionEnded != null && owner.collisionObject != null)
            collisionEnded(this,owner.collisionObject.gameObject);
    }

    protected virtual void onStayCollision(OTObject owner) 
	{
        if (collisionStay != null && owner.collisionObject != null)
            collisionStay(this,owner.collisionObject.gameObject);
    }
}
