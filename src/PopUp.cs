/*
 * Handles a confirmation pop-up. Cancel destroys the assigned popup object. Each confirm action
 * clears one set of data in the shared database, through ClearAIDB or ClearAIHistoryDB, and
 * reloads the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PopUp : MonoBehaviour
{
    public GameObject popup;
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

    public void CancelClick()
    {
        Destroy(popup);
    }

    public void DestroyData()
    {
        new DataService(MainMenuManager.dbName).ClearAIDB();
        SceneManager.LoadScene(Application.loadedLevel);
    }

    public void DestroyHistoryData()
    {
        new DataService(MainMenuManager.dbName).ClearAIHistoryDB();
        SceneManager.LoadScene(Application.loadedLevel);
    }
}
