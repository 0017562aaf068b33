/*
 * Plays one dancer on the grid. Start points its sprite's collision callbacks at the Entity
 * handlers, subscribes to the director's doConga and deletePersonsAlone events, and binds
 * getCongaIndexForPerson to the Conga. placeAtPoint and goToPoint convert grid cells to world
 * positions using matrixRect and the node size, and mark occupied cells in director.matrix. On
 * doConga, a person on the line plays a conga animation and shows a child power sprite for 0.2 s,
 * during which block contacts go to powerCollidesWithBlock. Entering FINISH unsubscribes both
 * events and destroys the object after a short delay.
 */
using UnityEngine;
using System.Collections;

public class Person: Entity {
	public static short TO_DIE = 1;
	public static short TO_RESCUE = 2;
	public static short TO_NONE = -1;

	private short direction;
	private GameDirector director;
	private OTAnimatingSprite sprite;
	private bool  onConga;
	private short endTarget;
	private OTAnimatingSprite powerSprite;
	/// <summary>
	/// This is true for the 0.2 s window in stopConga. While it is set, power-sprite contacts with
	/// blocks score, and direction changes do not replace the conga animation.
	/// </summary>
	private bool  doingConga;

	#region  EVENTS
	public delegate int EventPerson(Person p);

	/// <summary>
	/// Start binds this to Conga.getPersonIndexListener, and with that single handler the call
	/// returns this person's index in the line.
	/// </summary>
	public event EventPerson getCongaIndexForPerson;

	#endregion

	protected override void  Start () {
		base.Start ();
		sprite = GetComponent<OTAnimatingSprite> ();
		sprite.onEnter = this.onEnterCollision;
		sprite.onExit = this.onExitCollision; 
		sprite.onStay = this.onStayCollision;

		director = GameObject.Find("Director").GetComponent<GameDirector> ();
		Conga conga = GameObject.Find ("Conga").GetComponent<Conga> ();
		getCongaIndexForPerson += new Person.EventPerson(conga.getPersonIndexListener);
		director.deletePersonsAlone += new GameDirector.EventVoid (deletePersonsAloneListener);
		onConga = false;
		changeState(Entity.ACTIVE);
		director.doConga += new GameDirector.EventVoid(doCongaListener);
		doingConga = false;
		endTarget = TO_NONE;
	}

	public void deletePersonsAloneListener() {
		if (!getOnConga() && gameObject.tag.Equals(GameDirector.PERSON_TAG)) {
			changeState(Entity.FINISH);
		}
	}

	public void setEndTarget(short _endTarget) {
		endTarget = _endTarget;
	}

	public short getEndTarget() {
		return endTarget;
	}

	public void playDieAnimation() {
		if (sprite != null) {
				sprite.size = new Vector2(32, 48);
				sprite.Play("Die");
		}
	}

	/// <summary>
	/// Removing with a new delegate instance works because delegates compare equal by target and
	/// method. The object itself is destroyed only after the delay.
	/// </summary>
	IEnumerator beforeDie(float _delay) {
		onConga = false;
		director.doConga -= new GameDirector.EventVoid(doCongaListener);
		yield return new WaitForSeconds(_delay);
		Destroy(gameObject);
	}

	protected override void  Update () {
		if (sprite != null && getState() == Entity.ACTIVE) {
			if (sprite.alpha == 0.0f) {
				sprite.alpha = 1.0f;
			}
			
		}
	}

	/// <summary>
	/// The state is stored before the branch, so getState already returns the new value inside the
	/// handlers it triggers.
	/// </summary>
	public override void changeState(short _state) {
		state 		= _state;
		if (state == Entity.FINISH) {
			director.deletePersonsAlone -= new GameDirector.EventVoid (deletePersonsAloneListener);
			StartCoroutine(beforeDie(0.01f));
		} else if (state == Entity.ACTIVE) {

			// get the power sprite as reference
			powerSprite = null;
			// The search includes the person's own sprite. The first sprite tagged Power becomes
			// the power sprite and stays hidden until a conga.
			OTAnimatingSprite[] children = this.GetComponentsInChildren<OTAnimatingSprite>();
			foreach (OTAnimatingSprite c in children) {	
				if (c.tag.Equals("Power")) {
					powerSprite = c;
					this.hidePowerSprite();
					powerSprite.PlayOnce("Power");
					powerSprite.tintColor = new Color(255, 255, 255, 255);
					// It is assigned to the stay callback, so a block is reported on every overlap
					// update, not just once.
					powerSprite.onStay = this.onEnterCollisionPower;
					this.hidePowerSprite();
					break;
				}
			}		
		} else if (state == Entity.PAUSED) {
			if (sprite != null) {
				sprite.Pauze();
			}
		}
		
	}

	/// <summary>
	/// Clears the cell computed from the current position, moves, then marks the target cell. For
	/// example, with node 32 and rect.x −320, column 3 lands at −320 + 96 = −224, plus half the
	/// sprite width.
	/// </summary>
	public override void goToPoint(Vector2 matrixPoint) {
		director.matrix[(int)getPersonMatrixPoint().x, (int)getPersonMatrixPoint().y] 		= 0;
		float screenX  	= (int)matrixPoint.x * director.matrixNodeSize + director.matrixRect.x;
		float screenY  	= (int)matrixPoint.y * director.matrixNodeSize - director.matrixRect.y + director.matrixRect.height;	
		transform.position 		= new Vector2(screenX + (sprite.size.x * 0.5f), screenY + (sprite.size.y * 0.5f));
		director.matrix[(int)matrixPoint.x, (int)matrixPoint.y] 		= 1;
	}

	protected override void onEnterCollision(OTObject owner) {
		base.onEnterCollision(owner);
	}
	
	protected override void onExitCollision(OTObject owner) {
		base.onExitCollision(owner);
	}
	
	protected override void onStayCollision(OTObject owner) {
		base.onStayCollision(owner);
	}

	// CONTROL WHEN POWER SPRITE COLLIDES WITH BLOCK
	private void onEnterCollisionPower(OTObject owner) {
		
		if (owner != null) {
			if (owner.collisionObject != null) {
				if (owner.collisionObject.gameObject != null) {
					if (owner.collisionObject.gameObject.tag.Equals("Block")) {
						if (doingConga) {
							print(owner.tag + " collision " + getCongaIndexForPerson(this) + " with " + owner.collisionObject.gameObject.tag);
							director.powerCollidesWithBlock(owner.collisionObject.gameObject, Entity.CSTART);
						}
					}
				}
			}
		}

	}

	public short getDirection() {
		return direction;
	}
	
	/// <summary>
	/// During a conga only the direction is stored, and stopConga plays the matching walk animation
	/// afterwards.
	/// </summary>
	public void setDirection(short _direction) {
		direction 					= _direction;
		// change sprite animation
		if (sprite != null && !doingConga) {
			if (direction == Person.TOP) {
				sprite.PlayLoop ("walkUp");
			}
			else if (direction == Person.BOTTOM) {
				sprite.PlayLoop ("walkDown");				
			}		
			else if (direction == Person.RIGHT) {
				sprite.PlayLoop ("walkRight");
			}		
			else if (direction == Person.LEFT) {
				sprite.PlayLoop ("walkLeft");
			}		
	    }
	}

	public bool getOnConga() {
		return onConga;
	}

	public void setOnConga(bool _onConga) {
		onConga = _onConga;
		if (!onConga) {
			sprite.ShowFrame(1);
		}
	}
	/// <summary>
	/// Looks up the director and sprite itself because ObjectGenerator calls this right after
	/// Instantiate, before Start has run. The sprite stays hidden while it is moved.
	/// </summary>
	public void placeAtPoint(Vector2 matrixPoint) {
		director 								= GameObject.Find("Director").GetComponent<GameDirector>();
		sprite 									= GetComponent<OTAnimatingSprite>();
		sprite.visible 							= false;
		
		float screenX  	= matrixPoint.x * director.matrixNodeSize + director.matrixRect.x;
		float screenY  	= matrixPoint.y * director.matrixNodeSize - director.matrixRect.y + director.matrixRect.height;	
		transform.position 		= new Vector2(screenX + (sprite.size.x * 0.5f), screenY + (sprite.size.y * 0.5f));

		director.matrix[(int)matrixPoint.x, (int)matrixPoint.y] 		= 1;
		sprite.depth 							= -2;
		sprite.visible 							= true;
	}

	/// <summary>
	/// Inverts placeAtPoint: with rect.x −320, node 32 and a 32-wide sprite, x −208 gives (−208 −
	/// 16 + 320)/32 = 3. The result can be fractional, so callers truncate it with (int).
	/// </summary>
	public Vector2 getPersonMatrixPoint() {
		return new Vector2((transform.position.x - (sprite.size.x * 0.5f) - director.matrixRect.x)/director.matrixNodeSize, (transform.position.y - (sprite.size.y * 0.5f) + (director.matrixRect.y - director.matrixRect.height))/director.matrixNodeSize);
	}

	public void doCongaListener() {
		if (getOnConga()) {
			print ("DO CONGA");
			if (direction == Person.TOP) {
				// Even indexes play the first conga animation and odd ones the second, so
				// neighbours alternate. LEFT and RIGHT play none but still get the power window.
				if (getCongaIndexForPerson(this) % 2 == 0) {
					sprite.Play ("UpConga1");
				} else {
					sprite.Play ("UpConga2");
				}
			} else if (direction == Person.BOTTOM) {
				if (getCongaIndexForPerson(this) % 2 == 0) {
					sprite.Play ("DownConga1");
				} else {
					sprite.Play ("DownConga2");
				}
			}
			doingConga = true;
			StartCoroutine(stopConga());
		}
	}

	/// <summary>
	/// The power sprite is visible and collidable for 0.2 s, and then the walk animation for the
	/// current direction resumes.
	/// </summary>
	IEnumerator stopConga () {
		showPowerSprite();
		yield return new WaitForSeconds(0.2f);
		hidePowerSprite();
		if (sprite != null) {
			if (direction == Person.TOP) {
				sprite.PlayLoop ("walkUp");
			}
			else if (direction == Person.BOTTOM) {
				sprite.PlayLoop ("walkDown");				
			}		
			else if (direction == Person.RIGHT) {
				sprite.PlayLoop ("walkRight");
			}		
			else if (direction == Person.LEFT) {
				sprite.PlayLoop ("walkLeft");
			}		
		}
		doingConga = false;
	}

	private void showPowerSprite() {
		if (powerSprite != null) {
			powerSprite.PlayOnce("Power");
			powerSprite.visible = true;
			powerSprite.collidable = true;
		}
	}
	public bool getDoingConga() {
		return doingConga;
	}
	
	private void hidePowerSprite() {
		if (powerSprite != null) {
			powerSprite.visible = false;
			powerSprite.collidable = false;
		}
	}

}
