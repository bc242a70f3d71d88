/*
 * Spins the attached Image clockwise at 100 degrees per second, independent of frame rate through
 * Time.deltaTime, with x setting the direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreLoader : MonoBehaviour
{
    private Image image;

    //Направление вращения
    private int x;

    // Start is called before the first frame update
    private void Start()
    {
        image = gameObject.GetComponent<Image>();
        x = 1;
    }

    // Update is called once per frame
    private void Update()
    {
        image.transform.Rotate(0, 0, -x * (Time.deltaTime * 100));
    }
}
