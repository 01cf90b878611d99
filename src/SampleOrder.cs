using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SampleOrder : MonoBehaviour
{
    public static SampleOrder instance;
    public List<GameObject> samples;
    // Start is called before the first frame update
    void Start()
    {
        // Assigned in Start, so it is not yet set during any Awake.
        instance = this;    
    }
}
