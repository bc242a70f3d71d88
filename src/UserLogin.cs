/*
 * Checks the saved login against the web service. Start sends a user-info request only when a
 * token exists, the user is not yet authorized, and the token expires more than a day from now.
 * Otherwise it only removes the Loader-tagged objects. The coroutine sets the static autorized
 * flag. On a reply without an email, it clears the token both in memory and in the user database.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using SQLite4Unity3d;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;

public class UserLogin : MonoBehaviour {
    public static string Token;
    public static string UserName;
    public static DateTime ExpirationDate;
    public static string APP_PATH = "https://auction.example/";

    public static bool autorized = false;

    void Start () {
        // A token close to expiry is not tried; for example, one expiring in 20 hours skips the
        // request.
        if (!string.IsNullOrEmpty(Token) && !autorized && ExpirationDate > DateTime.Now.AddDays(1)) {
            StartCoroutine(Login());
        } else {
            if (autorized) {
                autorized = true;
                GameObject[] loader = GameObject.FindGameObjectsWithTag("Loader");
                foreach (GameObject i in loader) {
                    Destroy(i);
                }
            } else {
                autorized = false;
                GameObject[] loader = GameObject.FindGameObjectsWithTag("Loader");
                foreach (GameObject i in loader) {
                    Destroy(i);
                }
            }
        }
    }

    IEnumerator Login () {
        Dictionary<string, string> headers = client();
        WWW www = new WWW(APP_PATH + "/api/Account/UserInfo", null, headers);

        yield return www;

        // A request error marks the user unauthorized but leaves the stored token in place.
        if (!string.IsNullOrEmpty(www.error)) {
            Debug.Log(www.text);
            print(www.error);
            autorized = false;
            GameObject[] loader = GameObject.FindGameObjectsWithTag("Loader");
            foreach (GameObject i in loader) {
                Destroy(i);
            }
        } else {
            JSONNode info = JSON.Parse(www.text);
            UserName = info["Email"].Value;
            if (!string.IsNullOrEmpty(UserName)) {
                autorized = true;
                GameObject[] loader = GameObject.FindGameObjectsWithTag("Loader");
                foreach (GameObject i in loader) {
                    Destroy(i);
                }
            } else {
                autorized = false;
                Token = null;
                UserName = null;
                ExpirationDate = DateTime.Now;
                new SaveLoadUser().ClearData();
                GameObject[] loader = GameObject.FindGameObjectsWithTag("Loader");
                foreach (GameObject i in loader) {
                    Destroy(i);
                }
            }
        }
    }

    /// <summary>
    /// Builds the headers for authorized calls: the bearer token, plus a method-override header
    /// asking the server to treat the request as PUT.
    /// </summary>
    public static Dictionary<string, string> client () {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Authorization", "Bearer " + Token);
        headers.Add("X-HTTP-Method-Override", "PUT");
        return headers;
    }
}
