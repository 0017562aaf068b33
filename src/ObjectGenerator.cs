/*
 * Spawns blocks and persons on random free grid cells while the game is PLAYING and the clock
 * runs, and places rescue gates on request. GameDirector switches each kind of spawning on and off
 * through the start and stop methods, and owns the matrix read here, where 0 marks a free cell.
 * Each spawn or gate tries up to six random cells and gives up silently if all are taken.
 */
using UnityEngine;
using System;

public class ObjectGenerator: MonoBehaviour {
	public GameObject blockPrefab;	
	public GameObject florPrefab;	
	public GameObject afroPrefab;	
	public GameObject gatePrefab;	
	public GameObject latinPrefab;	
	public GameObject elvisPrefab;

	private float startBlockTime;
	private float startPersonTime;
	private GameDirector director;
	private bool createBlocks;
	private bool createPersons;
	private float blockFreq  = 4.0f;
	private float personFreq = 3.0f;

	void Start () {
		startBlockTime = Time.time;
		startPersonTime= Time.time;
		director = GameObject.Find("Director").GetComponent<GameDirector>();
		createPersons = false;
		createBlocks = false;
	}

	public void startCreateBlocks() {
		createBlocks = true;
		// Restarting the timer delays the first block by a full blockFreq instead of spawning it
		// at once.
		startBlockTime = Time.time;
	}

	public void stopCreateBlocks() {
		createBlocks = false;
	}

	public void startCreatePersons() {
		createPersons = true;
		startPersonTime = Time.time;
	}

	public void stopCreatePersons() {
		createPersons = false;
	}

	void Update () {
		if (director.getGameState() == GameDirector.PLAYING && director.timeRunning) {
			// The timer is set to the current time rather than advanced by blockFreq, so each
			// interval runs from the frame that spawned and lasts slightly over 4 s.
			if (createBlocks && Time.time - startBlockTime > blockFreq) {
				startBlockTime = Time.time;
				createNewPrefab(blockPrefab, 0);
			}
			if (createPersons && Time.time - startPersonTime > personFreq) {
				startPersonTime = Time.time;
				GameObject p;
				// The integer Range excludes 20, giving 0–19: elvisPrefab for 16–19 (20%),
				// afroPrefab for 11–15 (25%), florPrefab for 6–10 (25%) and latinPrefab for 0–5
				// (30%).
				int rand = UnityEngine.Random.Range(0,20);
				if (rand > 15 ) {
					p = elvisPrefab;
				} else if (rand > 10) {
					p = afroPrefab;
				} else if (rand > 5) {
					p = florPrefab;
				} else {
					p = latinPrefab;
				}
				createNewPrefab(p, 0);
			}
		} else if (director.getGameState() == GameDirector.START_PHASE){
			// RESET TIMERS
			startBlockTime = Time.time;
			startPersonTime= Time.time;
		}
	}

	/// <summary>
	/// Only the first attempt, with tries 0, clears old gates; retries pass a higher count, so
	/// clearing happens once per request.
	/// </summary>
	public void createNewGate(int tries) {
		// if this is the first time destroy the previous gates
		if (tries == 0) {
				GameObject[] gates = GameObject.FindGameObjectsWithTag("Gate");
				foreach(GameObject b in gates) {
					Destroy (b);
				}
		}
		// The upper bound is exclusive, so picks run from 0 to matrixColumns − 2; with 20 columns
		// that is 0–18, and rows work the same way.
		int posX 	= UnityEngine.Random.Range(0, (director.matrixColumns - 1));
		int posY 	= UnityEngine.Random.Range(0, (director.matrixRows - 1));
		if (director.matrix[posX,posY] == 0) {
			GameObject p 				= (GameObject)Instantiate(gatePrefab);
			float screenX  	= posX * director.matrixNodeSize + director.matrixRect.x;
			float screenY  	= posY * director.matrixNodeSize - director.matrixRect.y + director.matrixRect.height;	
			p.transform.position 		= new Vector2(screenX + (p.transform.localScale.x * 0.5f), screenY + (p.transform.localScale.y * 0.5f));
		} else if (tries < 5) {
			tries++;
			createNewGate(tries);
		}
	}	

	private void createNewPrefab(GameObject prefab, int tries) {
		int posX 	= UnityEngine.Random.Range(0, (director.matrixColumns - 1));
		int posY 	= UnityEngine.Random.Range(0, (director.matrixRows - 1));
		if (director.matrix[posX,posY] == 0) {
			GameObject p 				= (GameObject)Instantiate(prefab);
			// Blocks and persons are placed between READY and ACTIVE, and Person's placeAtPoint
			// marks the cell 1 in the matrix.
			if (p.GetComponent<Block>() != null) {
				Block component 				= p.GetComponent<Block>();	
				component.changeState(Entity.READY);
				component.placeAtPoint(new Vector2(posX, posY));
				component.changeState(Entity.ACTIVE);
			} else if (p.GetComponent<Person>() != null) {
				Person component 				= p.GetComponent<Person>();	
				component.changeState(Entity.READY);
				component.placeAtPoint(new Vector2(posX, posY));
				component.changeState(Entity.ACTIVE);
			}
		} else if (tries < 5) {
			tries++;
			createNewPrefab(prefab, tries);
		}
	}
	
	private Vector3 convertScreenPointForMatrixPoint(int x, int y, Transform _transform) {
		float screenX  	= x * director.matrixNodeSize + director.matrixRect.x;
		float screenY  	= y * director.matrixNodeSize - director.matrixRect.y + director.matrixRect.height;	
		return new Vector3(screenX + (_transform.localScale.x * 0.5f), screenY + (_transform.localScale.y * 0.5f), _transform.position.z);
	}
}
