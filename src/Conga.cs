/*
 * Moves a line of Person objects one grid cell per call of advanceConga, using the GameDirector
 * found at Start for the grid size, the cell matrix and the game state. Callers only queue
 * changes: removePerson and addPerson (after the first person) fill lists that advanceConga drains
 * one entry per step, and changeNextDirection stores a turn for the head to take at the next step.
 * Each step removes one queued person, re-aims the head and makes every follower copy the
 * direction of the one ahead. It then moves everyone, with forced turns at grid edges, marks cells
 * ahead of the head and attaches one waiting person behind the tail.
 */
using UnityEngine;
using System.Collections.Generic;

public class Conga : MonoBehaviour {

	/// <summary>
	/// Ordered head first: index 0 is the head, and the others follow its direction.
	/// </summary>
	private List<Person> congaLine;
	private List<Person> toAddConga;
	private List<Person> toRemoveConga;

	/// <summary>
	/// currentDirection is the head's heading; nextDirection holds a requested turn, with
	/// Entity.NONE meaning none is pending.
	/// </summary>
	private short currentDirection;	
	private short nextDirection;

	private GameDirector director;

	/// <summary>
	/// Set true at the start of advanceConga and false at its end.
	/// </summary>
	public bool locked;
	
	/// <summary>
	/// Gates changeNextDirection; set through canChangeDirection.
	/// </summary>
	private bool canMove;
		
	// Use this for initialization
	void Start () 
	{
		director = GameObject.Find("Director").GetComponent<GameDirector>();
		
		congaLine = new List<Person>(0);
		toAddConga = new List<Person>(0);
		toRemoveConga = new List<Person>(0);

		currentDirection = Entity.UP;
		nextDirection = Entity.NONE;
		locked = false;
		canMove = false;
	}
	
	public int getPersonIndexListener(Person p)
	{
		return congaLine.IndexOf(p);
	}
	
	/// <summary>
	/// The first person into an empty line is placed at grid point (5,5) and activated at once; any
	/// later one waits in toAddConga until advanceConga attaches it behind the tail.
	/// </summary>
	public void addPerson(Person p)
	{
		if(congaLine.Count > 0)
			toAddConga.Add(p);
		else
		{
			p.changeState(Entity.READY);
			p.placeAtPoint(new Vector2(5.0f,5.0f));
			p.changeState(Entity.ACTIVE);
			
			congaLine.Add(p);	
		}
		p.setOnConga(true);
	}
	
	/// <summary>
	/// Head status is read before removal because RemoveAt shifts indices. Removing a non-head
	/// person also cuts off everyone behind it: those are marked off the line but not set to
	/// FINISH. A person not in the line (IndexOf gives -1) changes nothing.
	/// </summary>
	private void deletePerson(Person p)
	{
		bool isHead = false;
		short directionHead = Entity.NONE;
		
		if(congaLine.IndexOf(p) == 0)
		{
			isHead = true;
			directionHead = congaLine[0].getDirection();
		}
		
		if(congaLine.Contains(p))
		{
			int index = congaLine.IndexOf(p);
			
			congaLine.RemoveAt(index);
			
			p.changeState(Entity.FINISH);
		
			if(!isHead)
			{
				while(congaLine.Count > index)
				{
					congaLine[index].setOnConga(false);
					
					congaLine.RemoveAt(index);
				}
			}
		}
		
		if(congaLine.Count == 0)
			return;
		// Storing the old head's direction in nextDirection makes organizeDirections give the new
		// head currentDirection on the next step, instead of leaving it with its own direction.
		if(isHead)
		{
			nextDirection = directionHead;
		}
			
	}
	
	/// <summary>
	/// Only queues the removal and starts the effect; the actual deletion waits for checkToRemove.
	/// </summary>
	public void removePerson(Person p)
	{
		if(p != null)
		{
			toRemoveConga.Add(p);
			
			if(p.getEndTarget() == Person.TO_DIE)
			{
				p.playDieAnimation();
			}
			else
			{
				print("RESCUED!");
			}
		}
	}
	
	/// <summary>
	/// Ignored unless canChangeDirection(true) has been called.
	/// </summary>
	public void changeNextDirection(short _next)
	{
		if(canMove)
			nextDirection = _next;
	}
	
	public void changeCurrentDirection(short _current)
	{
		currentDirection = _current;		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
	/// <summary>
	/// NONE is never opposite anything, so a pending NONE never counts as a reversal.
	/// </summary>
	private bool areOppositeDirections(short direction1, short direction2)
	{
		if(direction1 == Entity.DOWN && direction2 == Entity.UP)
			return true;
		if(direction1 == Entity.UP && direction2 == Entity.DOWN)
			return true;
			
		if(direction1 == Entity.LEFT && direction2 == Entity.RIGHT)
			return true;
		if(direction1 == Entity.RIGHT && direction2 == Entity.LEFT)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Walks from tail to head so each follower copies the direction the person ahead had before
	/// that person is updated. Example: directions [UP, LEFT, LEFT] with no pending turn become
	/// [UP, UP, LEFT].
	/// </summary>
	private void organizeDirections()
	{
		for(int i = congaLine.Count - 1; i > -1; i--)
		{
			Person p = congaLine[i];
			
			// The head takes currentDirection only when a turn is pending, and the pending turn is
			// cleared here.
			if(i == 0)
			{
				if(nextDirection != Entity.NONE)
				{
					p.setDirection(currentDirection);
					nextDirection = Entity.NONE;
				}
			}
			else
			{
				p.setDirection(congaLine[i-1].getDirection());
			}
		
		}
	}
	
	/// <summary>
	/// Processes at most one queued removal per call, so several removals take several steps; a
	/// line left empty sets the director to END.
	/// </summary>
	public void checkToRemove()
	{
		if(toRemoveConga.Count > 0)
		{
			Person p = toRemoveConga[0];
			toRemoveConga.RemoveAt(0);
			
			deletePerson(p);
			if(congaLine.Count <= 0)
			{
				director.setGameState(GameDirector.END);	
			}
			
		}
	}
	
	public void advanceConga()
	{
		locked = true;	
		
		 //clear dead
		checkToRemove();
										
		// override currentDirection if nextDirection is valid
		if(nextDirection != currentDirection && !areOppositeDirections(currentDirection, nextDirection) && nextDirection != Entity.NONE)
		{	
			// A rejected request, such as a reversal, stays in nextDirection until
			// organizeDirections clears it and re-applies currentDirection to the head.
			changeCurrentDirection(nextDirection);
		}
		
		organizeDirections();
		
		
		
	
		// Moves each person one cell along its direction, turning along the wall at an edge.
		// Example on a 10-column, 8-row grid: moving UP at (9,7) turns LEFT to (8,7), while at
		// (3,7) it turns RIGHT to (4,7). Only the head's forced turn updates currentDirection.
		for(int i = 0; i < congaLine.Count; i++)
		{
			Person p = congaLine[i];
			
			
			// Null or off-line entries are skipped but stay in the list.
			if(p == null)
			{
				continue;
			}
			if(!p.getOnConga())
			{
				continue;
			}

			
			// x is the column and y the row, and UP increases y.
			Vector2 pathPoint = p.getPersonMatrixPoint();
				
			
			switch(p.getDirection())
			{
				case Entity.UP:
					if(pathPoint.y == (director.matrixRows - 1))
					{
						if(pathPoint.x == (director.matrixColumns - 1))
						{
							p.setDirection(Entity.LEFT);
							p.goToPoint(new Vector2(pathPoint.x - 1,pathPoint.y));
						
							if(i == 0)
								changeCurrentDirection(Entity.LEFT);
						}
						else
						{
							p.setDirection(Entity.RIGHT);
							p.goToPoint(new Vector2(pathPoint.x + 1,pathPoint.y));
					
							if(i == 0)
								changeCurrentDirection(Entity.RIGHT);
						}
					}
					else
					{
						p.goToPoint(new Vector2(pathPoint.x,pathPoint.y + 1));
					}
				break;
				case Entity.DOWN:
					if(pathPoint.y == 0)
					{
						if(pathPoint.x == 0)
						{
							p.setDirection(Entity.RIGHT);
							p.goToPoint(new Vector2(pathPoint.x + 1,pathPoint.y));
								
							if(i == 0)
								changeCurrentDirection(Entity.RIGHT);							
						}
						else
						{
							p.setDirection(Entity.LEFT);
							p.goToPoint(new Vector2(pathPoint.x - 1,pathPoint.y));
									
							if(i == 0)
								changeCurrentDirection(Entity.LEFT);							
							
						}
					}
					else
					{
						p.goToPoint(new Vector2(pathPoint.x,pathPoint.y - 1));
					}
				break;
				
				case Entity.LEFT:
					if(pathPoint.x == 0)
					{
						if(pathPoint.y == (director.matrixRows - 1))
						{
							p.setDirection(Entity.DOWN);
							p.goToPoint(new Vector2(pathPoint.x,pathPoint.y - 1));
								
							if(i == 0)
								changeCurrentDirection(Entity.DOWN);								
						}
						else
						{
							p.setDirection(Entity.UP);
							p.goToPoint(new Vector2(pathPoint.x,pathPoint.y + 1));
								
							if(i == 0)
								changeCurrentDirection(Entity.UP);								
						}
					}
					else
					{
						p.goToPoint(new Vector2(pathPoint.x - 1,pathPoint.y));
					}
				break;
				case Entity.RIGHT:
					if(pathPoint.x == (director.matrixColumns - 1))
					{
						if(pathPoint.y == 0)
						{
							p.setDirection(Entity.UP);
							p.goToPoint(new Vector2(pathPoint.x,pathPoint.y + 1));
								
							if(i == 0)
								changeCurrentDirection(Entity.UP);								
								
						}
						else
						{
							p.setDirection(Entity.DOWN);
							p.goToPoint(new Vector2(pathPoint.x,pathPoint.y - 1));
								
							if(i == 0)
								changeCurrentDirection(Entity.DOWN);								
						}
					}
					else
					{
						p.goToPoint(new Vector2(pathPoint.x + 1,pathPoint.y));
					}				
				break;
			
			}
			
			if(i == 0)
			{
				// Uses the point the head reports after goToPoint.
				blockHead(p.getDirection(),p.getPersonMatrixPoint());
			}
			
		}
		
		
		// At most one waiting person joins per step, and the party check runs only on steps where
		// nobody joins.
		if(toAddConga.Count > 0 && congaLine.Count > 0)
		{
			Person lastPerson = congaLine[congaLine.Count - 1];
			short lastDirection = lastPerson.getDirection();
		
			toAddConga[0].setDirection(lastDirection);
		
			Vector2 lastMatrixPoint = lastPerson.getPersonMatrixPoint();

			int offsetX = 0;
			int offsetY = 0;

			// The offset points one cell opposite the tail's heading. Example: a tail at (4,6)
			// moving RIGHT puts the newcomer at (3,6), facing RIGHT.
			switch(lastDirection)
			{
				case Entity.UP:
					offsetY = -1;
				break;
				case Entity.DOWN:
					offsetY = 1;
				break;
				case Entity.LEFT:
					offsetX = 1;
				break;
				case Entity.RIGHT:
					offsetX = -1;
				break;
			}
		
			toAddConga[0].transform.position = convertScreenPointForMatrixPoint((int)lastMatrixPoint.x + offsetX,(int)lastMatrixPoint.y + offsetY,toAddConga[0].transform);
		
			toAddConga[0].GetComponent< OTObject >().visible = true;
		
			congaLine.Add(toAddConga[0]);
		
			toAddConga[0].setOnConga(true);
		
			toAddConga[0].changeState(Entity.ACTIVE);
		
			toAddConga.RemoveAt (0);	
		}
		else if(congaLine.Count > 0)
		{
			if(director.partyLevel >= 100.0f)
			{
				director.enterPartyHard();
			}				
		}
		locked = false;
	}
	
	/// <summary>
	/// -1 means Start has not created the list yet.
	/// </summary>
	public int getCongaLineNumber()
	{
		if(congaLine != null)
		{
			return congaLine.Count;
		}
		return -1;
	}
	
	/// <summary>
	/// Maps a grid cell to a world position and adds half the transform's scale to centre it,
	/// keeping its z. Example: node size 32 and matrixRect.x 0 turn x 3 into 96 plus half the
	/// width.
	/// </summary>
	private Vector3 convertScreenPointForMatrixPoint(int x, int y, Transform _transform)
	{
		float screenX = x * director.matrixNodeSize + director.matrixRect.x;
		float screenY = (y * director.matrixNodeSize) - director.matrixRect.y + director.matrixRect.height;
		
		return new Vector3(screenX + _transform.localScale.x*0.5f,screenY + _transform.localScale.y*0.5f,_transform.position.z);
	}

	/// <summary>
	/// First resets every cell holding 8 back to 0, so only the latest head's marks remain. It then
	/// sets up to three empty cells straight ahead to 8, stops at the grid edge and leaves non-zero
	/// cells alone.
	/// </summary>
	private void blockHead(short _headDirection, Vector2 _headMPoint)
	{
		for(int j = 0; j < director.matrix.GetLength(1); j++)
		{
			for(int i = 0; i < director.matrix.GetLength(0); i++)
			{
				if(director.matrix[i,j] == 8)
					director.matrix[i,j] = 0;
			}
		}
		
		
		int blockSquaresNumber = 3;
		// Starting at -1 and incrementing before the check caps each loop at three cells.
		int offsetSquaresNumber = -1;
		
		switch(_headDirection)
		{
			case Entity.UP:
			for(int i = (int)_headMPoint.y + 1; i < director.matrixRows; i++)
			{
				offsetSquaresNumber++;
				
				if(offsetSquaresNumber == blockSquaresNumber)
					break;
				
				if(director.matrix[(int)_headMPoint.x,i] == 0)
					director.matrix[(int)_headMPoint.x,i] = 8;
			}
			break;
			
			case Entity.DOWN:
			for(int i = (int)_headMPoint.y - 1; i >= 0; i--)
			{
				offsetSquaresNumber++;
				
				if(offsetSquaresNumber == blockSquaresNumber)
					break;
				
				if(director.matrix[(int)_headMPoint.x,i] == 0)
					director.matrix[(int)_headMPoint.x,i] = 8;
			}
			break;
			case Entity.LEFT:
			for(int i = (int)_headMPoint.x - 1; i >= 0; i--)
			{
				offsetSquaresNumber++;
				
				if(offsetSquaresNumber == blockSquaresNumber)
					break;
				
				if(director.matrix[i,(int)_headMPoint.y] == 0)
					director.matrix[i,(int)_headMPoint.y] = 8;
			}
			break;
			case Entity.RIGHT:
			for(int i = (int)_headMPoint.x + 1; i < director.matrixColumns; i++)
			{
				offsetSquaresNumber++;
				
				if(offsetSquaresNumber == blockSquaresNumber)
					break;
				
				if(director.matrix[i,(int)_headMPoint.y] == 0)
					director.matrix[i,(int)_headMPoint.y] = 8;
			}
			break;
		}
	}
	
	public void canChangeDirection(bool _can)
	{
		canMove = _can;	
	}
	
	public bool isPersonAtHead(Person p)
	{
		if(congaLine.IndexOf(p) == 0)
		{
			return true;	
		}
		return false;
	}
	
	public Person getPersonAtHead()
	{
		if(congaLine.Count > 0)
		{
			return congaLine[0];
			
		}
		return null;
	}
	
	/// <summary>
	/// True only when the two indices differ by exactly one; equal indices give false.
	/// </summary>
	public bool areNeighbours(Person p1, Person p2)
	{
		int index1 = congaLine.IndexOf(p1);
		int index2 = congaLine.IndexOf(p2);
		
		if(index1 > index2)
		{
			if((index1 - index2) <= 1)
				return true;
			else
				return false;
		}
		else if(index2 > index1)
		{
			if((index2 - index1) <= 1)
				return true;
			else
				return false;
		}
		else
			return false;
	}
}
