/*
 * Runs the update prompt. Start wires the popup's buttons by name: Cancel destroys the popup, and
 * Ok opens the news page in the browser and then quits the application.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UpdatePopup : MonoBehaviour {
    public GameObject popup;

    void Start() {
        Button[] buttons = popup.GetComponentsInChildren<Button>();
        foreach (Button b in buttons) {
            if (b.name == "Cancel") {
                b.onClick.AddListener(() => CancelClick());
            } else if (b.name == "Ok") {
                b.onClick.AddListener(() => UpdateSoft());
            }
        }
    }

    /// <summary>
    /// Attaches the same close handler that the Cancel button gets.
    /// </summary>
    void AddListener (Button b) {
        b.onClick.AddListener(() => CancelClick());
    }

    public void CancelClick () {
        Destroy(popup);
    }

    public void UpdateSoft () {
        Application.OpenURL("https://auction.example/News/1446");
        Application.Quit();
    }
}
