/*
 * Provides two click handlers: one loads the MainMenu scene, the other opens the documents site in
 * the system browser.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Application = UnityEngine.Application;

public class Buttons : MonoBehaviour
{
    public void GoToMainBttnClick()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void GoToSite()
    {
        Application.OpenURL("https://auction-docs.example/Documenty_po_prikazu_67-FAS");
    }
}
