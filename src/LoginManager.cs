/*
 * Signs the user in from two input fields and moves to MainMenu on success. LoginClick reads the
 * trimmed username and the password, shows a preloader and starts Login. Login posts a
 * password-grant form to the Token endpoint and waits on it through WaitForRequest. It then either
 * shows an error message or stores the returned token, user name and dates with SaveLoadUser.
 * Preloaders are removed on both outcomes, only a response with both a token and a user name leads
 * to MainMenu, and Escape goes to MainMenu at any time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class LoginManager : MonoBehaviour
{
	public GameObject preLoader;
	public Text errorLabel;
	public GameObject canvas;

    private GameObject login;
    private GameObject password;

    private string _username;
    private string _password;

    /// <summary>
    /// Set by WaitForRequest: 0 on a request error, 2 when the response text contains "user
    /// exists", 1 otherwise.
    /// </summary>
    private int success_fail;

    void Start ()
    {
        // Inputs are found by object name once, so LoginClick relies on objects with these names
        // existing in the scene.
        login = GameObject.Find("LoginInputField");
        password = GameObject.Find("PasswordInputField");
    }

    void Update ()
    {

		// Escape click
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			SceneManager.LoadScene("MainMenu");
		}
    }

    public void LoginClick()
    {

        _username = login.GetComponent<InputField>().text;
        _password = password.GetComponent<InputField>().text.ToString();

        // Only the username is trimmed; the password is sent exactly as typed.
        _username = _username.Trim();

		// Грузим прелоадер
		GameObject loaderControl = Instantiate(preLoader, new Vector3(0, 0, 0), Quaternion.identity);
		loaderControl.transform.SetParent(canvas.transform, false);

        StartCoroutine(Login(_username, _password));
    }

    IEnumerator Login(string username, string password)
    {
        WWWForm form = new WWWForm();
        // Field names follow the OAuth2 password grant: grant_type, username and password.
        form.AddField("grant_type", "password");
        form.AddField("username", username);
        form.AddField("password", password);

        WWW www = new WWW(UserLogin.APP_PATH+"Token", form);

        // Nesting WaitForRequest makes this coroutine resume only after the request completes.
        yield return StartCoroutine(WaitForRequest(www));

        if (!string.IsNullOrEmpty(www.error))
        {
            print("Error downloading: " + www.error);

            // The credentials message needs an exact match, including the trailing carriage
            // return; any other error, such as a timeout, shows the connection message.
            if (www.error == "400 Bad Request\r")
            {
                errorLabel.text = "Ошибка при вводе логина или пароля";
            }
            else
            {
                errorLabel.text = "Ошибка подключения";
            }
				GameObject[] loaders = GameObject.FindGameObjectsWithTag("Loader");
				foreach (GameObject a in loaders) Destroy(a);
        }
        else
        {
            JSONNode STATS_DATA = JSON.Parse(www.text);

            UserData user = new UserData();

            user.Token = STATS_DATA["access_token"].Value;
            user.Email = STATS_DATA["userName"].Value;

            // Issue and expiry dates are parsed only when present; otherwise they keep their
            // defaults.
            if (!string.IsNullOrEmpty(STATS_DATA[".issued"].Value))
            {
                user.IssueDate = DateTime.Parse(STATS_DATA[".issued"].Value);
            }

            if (!string.IsNullOrEmpty(STATS_DATA[".expires"].Value))
            {
                user.ExpirationDate = DateTime.Parse(STATS_DATA[".expires"].Value);
            }

            SaveLoadUser save = new SaveLoadUser();
            // The user is saved before the token and name are checked, so an incomplete response
            // is stored too.
            save.Save(user);

			GameObject[] loaders = GameObject.FindGameObjectsWithTag("Loader");
			foreach (GameObject a in loaders) Destroy(a);

			if (!string.IsNullOrEmpty(user.Token) && !string.IsNullOrEmpty(user.Email))
            {
                SceneManager.LoadScene("MainMenu");
            }
            else
            {
                errorLabel.text = "Ошибка получения данных от сервера, попробуйте повторить операцию позднее.";
            }

        }
    }

    IEnumerator WaitForRequest(WWW www)
    {
        yield return www;
        // check for errors
        if (www.error == null)
        {
            if(www.text.Contains("user exists"))
            {
                success_fail = 2;
            }
            else
            {
                success_fail = 1;
            }
        }
        else
        {
            success_fail = 0;
        }
    }
}
