/*
 * Builds the lot-selection screen. Awake reads every building from the local database, and Start
 * launches one coroutine per building in lot-number order. Each coroutine creates a panel under
 * canvas, sizes it, fills its texts and colour from the applicant list and wires up its button.
 * When the panel for the highest lot number is built, loader objects are destroyed and a flag
 * tells Update to reset the scroll. Update also handles Escape and restretches tagged panels
 * whenever the main canvas aspect ratio changes, and clicking a panel stores its building id and
 * loads the applicant-entry scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EnterSelectLot : MonoBehaviour
{
    public GameObject LotPanel;
    public GameObject canvas;
    public GameObject loader;
    public GameObject mainCanvas;
    public Scrollbar scroll;
    private List<Building> buildings;
    private Building currentBuilding;
    private bool _finished;
    /// <summary>
    /// Last seen width-to-height ratio of mainCanvas; it starts at 0, so the first Update with a
    /// nonzero ratio restretches the tagged panels.
    /// </summary>
    float windowRatio;
    float appWidth;
    float appHeight;


    /// <summary>
    /// Static so the chosen building id outlives the scene change in ClickLot.
    /// </summary>
    public static int selectedLot;

    private void Awake()
    {
        // Loaded in Awake so the list exists before Start orders it and before any coroutine
        // compares its building against the last element.
        buildings = new DataService(MainMenuManager.dbName).GetBuildingsAI();
    }

    // Use this for initialization
    void Start()
    {
        foreach (var temp in buildings.OrderBy(z => z.LotNum))
        {
            StartCoroutine(AddPanels(temp));
        }
        // Set again in Update once the last panel exists, because panels are added in later frames
        // than Start.
        scroll.value = 1;
    }

    private IEnumerator Loader()
    {
        var _load = Instantiate(loader, new Vector3(0, 0, 0), Quaternion.identity);
        _load.transform.SetParent(mainCanvas.transform, false);
        yield return _load;
    }

    private IEnumerator AddPanels(Building item)
    {
        // Yields once, so each panel is created after Start returns rather than inside its loop.
        yield return new WaitForSeconds(0f);
        GameObject panelLot = Instantiate(LotPanel, new Vector3(0, 0, 0), Quaternion.identity);

        panelLot.transform.SetParent(canvas.transform, false);
        GameObject[] items = new GameObject[] { panelLot };
        stretchItems(items);

        // Assignment relies on child order: the first Text gets the lot label and the second the
        // description, while any further Text children are left untouched by this loop.
        Text[] texts = panelLot.GetComponentsInChildren<Text>();
        int i = 0;
        foreach (Text text in texts)
        {
            if (i == 0)
                text.text = "Лот №" + item.LotNum;
            else if (i == 1)
            {
                string description = item.Description+"\n";
                int j = 0;
                foreach (var applicant in item.Applicants)
                {
                    // With applicants A and B this appends the prefix with A, then a comma with B,
                    // giving one line that lists both names.
                    description += j == 0 ? "Претенденты: " + applicant.Name : ", " + applicant.Name;
                    j++;
                }
                if (item.Applicants == null || item.Applicants.Count == 0)
                {
                    description += "Нет ни одного претендента, пожалуйста, заполните.";
                }
                text.text = description;
            }
            i++;
        }

        // Green with an edit label showing the applicant count when applicants exist; red with a
        // fill-in label otherwise.
        if (item.Applicants.Count > 0)
        {
            panelLot.GetComponent<Image>().color = Color.green;
            panelLot.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "Редактировать претендентов(" + item.Applicants.Count + ") >";
            panelLot.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
        }
        else
        {
            panelLot.GetComponent<Image>().color = Color.red;
            panelLot.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "Заполнить претендентов >";
            panelLot.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
        }

        ButtonListener(panelLot.GetComponentInChildren<Button>(), item);
        // Only the panel for the highest lot number ends loading, destroying every object tagged
        // Loader and setting _finished for Update.
        if (item == buildings.OrderBy(z => z.LotNum).LastOrDefault())
        {
            var _load = GameObject.FindGameObjectsWithTag("Loader");
            foreach (var l in _load)
            {
                Destroy(l);
            }
            _finished = true;
        }
    }

    private void ButtonListener(Button b, Building a)
    {
        // The lambda captures this panel's building, so each button opens its own lot.
        b.onClick.AddListener(() =>
        {
            ClickLot(a);
        });
    }

    public void ClickLot(Building a)
    {
        selectedLot = a.BuildingId;
        SceneManager.LoadScene("EnterApplicants");
    }

    public void StartAuction()
    {
        SceneManager.LoadScene("SelectLot");
    }

    public void GoBackClick()
    {
        SceneManager.LoadScene("EnterLots");
    }

    void Update()
    {
        if (_finished)
        {
            scroll.value = 1;
            _finished = false;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene("EnterLots");
        }

        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;

        float thisRatio = appWidth / appHeight;
        // Exact float comparison, so any change in the width-to-height ratio, such as a window
        // resize, triggers a full restretch.
        if (windowRatio != thisRatio)
        {
            var items = GameObject.FindGameObjectsWithTag("Stretched");
            stretchItems(items);
        }
        windowRatio = thisRatio;
    }

    /// <summary>
    /// Sizes children by name as percentages of the canvas width and keeps their heights. With a
    /// width of 1000, Button becomes 240 wide at canvas x + 500 - 120, putting its right edge on
    /// the canvas edge. LotNumText becomes 100 wide at canvas x - 500 + 66.7, and LotInfoText
    /// becomes 610 wide in place.
    /// </summary>
    private void stretchItems(GameObject[] items)
    {
        foreach (var item in items)
        {
            RectTransform[] rects = item.GetComponentsInChildren<RectTransform>();
            //canvasWidth
            float canvasWidth = canvas.GetComponent<RectTransform>().rect.width;
            foreach (RectTransform rect in rects)
            {
                //buttons
                if (rect.name == "Button")
                {
                    float width = canvasWidth / 100 * 24;
                    rect.sizeDelta = new Vector2(width, rect.rect.height);
                    rect.localPosition = new Vector2(canvas.GetComponent<RectTransform>().localPosition.x + (canvasWidth / 2) - (width / 2), rect.localPosition.y);
                }
                //LotnumText
                if (rect.name == "LotNumText")
                {
                    float width = canvasWidth / 100 * 10;
                    rect.sizeDelta = new Vector2(width, rect.rect.height);
                    rect.localPosition = new Vector2(canvas.GetComponent<RectTransform>().localPosition.x - (canvasWidth / 2) + (width / 1.5f), rect.localPosition.y);
                }
                //LotInfoText
                if (rect.name == "LotInfoText")
                {
                    float width = canvasWidth / 100 * 61;
                    rect.sizeDelta = new Vector2(width, rect.rect.height);
                }
            }
        }
    }
}
