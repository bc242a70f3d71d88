using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;

public class MainMenuManager : MonoBehaviour
{
    bool cleared;
    public static float ver = 0.4f;
    public static string dbName = "UnSignedDatabase.db";
    
    public GameObject preLoader;
    public Text ili;
    public Button GoToAuction;
    public GameObject canvas;
    bool _auth;
    private bool dropDownOpened;
    public Button usernameBttn;
    public Text version;
    public GameObject UpdatePopUp;
    public GameObject SlideShow;
    public Text CopyRight;
    // Use this for initialization
    void Start()
    {
        CopyRight.text = "©2014-" + DateTime.Now.Year + " ООО \"Пример Софт\"";
        GameObject loader;
        loader = Instantiate(preLoader, new Vector3(0, 0, 0), Quaternion.identity);
        loader.transform.SetParent(canvas.transform, false);

        new SaveLoadUser().Load();
        new Settings().LoadSettings();

        version.text = "ver. " + ver;

        StartCoroutine(GetVersion());
    }

    void SetScreenSize()
    {
        int width = Screen.currentResolution.width;
        int height = Screen.currentResolution.height;

        if (width < 1280 | height < 720)
        {
            Screen.SetResolution(960, 540, false);
        }
        else
        {
            Screen.SetResolution(1280, 720, false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    IEnumerator GetVersion()
    {
        var headers = UserLogin.client();

        var path = "/api/SoftVersion/GetAuctionWinVersion";
#if UNITY_EDITOR || UNITY_STANDALONE_OSX
        path = "/api/SoftVersion/GetAuctionMacVersion";
#endif

        var www = new WWW(UserLogin.APP_PATH + path, null, headers);
        yield return www;

        yield return new WaitForSeconds(1.0f);

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            print(www.error);
        }
        else
        {
            float checkver = 0;
            if (Single.TryParse(www.text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out checkver))
            {
                float latest = float.Parse(www.text, System.Globalization.CultureInfo.InvariantCulture);
                if (latest > ver)
                {
                    GameObject popUp = Instantiate(UpdatePopUp, new Vector3(0, 0, 0), Quaternion.identity);
                    popUp.transform.SetParent(canvas.transform, false);
                }
            }
        }
    }

    public void StartAuctionClick()
    {
        if (UserLogin.autorized)
        {
            SceneManager.LoadScene("SelectAuction");
        }
        else
        {
            SceneManager.LoadScene("EnterLots");
        }
    }

    public void GoToAuctionHistoryClick()
    {
        if (UserLogin.autorized)
        {
            SceneManager.LoadScene("HistoryAuctions");
        }
        else
        {
            SceneManager.LoadScene("HistoryAuctionLots");
        }
    }

    public void GoToAboutClick()
    {
        SceneManager.LoadScene("About");
    }

    public void GoToSettingsClick()
    {
        SceneManager.LoadScene("Settings");
    }
}
