using UnityEngine;
using UnityEngine.UI;

public class RockAttributeController : MonoBehaviour
{

    private Button button;

    // Start is called before the first frame update
    void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(KillPanel);

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void KillPanel()
    {
        var t = transform.parent;
        // Walks up from the parent, so a panel at any ancestor level is found; only the nearest
        // one is destroyed.
        while (t != null)
        {
            if (t.GetComponent<CreateSamplePanelBehaviour>() != null)
            {
                Destroy(t.gameObject);
                break;
            }
            t = t.parent;
        }
        // Runs even when no panel was found.
        CameraControls.ready = true;
    }
}
