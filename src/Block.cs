/*
 * Keeps a block on the director's grid, converting matrix cells to world positions and marking
 * occupied cells in the director's matrix with 1. placeAtPoint looks up the director and sprite
 * itself, so it works on a freshly created block before Start runs. goToPoint and
 * getBlockMatrixPoint depend on those fields already being set. Start routes the sprite's
 * collision callbacks to the base handlers, and FINISH destroys the object.
 */
using UnityEngine;

public class Block : Entity {
	//------------------------------------------------------

	private short direction;
	private GameDirector director;
	private OTAnimatingSprite sprite;

	//------------------------------------------------------

	public Block(){
	}
	
	//------------------------------------------------------
	
	protected override void Start () {
		base.Start ();
		
		sprite = GetComponent<OTAnimatingSprite> ();
		sprite.onEnter = onEnterCollision;
		sprite.onExit = onExitCollision;
		sprite.onStay = onStayCollision;
		
		director = GameObject.Find ("Director").GetComponent<GameDirector>();

		changeState (ACTIVE);
	}

	//------------------------------------------------------
	
	protected override void Update () {
	}

	//------------------------------------------------------

	public override void changeState(short _state){
		state = _state;
		
		if (state == FINISH) {
			// Only FINISH has an effect here; ACTIVE changes nothing beyond the stored state.
			Destroy (gameObject);
		} else if(state == ACTIVE) {
			
		}
	}

	//------------------------------------------------------

	public void placeAtPoint(Vector2 matrixPoint){
		director = GameObject.Find ("Director").GetComponent<GameDirector>();
		sprite = GetComponent<OTAnimatingSprite> ();

		// The cell origin is the cell index times the node size, offset by the rect. For example,
		// cell x 3 with node size 32 and rect x -100 gives -4. Half the sprite width is then added
		// so the sprite sits centred in its cell.
		float xPos = (int)matrixPoint.x * director.matrixNodeSize + director.matrixRect.x;
		// The rect's y is subtracted and its height added, so rows are measured from that shifted
		// base.
		float yPos = (int)matrixPoint.y * director.matrixNodeSize - director.matrixRect.y + director.matrixRect.height;
		
		transform.position = new Vector2 (xPos + sprite.size.x*0.5f, yPos + sprite.size.y*0.5f);
		director.matrix [(int)matrixPoint.x, (int)matrixPoint.y] = 1;
		
		sprite.depth = -2;
	}

	//------------------------------------------------------
	
	public override void goToPoint(Vector2 matrixPoint){
		// The old cell is cleared from the current position before the transform moves. Reordering
		// this would clear the destination instead.
		director.matrix [(int)getBlockMatrixPoint ().x, (int)getBlockMatrixPoint ().y] = 0;
		
		float xPos = (int)matrixPoint.x * director.matrixNodeSize + director.matrixRect.x;
		float yPos = (int)matrixPoint.y * director.matrixNodeSize - director.matrixRect.y + director.matrixRect.height;
		
		transform.position = new Vector2( xPos + sprite.size.x*0.5f, yPos + sprite.size.y*0.5f);
		director.matrix [(int)matrixPoint.x, (int)matrixPoint.y] = 1;
	}

	//------------------------------------------------------

	public Vector2 getBlockMatrixPoint(){
		// Reverses the placement formula by removing the half-sprite centring and the rect
		// offsets, then dividing by the node size.
		return new Vector2 ((int)(transform.position.x - sprite.size.x * 0.5f - director.matrixRect.x)/director.matrixNodeSize,
		                    (int)(transform.position.y - sprite.size.y * 0.5f + (director.matrixRect.y-director.matrixRect.height))/director.matrixNodeSize);
	}

	//------------------------------------------------------
	
	protected override void onEnterCollision(OTObject owner){
		base.onEnterCollision(owner);
	}
	
	protected override void onExitCollision(OTObject owner){
		base.onExitCollision(owner);
	}

	protected override void onStayCollision(OTObject owner){
		base.onStayCollision(owner);
	}

	//------------------------------------------------------
}
