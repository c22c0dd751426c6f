/*
 * Freezes and resumes the game. Pausing broadcasts OnPauseGame to every active GameObject, then
 * records each Rigidbody's kinematic flag and velocities and makes the body kinematic. Unpausing
 * restores those values and broadcasts OnUnpauseGame. It also keeps UnpausedTime, a clock that
 * stops while paused, which ScoreControl uses for its combo timer.
 */
using UnityEngine;

//Handles the pause operation

public class PauseControl : MonoBehaviour
{

	public static PauseControl instance = null;
	[System.NonSerialized]
	public bool gamePaused = false;
	[System.NonSerialized]
	public float pauseDuration = 0f;
	private float pauseStartTime;
			
	/// <summary>
	/// Starts at Time.time in Awake and grows by deltaTime only on unpaused frames, so a 3 second
	/// pause leaves it 3 seconds behind Time.time.
	/// </summary>
	public float UnpausedTime { get; private set; }
	void Awake()
	{
		instance = this;
		
		UnpausedTime = Time.time;
	}
	
	void Update()
	{
		if(!gamePaused)
			UnpausedTime += Time.deltaTime;
	}
	
	public void TogglePause()
	{
		if(gamePaused)
			UnpauseGame();
		else
			PauseGame();
	}
	
	private Rigidbody[] bodies;
	private bool[] originalBodies;
	private Vector3[] originalVelocity;
	private Vector3[] originalAngVel;
	public void PauseGame()
	{
		if(gamePaused)
			return;
			
		gamePaused = true;

        GameObject[] gameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
        foreach( GameObject go in gameObjects ) {
            go.SendMessage( "OnPauseGame", SendMessageOptions.DontRequireReceiver );
        }

        // Bodies are collected after the broadcast, so any changes the pause handlers make are
        // what gets saved. Velocities are stored only for bodies that were moving under physics.
        bodies = FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];
        
        originalBodies = new bool[bodies.Length];
        originalVelocity = new Vector3[bodies.Length];
        originalAngVel = new Vector3[bodies.Length];
        for(int i = 0; i < bodies.Length; i++)
        {
            originalBodies[i] = bodies[i].isKinematic;
            if(!bodies[i].isKinematic)
            {
                originalVelocity[i] = bodies[i].velocity;
                originalAngVel[i] = bodies[i].angularVelocity;
            }
            bodies[i].isKinematic = true;
        }
				
		pauseStartTime = Time.time;
	}
	
	public void UnpauseGame()
	{
		if(!gamePaused)
			return;
		
		gamePaused = false;
		
		// Holds the length of the latest pause only.
		pauseDuration = Time.time - pauseStartTime;
		
		for(int i = 0; i < bodies.Length; i++)
        {
            // Bodies destroyed during the pause compare equal to null and are skipped. Bodies
            // created during the pause were never recorded and are left alone.
            if(bodies[i] == null)
                continue;
            bodies[i].isKinematic = originalBodies[i];
            if(!bodies[i].isKinematic)
            {
                bodies[i].velocity = originalVelocity[i];
                bodies[i].angularVelocity = originalAngVel[i];
            }

            bodies[i].WakeUp();
        }
        
        bodies = null;
        originalBodies = null;
        originalVelocity = null;
        originalAngVel = null;

        GameObject[] gameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
        foreach (GameObject go in gameObjects)
        {
            go.SendMessage("OnUnpauseGame", SendMessageOptions.DontRequireReceiver);
        }

    }
}
