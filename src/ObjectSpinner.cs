/*
 * Turns the object about the vertical axis by rotSpeed degrees every frame.
 */
using UnityEngine;

public class ObjectSpinner : MonoBehaviour
{
	public float rotSpeed;

	void Update () 
	{
		transform.eulerAngles += (Vector3.up * rotSpeed);
	}
}
