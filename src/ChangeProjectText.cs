using UnityEngine;



public class ChangeProjectText : MonoBehaviour
{

    //Stores the project name
    public static string ProjectText = "GeoVis3D";
    

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// The argument is ignored and ProjectText is left unchanged, so GetText keeps returning the
    /// previous value.
    /// </summary>
    public static void ChangeText(string text)
    {
        Debug.Log("Could not change window title");
    }

    public static string GetText()
    {
        return ProjectText;
    }
}
