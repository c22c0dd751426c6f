using UnityEngine;

public class CloudControl : MonoBehaviour {

  public GameObject[] CloudPrefabs;
  public int NumberOfClouds = 14;

	// Use this for initialization
	void Start () {
    // One new parent groups every cloud so the hierarchy shows a single entry.
    GameObject CloudParent=new GameObject("clouds");
	  for (int i = 0; i < NumberOfClouds; i++)
	  {

      // Modulo cycles through the designs, so 14 clouds from 3 prefabs uses them 5, 5 and 4 times.
      GameObject newCloud = (GameObject)Object.Instantiate(CloudPrefabs[i%CloudPrefabs.Length]);
      newCloud.transform.parent = CloudParent.transform;
	  }

	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
