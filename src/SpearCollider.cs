using UnityEngine;

/// <summary>
/// Logs when a trigger collider enters this spear.
/// </summary>
public class SpearCollider : MonoBehaviour {

    void Start()
    {

    }

	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Unity calls this when another 2D collider enters this object's trigger.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        Debug.LogFormat("{0}.OnTriggerEnter2D()", GetType().FullName);
    }
}
