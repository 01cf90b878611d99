/*
 * Holds a static NetBG GameObject reference; Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlobalReferences : MonoBehaviour
{
	public static GameObject NetBG;

	void Start()
	{
	}

	void Update()
	{

	}
}
