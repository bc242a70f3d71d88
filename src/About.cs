/*
 * Shows the about screen and, shortly after it starts, moves its scrollbar to the top.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class About : MonoBehaviour
{
    public Scrollbar scroll;
    // Use this for initialization
    void Start()
    {
        StartCoroutine(ScrollDown());
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator ScrollDown()
    {
        // The short wait lets the content's layout settle before the value is set; 1 is the top
        // end here.
        yield return new WaitForSeconds(0.02f);
        scroll.value = 1;
    }
}
