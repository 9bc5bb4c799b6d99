/*
 * Setup read by HOGHandler.Init: fixed objects, a random pool and a count.
 */
using UnityEngine;

[System.Serializable]
public class HOGData {
    public GameObject[] ObjectsFixed;
    public GameObject[] ObjectsRandomized;
    public int NumObjectsToFind;
}
