/*
 * Edits the bid step. Start loads the stored value into the static StepRate and the input field.
 * Leaving by Escape or GoToMain saves only text that parses as a decimal; otherwise the alert is
 * shown and the screen stays.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Settings : MonoBehaviour {
    public InputField stepRate;
    public Text alertText;
    /// <summary>
    /// Static, so it keeps its value across scene loads; it is 1 until Start or LoadSettings runs.
    /// </summary>
    public static decimal StepRate = 1;

    void Start () {
        StepRate = new AuctionSettings().LoadSettings();
        stepRate.text = StepRate.ToString();
    }

    void Update () {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (decimal.TryParse(stepRate.text, out _)) {
                StepRate = decimal.Parse(stepRate.text);
                new AuctionSettings().SaveSettings(StepRate);
                if (Input.GetKeyDown(KeyCode.Escape)) {
                    SceneManager.LoadScene("MainMenu");
                }
            } else {
                alertText.enabled = true;
            }
        }
    }

    public void GoToMain () {
        if (decimal.TryParse(stepRate.text, out _)) {
            StepRate = decimal.Parse(stepRate.text);
            new AuctionSettings().SaveSettings(StepRate);
            SceneManager.LoadScene("MainMenu");
        } else {
            alertText.enabled = true;
        }
    }

    public void LoadSettings () {
        StepRate = new AuctionSettings().LoadSettings();
    }
}
