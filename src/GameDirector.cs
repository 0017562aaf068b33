/*
 * Runs the match as a state machine and turns collisions into scoring and changes to the conga
 * line. Start sizes a grid from the Board object's scale. Update then reads keys by gameState:
 * Return starts play, or reloads scene 0 after the end; the arrow keys steer the Conga; Space
 * raises doConga near a beat. Entering PLAYING resets the score, party level and a 240 s clock,
 * puts the first person in the line, and starts the music and spawning. From then on beatListener
 * steps the conga on each beat. enterPartyHard clears the field and places a rescue gate, and
 * partyLevel then drains each frame until exitPartyHard.
 */
using UnityEngine;
using System;

public class GameDirector: MonoBehaviour {
	public static string  	PERSON_TAG 				= "Person";
	public static string    BLOCK_TAG   			= "Block";

	public const short		INTRO					= 1;
	public const short		START_PHASE				= 2;
	public const short    	PLAYING       			= 3;
	public const short    	END           			= 6;

	private short   		gameState;

	private GameObject 		GOConga;
	private GameObject 		GOBoard;
	private GameObject  	GOPerson;
	public  GameObject      personPrefab; 
	
	public  int				matrixRows;
	public  int				matrixColumns;
	public  float			matrixNodeSize = 32.0f;
	public  Rect			 matrixRect;	

	/// <summary>
	/// Cells are indexed [column, row]. Person writes 1 into the cell it occupies and 0 into the
	/// one it leaves, and ObjectGenerator spawns only on cells holding 0.
	/// </summary>
	public  short[,]		matrix;
	private GUIText			textEnter;
	private GUIText			textScore;
	private GUIText			textTime;
	private GUIText			textParty;


	private int 			score;
	private float			time;
	public  bool			timeRunning;
	private int  			numBeats;
	private SongPlayer 		player;
	/// <summary>
	/// setPartyLevel caps this at 100. Each block hit during a conga adds 10. In party-hard mode it
	/// drains 0.08 per frame, so a full bar lasts 1250 frames, about 21 s at 60 fps.
	/// </summary>
	public  float			partyLevel;
	private bool			onPartyHard;
	private int             rescuedCounter;

	#region EVENTS
	public delegate void EventShort(short s);
	public delegate void EventShortTag(short s,string t);
	public delegate void EventShortGameObject(GameObject g, short s);
	public delegate void EventVectorTag(Vector2 v, string t);
	public delegate void EventVoid();

	// notify entities their new state
	public event EventShort changeAllEntitiesState;


	// notify persons and blocks their new state
	public event EventShortTag changeState;

	// notify entities their new state
	public event EventShortGameObject changeStateToGameObject;

	// notify person and block to go to a destination point
	public event EventVectorTag goToPoint; 

	// makes the state machine work during the do conga!
	public event EventVoid doConga;

	// notify persons not on conga line to die
	public event EventVoid deletePersonsAlone;

	#endregion

	void  Start() {
		GOConga 		= GameObject.Find("Conga");
		GOBoard 		= GameObject.Find("Board");
		GOPerson		= (GameObject)Instantiate(personPrefab);
		// The cast truncates, so partial cells are dropped: a board scaled 650 by 480 with 32-unit
		// nodes gives 20 columns (650/32 = 20.3) and 15 rows.
		matrixColumns	= (int)(GOBoard.transform.localScale.x / matrixNodeSize);
		matrixRows 		= (int)(GOBoard.transform.localScale.y / matrixNodeSize);
		matrix 			= new short[matrixColumns, matrixRows];
		// The rect's y is the board centre plus 1.5 heights. The grid conversions in
		// ObjectGenerator and Person compute row * size − y + height, which puts row 0 at −(centre
		// y) − height/2. That is the board's bottom edge when the board is centred at y 0.
		matrixRect 		= new Rect(GOBoard.transform.position.x - GOBoard.transform.localScale.x * 0.5f, GOBoard.transform.position.y + GOBoard.transform.localScale.y* 1.5f, GOBoard.transform.localScale.x, GOBoard.transform.localScale.y);

		// This runs before the GUIText fields are looked up, which works only because the
		// START_PHASE branch of setGameState touches nothing.
		setGameState (GameDirector.START_PHASE);

		numBeats 		= 0;

		player 			= GetComponent<SongPlayer>();

		textEnter       = GameObject.Find ("textEnter").GetComponent<GUIText> ();
		textScore       = GameObject.Find ("textScore").GetComponent<GUIText> ();
		textTime        = GameObject.Find ("textTime").GetComponent<GUIText> ();
		textParty       = GameObject.Find ("textParty").GetComponent<GUIText> ();
		score 			= 0;
		timeRunning 	= false;
	}

	void Update() {
		if (gameState == GameDirector.START_PHASE) {

			if (Input.GetKeyDown (KeyCode.Return)) {
				setGameState (GameDirector.PLAYING);
			}

		} else if (gameState == GameDirector.END) {

			if (Input.GetKeyDown (KeyCode.Return)) {
				// reload level
				Application.LoadLevel(0);
			}
			
		} else if (gameState == GameDirector.PLAYING) {
						// IF THE TIME FINISH, WE GO TO END
						if (timeRunning) {
								if (time <= 0) {
										setGameState (GameDirector.END);
								} else {
									setTime (time - Time.deltaTime);
								}
						}

						// check if we are on party hard!
						if (onPartyHard) {
							setPartyLevel (partyLevel - 0.08f);
							if (partyLevel <= 0) {
								exitPartyHard();
							}
						}

						// up
						if (Input.GetKeyDown (KeyCode.UpArrow)) {
									// The else-if chain handles at most one key per frame, checked
									// in the order up, down, right, left, Space, Escape.
									GOConga.GetComponent<Conga> ().changeNextDirection (Person.TOP);
								// down
						} else if (Input.GetKeyDown (KeyCode.DownArrow)) {
									GOConga.GetComponent<Conga> ().changeNextDirection (Person.BOTTOM);	
								// right
						} else if (Input.GetKeyDown (KeyCode.RightArrow)) {
									GOConga.GetComponent<Conga> ().changeNextDirection (Person.RIGHT);
									// left
						} else if (Input.GetKeyDown (KeyCode.LeftArrow)) {
									GOConga.GetComponent<Conga> ().changeNextDirection (Person.LEFT);
						} else if (Input.GetKeyDown (KeyCode.Space)) {
							if (!onPartyHard) { // no puedo hacer conga si estoy en party hard!
								// d is the time since the last beat, and a conga counts only
								// within 30% of an interval on either side of a beat. With the
								// 0.545 s interval, d must be under 0.164 s or over 0.382 s.
								float d = player.getCurrentBeatTime();
								if (d < (player.BEAT_INTERVAL * 0.3f) || d > (player.BEAT_INTERVAL - (player.BEAT_INTERVAL * 0.3f))) {

									doConga();
								}
							}
						}
						else if (Input.GetKeyDown(KeyCode.Escape)) {
							Application.Quit();
						}
						else {
						}

		}



	}

	/// <summary>
	/// SongPlayer.Update calls this once per beat interval while music plays, and each call steps
	/// the conga once. numBeats is reset only in Start, so the countdown on beats 12 to 15 runs
	/// once per scene load. "Conga!" comes about 8.2 s into the music, and only then does
	/// timeRunning let the clock and spawning run.
	/// </summary>
	public void beatListener() {
		numBeats++;
		GOConga.GetComponent<Conga>().advanceConga();
		// hacemos una cuenta regresiva para la musica
		if (numBeats == 12) {
			textEnter.text = "3";
			player.playFX(3, 0.0f);
		} else if (numBeats == 13) {
			textEnter.text = "2";
			player.playFX(2, 0.0f);
		} else if (numBeats == 14) {
			textEnter.text = "1";
			player.playFX(1, 0.0f);
		} else if (numBeats == 15) {
			textEnter.text = "Conga!";
			timeRunning = true;
			player.playFX(4, 0.0f);
			GOConga.GetComponent<Conga>().canChangeDirection(true);
			GOConga.GetComponent<Conga>().changeNextDirection(Person.TOP);
		} else if (numBeats == 16) {
			textEnter.text = "";
		}


	}

	public short getGameState() {
		return gameState;
	}

	public void setGameState(short _state) {
		gameState = _state;

		if (gameState == GameDirector.START_PHASE) {

		} else if (gameState == GameDirector.PLAYING) {
				textEnter.text = "";
				setScore (0);
				setPartyLevel(0);
				resetTime (240); // 4 min
				GOConga.GetComponent<Conga> ().addPerson(GOPerson.GetComponent<Person>());
				changeState (Entity.ACTIVE, BLOCK_TAG);
				player.beat += new SongPlayer.EventVoid(this.beatListener);
				player.play ();
				// These reset the spawn timers to now, but ObjectGenerator still waits for
				// timeRunning, which the countdown in beatListener sets.
				GetComponent<ObjectGenerator>().startCreateBlocks();
				GetComponent<ObjectGenerator>().startCreatePersons();
		}
		else if (gameState == GameDirector.END) {
			changeAllEntitiesState (Entity.PAUSED);

			player.stopMusic();
			textEnter.text = "GAME OVER";
		}
	}

	// WORLD PARTY HARD
	public void enterPartyHard() {
		// While this is set, Space cannot start a conga and Update drains partyLevel every frame.
		onPartyHard = true;
		rescuedCounter = 0;
		player.playFX(6, 0.0f);
		// delete all blocks in the scene 
		GetComponent<ObjectGenerator>().stopCreateBlocks();
		GetComponent<ObjectGenerator>().stopCreatePersons();
		GameObject[] blocks = GameObject.FindGameObjectsWithTag(BLOCK_TAG);
		foreach(GameObject b in blocks) {
			Destroy (b);
		}
		// put in finish state all persons out of conga line
		GameObject[] persons = GameObject.FindGameObjectsWithTag(PERSON_TAG);
		foreach(GameObject p in persons) {
			Person person = p.GetComponent<Person>();
			// Persons on the line are kept. The rest enter FINISH, and Person then destroys them
			// after a short delay.
			if (!person.getOnConga()) {
				person.changeState(Entity.FINISH);
			}
		}
		// change music to party hard music and beat
		player.changebeatAndMusic ("loop2fast");
		textEnter.text = "PARTY HARD!!";
		// create a gate for rescue people
		GetComponent<ObjectGenerator>().createNewGate(0);
	}

	/// <summary>
	/// Update calls this once partyLevel falls to 0 or below. Gates are removed by tag.
	/// rescuedCounter is left as it is and reset on the next entry.
	/// </summary>
	public void exitPartyHard() {
		// stop everything that has to do with party hard
		GetComponent<ObjectGenerator>().startCreateBlocks();
		GetComponent<ObjectGenerator>().startCreatePersons();
		GameObject[] gates = GameObject.FindGameObjectsWithTag("Gate");
		foreach(GameObject b in gates) {
			Destroy (b);
		}
		player.changebeatAndMusic ("loop2");
		textEnter.text = "";
		onPartyHard = false;
	}

	public void collisionStartListener(Entity entityCollision, GameObject withGameObject) {
		identifyCollision(entityCollision, withGameObject, Entity.CSTART);
	}

	public void collisionEndListener(Entity entityCollision, GameObject withGameObject) {
		identifyCollision(entityCollision, withGameObject, Entity.CEND);
	}				

	public void collisionStayListener(Entity entityCollision, GameObject withGameObject) {
		identifyCollision(entityCollision, withGameObject, Entity.CDURING);
	}				

	/// <summary>
	/// Acts only when the reporting entity is a Person. Person–person and person–block contacts
	/// need both sides ACTIVE, and the handlers then keep only contact starts. Gate contacts are
	/// filtered to start here, with no state check.
	/// </summary>
	private void identifyCollision(Entity entityCollision, GameObject withGameObject, short contactState) {
		//#collision between person and persons #
		if (entityCollision.getTagEnt().Equals(GameDirector.PERSON_TAG)) {
			if (withGameObject.tag.Equals(PERSON_TAG))  {
				if (entityCollision.getState() == Entity.ACTIVE && withGameObject.GetComponent<Entity>().getState() == Entity.ACTIVE) {
					personCollidesWithPerson(entityCollision.gameObject, withGameObject, contactState);
				}


			// #collision between person and block #
			} else if (withGameObject.tag.Equals(GameDirector.BLOCK_TAG)) {
				if (entityCollision.getState() == Entity.ACTIVE && withGameObject.GetComponent<Entity>().getState() == Entity.ACTIVE) {
					personCollidesWithBlock(entityCollision.gameObject, withGameObject, contactState);
				}
			}
			else if (withGameObject.tag.Equals("Gate")) {
				if (contactState == Entity.CSTART) {
					// With more than one person in the line, the touching person leaves it as
					// rescued for 50 points. Otherwise the bar drops to 0, which ends party hard
					// on the next Update frame.
					if (GOConga.GetComponent<Conga>().getCongaLineNumber() > 1) {
						entityCollision.GetComponent<Person>().setEndTarget(Person.TO_RESCUE);
						GOConga.GetComponent<Conga>().removePerson(entityCollision.GetComponent<Person>());
						incScore(50);
						rescuedCounter++;
						// Rescues one to three keep the gate. The fourth makes the counter 4,
						// which resets it and moves the gate, because createNewGate(0) first
						// destroys the existing gates.
						if (rescuedCounter > 3) {
							rescuedCounter = 0;
							GetComponent<ObjectGenerator>().createNewGate(0);	
						}
					}
					else {
						setPartyLevel(0);
					}
				}

			}
		}
	}



	/// <summary>
	/// Person calls this while its power sprite overlaps a block during a conga, and it always
	/// passes CSTART. Each call adds 20 points and 10 party, so ten hits fill the bar.
	/// </summary>
	public void powerCollidesWithBlock(GameObject block, short contactstate) {
		if(contactstate == Entity.CSTART) {
			block.GetComponent<Block>().changeState (Entity.FINISH);
			incScore(20);
			setPartyLevel(partyLevel + 10);
		}
	}

	// OBJECT CIONTROL BETWEEN PERSONS
	private void personCollidesWithPerson(GameObject person1, GameObject person2, short contactState) {
		// If both persons are line members but not neighbours, the one touched by the head dies;
		// if neither is the head, nothing happens. A line member touching a loose person absorbs
		// them for 20 points, and two loose persons are ignored.
		if(contactState == Entity.CSTART) {
			Person p1 			= person1.GetComponent<Person>();
			Person p2 			= person2.GetComponent<Person>();
			Conga conga 		= GOConga.GetComponent<Conga>();

			if (p1.getOnConga()) {
				if (p2.getOnConga()) {
					if (!conga.areNeighbours(p1, p2)) {
						if (conga.isPersonAtHead(p1)) {
							p2.setEndTarget(Person.TO_DIE);
							conga.removePerson(p2);
						} else if (conga.isPersonAtHead(p2)) {
							p1.setEndTarget(Person.TO_DIE);
							conga.removePerson(p1);
						} else {
							
						}
					}
				} else {
					p2.GetComponent<OTObject>().visible = false;
					conga.addPerson(p2);
					incScore(20);
				}
			} else {
				if (p2.getOnConga()) {
					p1.GetComponent<OTObject>().visible = false;
					conga.addPerson(p1);
					incScore(20);
				}
			}

		}
	}
	public void incScore(int _inc) {
		score += _inc;	
		textScore.text = "Score: " + score;
	}

	private void setScore(int _score) {
		score = _score;
		textScore.text = "Score: " + score;
	}

	private void setPartyLevel(float _partyLevel) {
		partyLevel = _partyLevel;
		if (partyLevel > 100) {
			partyLevel = 100;
		}
		textParty.text = "Party: " + (int)partyLevel + " %";
	}

	/// <summary>
	/// For example, 125.4 s shows "02:05": floor(125.4/60) = 2 and floor(125.4 % 60) = 5.
	/// </summary>
	private void setTime(float _time) {
		if (_time <= 0) {
			_time = 0;
		}
		time = _time;
		string minutes 	= Mathf.Floor(time / 60).ToString("00");
		string seconds 	= Mathf.Floor(time % 60).ToString("00");
		textTime.text = minutes+":"+seconds;
	}

	private void resetTime(int _time) {
		setTime(_time);
	}

	/// <summary>
	/// The person is marked to die and dropped from the line, while the block is destroyed directly
	/// rather than through its state.
	/// </summary>
	private void personCollidesWithBlock(GameObject person1, GameObject block, short contactState) {
		if(contactState == Entity.CSTART) {
			person1.GetComponent<Person>().setEndTarget(Person.TO_DIE);
			GOConga.GetComponent<Conga>().removePerson(person1.GetComponent<Person>());
			Destroy (block);
		}
	}

	public void setCell(int x, int y, short state) {
		if (x >= 0 && x < matrixColumns && y >= 0 && y < matrixRows) {
			matrix[x,y] = state;
		}
	}

	void OnGUI () {

	}		
}
