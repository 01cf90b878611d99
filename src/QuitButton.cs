/*
 * Handles quitting, with an optional save first. MaybeQuit asks for confirmation only when an
 * object named ImportedColladaScene exists. OpenSaveDialog locks the quit buttons and opens the
 * file chooser in save mode. Its callbacks either save and then quit, or cancel and restore the
 * default buttons.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class QuitButton : MonoBehaviour
{
    /// <summary>
    /// Separator used to find where the file name starts in the project path.
    /// </summary>
    public static string SLASH = "/";
    public GameObject quitButtons;
    public GameObject defaultButtons;
    public GameObject initialView;
    public FileChooser fileChooser;
    public LoadSaveController loadSaveController;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void MaybeQuit()
    {
        if (GameObject.Find("ImportedColladaScene") != null)
        {
            defaultButtons.SetActive(false);
            quitButtons.SetActive(true);
        }
        else
        {
            Quit();
        }
    }

    public void CancelQuit()
    {
        foreach (Transform childTransform in quitButtons.transform)
        {
            foreach (Button button in childTransform.GetComponentsInChildren<Button>())
            {
                button.interactable = true;
            }
        }
        initialView.gameObject.SetActive(false);
        defaultButtons.SetActive(true);
        if (!defaultButtons.transform.GetChild(4).gameObject.active)
        {
            defaultButtons.transform.GetChild(4).gameObject.SetActive(true);
        }
        quitButtons.SetActive(false);
    }

    public void Quit()
    {
        // Unlocks the quit buttons again, undoing OpenSaveDialog.
        foreach (Transform childTransform in quitButtons.transform)
        {
            foreach (Button button in childTransform.GetComponentsInChildren<Button>())
            {
                button.interactable = true;
            }
        }
        Debug.Log("quitting...");
        Application.Quit();
    }

    public void SaveAndQuit()
    {
        OpenSaveDialog();
    }

    public void OpenSaveDialog()
    {
        foreach (Transform childTransform in quitButtons.transform)
        {
            foreach (Button button in childTransform.GetComponentsInChildren<Button>())
            {
                button.interactable = false;
            }
        }

        fileChooser.setup(FileChooser.OPENSAVE.SAVE, "gvx");

        string currentName = ChangeProjectText.GetText();
        // Prefills only the bare name, taking the text between the last slash and the last dot:
        // "projects/site.gvx" gives "site".
        int slashIndex = currentName.LastIndexOf(SLASH);
        if (slashIndex > -1 && currentName.EndsWith(".gvx"))
        {
            fileChooser.fileInput.text = currentName.Substring(slashIndex + 1, currentName.LastIndexOf('.') - (slashIndex + 1));
        }

        // Saving finishes before Quit is called.
        fileChooser.callbackYes = (string filename) =>
        {
            fileChooser.gameObject.SetActive(false);
            loadSaveController.SaveToFile(filename);
            Quit();
        };

        fileChooser.callbackNo = () =>
        {
            fileChooser.gameObject.SetActive(false);
            CancelQuit();
        };
    }

    void OnApplicationQuit()
    {

    }
}
