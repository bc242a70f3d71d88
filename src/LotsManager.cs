/*
 * Edits the list of auction lots. On load it reads the stored buildings and builds one input row
 * per building, or one empty row if there are none, naming each row "LotNum-" plus its building
 * id. Row names are kept in a list: AddFields appends to it, DeleteMeClick removes from it, and
 * GoToApplicants walks it to read the inputs back. Rows are re-laid out from the canvas width
 * whenever the aspect ratio changes, and the delete-data button shrinks below a 1.6 ratio. Saving
 * checks the numbers, clears auction progress for removed or repriced lots, writes the buildings
 * and changes scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Linq;

public class LotsManager : MonoBehaviour
{
    public GameObject AddLotPanel;
    public GameObject Canvas;
    public GameObject popUp;
    public GameObject mainCanvas;
    public Scrollbar scroll;
    public GameObject deleteData;
    public GameObject goToApplicants;
    /// <summary>
    /// Names of the live row objects in creation order; GoToApplicants finds each row by these
    /// names, so the list must match the rows on screen.
    /// </summary>
    private List<string> names;
    float numX, descrX, priceX, spaceX;
    /// <summary>
    /// Highest building id handed out so far. New rows take lNum + 1, so stored ids 1, 2 and 5 give
    /// lNum 5 and the next new row is "LotNum-6". Deleting a row never lowers it, so ids can have
    /// gaps.
    /// </summary>
    int lNum;
    private DataService ds;
    /// <summary>
    /// Snapshot of the stored buildings taken in Awake; at save time it supplies Applicants and the
    /// old prices to compare against.
    /// </summary>
    private List<Building> _buildings;
    private List<Building> _addedBuildings;
    /// <summary>
    /// Width/height ratio from the last frame; Update compares it with the current one to detect a
    /// resize.
    /// </summary>
    private float windowRatio;
    private float appWidth;
    private float appHeight;
    /// <summary>
    /// Records which layout the delete-data button has. Collapse and extend shift its image by a
    /// relative 8 units, so each must run only once per crossing of the threshold, or the image
    /// would drift.
    /// </summary>
    private bool deleteBtnCollapsed;
    // Use this for initialization

    void Awake()
    {
        // Runs in Awake so that _buildings is loaded before Start builds the rows from it.
        ds = new DataService(MainMenuManager.dbName);
        ds.CreateDB();
        _buildings = ds.GetBuildingsAI();
        // With no stored buildings FirstOrDefault is null and lNum starts at 0, so the first new
        // row gets id 1.
        lNum = _buildings.OrderByDescending(z => z.BuildingId).FirstOrDefault() != null ? _buildings.OrderByDescending(z => z.BuildingId).FirstOrDefault().BuildingId : 0;
    }

    void Start()
    {
        names = new List<string>();

        if (_buildings.Count() > 0)
        {
            // Rows are built in id order, so the screen order follows the ids rather than the
            // stored order.
            foreach (Building bld in _buildings.OrderBy(z => z.BuildingId))
            {
                AddFields(bld);
            }
        }
        else
        {
            AddFields();
        }

        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;
        // For example, 1280 by 720 gives 1.78 and keeps the full button, while 1000 by 720 gives
        // about 1.39 and collapses it.
        windowRatio = appWidth / appHeight;

        if (windowRatio < 1.6f)
        {
            collapseDeleteBttn();
            deleteBtnCollapsed = true;
        }
        else
        {
            deleteBtnCollapsed = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape leaves for the main menu without saving the rows.
            SceneManager.LoadScene("MainMenu");
        }

        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;
        var windowratio = appWidth / appHeight;

        // The field is the previous ratio and the local is the new one; any change, however small,
        // re-lays out every object tagged Stretched.
        if (windowRatio != windowratio)
        {
            //stretch things
            GameObject[] gos;
            gos = GameObject.FindGameObjectsWithTag("Stretched");
            stretchItems(gos);
        }

        windowRatio = windowratio;

        if ((windowRatio < 1.6f) && (deleteBtnCollapsed == false))
        {
            collapseDeleteBttn();
            deleteBtnCollapsed = true;
        }
        else if ((windowRatio >= 1.6f) && (deleteBtnCollapsed == true))
        {
            extendDeleteBttn();
            deleteBtnCollapsed = false;
        }
    }

    void collapseDeleteBttn()
    {
        var rectTransforms = deleteData.GetComponentsInChildren<RectTransform>();

        foreach (var c in rectTransforms)
        {
            if (c.name == "Text")
            {
                c.GetComponent<Text>().text = string.Empty;
            }
            if (c.name == "Image")
            {
                // Moves the icon 8 units right, and extendDeleteBttn moves it 8 back, so the two
                // calls have to alternate.
                c.localPosition = new Vector3(c.localPosition.x + 8, c.localPosition.y, 0);
            }
        }

        // The icon-only button is 56 wide and sits 114 units left of the applicants button.
        deleteData.GetComponent<RectTransform>().sizeDelta = new Vector2(56, deleteData.GetComponent<RectTransform>().rect.height);
        deleteData.GetComponent<RectTransform>().localPosition = new Vector2(goToApplicants.GetComponent<RectTransform>().localPosition.x - 114, deleteData.GetComponent<RectTransform>().localPosition.y);
    }

    void extendDeleteBttn()
    {
        var rectTransforms = deleteData.GetComponentsInChildren<RectTransform>();

        foreach (var c in rectTransforms)
        {
            if (c.name == "Text")
            {
                c.GetComponent<Text>().text = "ОЧИСТИТЬ ДАННЫЕ";
            }
            if (c.name == "Image")
            {
                c.localPosition = new Vector3(c.localPosition.x - 8, c.localPosition.y, 0);
            }
        }

        // The full button is 164.8 wide and sits 169.5 units left of the applicants button,
        // undoing collapseDeleteBttn.
        deleteData.GetComponent<RectTransform>().sizeDelta = new Vector2(164.8f, deleteData.GetComponent<RectTransform>().rect.height);
        deleteData.GetComponent<RectTransform>().localPosition = new Vector2(goToApplicants.GetComponent<RectTransform>().localPosition.x - 169.5f, deleteData.GetComponent<RectTransform>().localPosition.y);
    }

    IEnumerator ScrollDown()
    {
        // Waits 0.02 s so that setting the value to 0 happens after the frame in which the row was
        // added.
        yield return new WaitForSeconds(0.02f);
        scroll.value = 0;
    }

    public void AddLotClick()
    {
        AddFields();
    }

    /// <summary>
    /// Lays out each row's fields as percentages of the canvas width. With width 1000: LotNum 70
    /// wide from 15, description 635 wide from 90, price 210 wide from 730, delete button at 950.
    /// </summary>
    void stretchItems(GameObject[] items)
    {
        foreach (var item in items)
        {
            var rectTransforms = item.GetComponentsInChildren<RectTransform>();

            // The canvas width is read again for each item, so rows always follow the current
            // canvas size.
            var canvasWidth = Canvas.GetComponent<RectTransform>().rect.width;

            foreach (var c in rectTransforms)
            {
                if (c.name == "LotNum")
                {
                    var w = (canvasWidth) / 100 * 7;
                    c.sizeDelta = new Vector2(w, c.rect.height);
                    // The canvas left edge is its local x minus half its width; adding the offset
                    // and w/2 puts the field's centre there. With width 1000 and canvas x 0 this
                    // gives 15 - 500 + 35 = -450.
                    c.localPosition = new Vector2(canvasWidth / 100 * 1.5f + (Canvas.GetComponent<RectTransform>().localPosition.x - canvasWidth / 2) + w / 2, c.localPosition.y);
                }

                if (c.name == "LotDescription")
                {
                    var w = (canvasWidth) / 100 * 63.5f;
                    c.sizeDelta = new Vector2(w, c.rect.height);
                    c.localPosition = new Vector2((canvasWidth) / 100 * 9 + (Canvas.GetComponent<RectTransform>().localPosition.x - canvasWidth / 2 + w / 2), c.localPosition.y);
                }

                if (c.name == "LotPrice")
                {
                    var w = (canvasWidth) / 100 * 21;
                    c.sizeDelta = new Vector2(w, c.rect.height);
                    c.localPosition = new Vector2(canvasWidth / 100 * 73 + (Canvas.GetComponent<RectTransform>().localPosition.x - canvasWidth / 2 + w / 2), c.localPosition.y);
                }

                if (c.name == "DeleteBttn")
                {
                    // The delete button keeps its own width and is only moved.
                    var w = c.rect.width;
                    c.localPosition = new Vector2(canvasWidth / 100 * 95 + (Canvas.GetComponent<RectTransform>().localPosition.x - canvasWidth / 2 + w / 2), c.localPosition.y);
                }
            }
        }
    }

    public void AddFields(Building build = null)
    {
        GameObject myFields;
        myFields = Instantiate(AddLotPanel, new Vector3(0, 0, 0), Quaternion.identity);
        // Passing false keeps the prefab's local layout under the canvas instead of its world
        // position.
        myFields.transform.SetParent(Canvas.transform, false);

        //stretch things
        GameObject[] gos = new GameObject[] { myFields };
        // Applied at once because Update only re-lays out rows when the ratio changes.
        stretchItems(gos);

        if (build == null)
        {
            // A new row takes the next free id; loaded rows keep their stored id.
            lNum++;
            myFields.name = "LotNum-" + lNum;
        }
        else
        {
            myFields.name = "LotNum-" + build.BuildingId;
        }

        var input = myFields.GetComponentsInChildren<InputField>();

        foreach (var i in input)
        {
            if (i.name == "LotNum")
            {
                if (build != null)
                {
                    i.text = build.LotNum.ToString();
                }
                else
                {
                    GameObject[] rows;
                    rows = GameObject.FindGameObjectsWithTag("Stretched");
                    // The shown lot number is a count of objects tagged Stretched, not lNum, so
                    // after deletions it can differ from the row's id.
                    i.text = rows.Count().ToString();
                }
            }
            else if (i.name == "LotDescription")
            {
                if (build != null)
                {
                    i.text = build.Description;
                }
            }
            else if (i.name == "LotPrice")
            {
                if (build != null)
                {
                    // A stored null price is shown as 0.
                    i.text = (build.Price ?? 0).ToString();
                }
                else
                {
                    i.text = "0";
                }
            }
        }

        // Registering the name lets GoToApplicants read this row and DeleteMeClick remove it.
        names.Add(myFields.name);

        var bttn = myFields.GetComponentInChildren<Button>();

        AddListener(bttn, myFields.name);

        StartCoroutine(ScrollDown());
    }

    void AddListener(Button b, string lotNumname)
    {
        // The lambda captures this row's name, so each button deletes only its own row.
        b.onClick.AddListener(() => { DeleteMeClick(lotNumname); });
    }

    void DeleteMeClick(string lotNumname)
    {
        // The row is found by its unique name. Removing the name too keeps GoToApplicants from
        // looking up a destroyed row.
        Destroy(GameObject.Find(lotNumname));
        names.Remove(lotNumname);
    }

    /// <summary>
    /// Only opens the confirmation pop-up; the clearing itself happens in the pop-up's handlers.
    /// </summary>
    public void ClearData()
    {
        GameObject clearPopUp;
        clearPopUp = Instantiate(popUp, new Vector3(0, 0, 0), Quaternion.identity);
        clearPopUp.transform.SetParent(mainCanvas.transform, false);
    }

    /// <summary>
    /// Reads every row back into a Building and marks unparsable number or price fields red. Only
    /// if no field was red, it clears auction progress that no longer matches, saves and moves on.
    /// </summary>
    public void GoToApplicants()
    {
        var buildings = new List<Building>();
        var isRedItem = new List<bool>();

        foreach (var name in names)
        {
            var build = new Building();

            // The id comes from the row name: "LotNum-6" gives 6.
            string lNum = name.Substring(name.LastIndexOf('-') + 1);
            build.BuildingId = int.Parse(lNum);

            GameObject row;
            row = GameObject.Find(name);
            var inputs = row.GetComponentsInChildren<InputField>();
            foreach (var i in inputs)
            {
                if (i.name == "LotNum")
                {
                    try
                    {
                        var tNum = i.text.Trim();
                        // Inner spaces are removed, so "1 200" parses as 1200. Empty or
                        // non-numeric text throws and turns the field red.
                        tNum = tNum.Replace(" ", string.Empty);
                        build.LotNum = int.Parse(tNum);
                        isRedItem.Add(false);
                    }
                    catch
                    {
                        i.GetComponent<Image>().color = Color.red;
                        isRedItem.Add(true);
                    }
                }
                else if (i.name == "LotDescription")
                {
                    build.Description = i.text.Trim();
                }
                else if (i.name == "LotPrice")
                {
                    try
                    {
                        var tPrice = i.text.Trim();
                        // Comma becomes a point so "1 500,50" parses as 1500.50 whatever the
                        // current culture's decimal separator.
                        tPrice = tPrice.Replace(" ", string.Empty).Replace(",", ".");
                        build.Price = decimal.Parse(tPrice, System.Globalization.CultureInfo.InvariantCulture);
                        isRedItem.Add(false);
                    }
                    catch
                    {
                        i.GetComponent<Image>().color = Color.red;
                        isRedItem.Add(true);
                    }
                }
            }

            build.Space = null;
            // SingleOrDefault expects at most one stored building per id; for a new row it returns
            // null.
            var justbuild = _buildings.Where(z => z.BuildingId == build.BuildingId).SingleOrDefault();

            if (justbuild != null)
            {
                // An existing lot keeps its applicants; a new row has none.
                build.Applicants = justbuild.Applicants;
            }

            buildings.Add(build);
        }

        // Nothing is saved while a field is red, so no auction progress is cleared either.
        if (isRedItem.Count(b => b == true) > 0)
        {
            return;
        }

        // Collects the ids whose auction progress is out of date: a lot whose row was deleted, or
        // one whose price differs from the stored price. A stored price of 100 edited to 120 is
        // such a case.
        var delAllAuctionTemp = ds.GetAllAuctionTemp();
        ICollection<int> buildingIdsToDelClone = new List<int>();

        if (delAllAuctionTemp != null)
        {
            foreach (var item in delAllAuctionTemp)
            {
                // This id has no row any more, so its progress is dropped.
                if (!buildings.Any(z => z.BuildingId == item.BuildingId))
                {
                    if (!buildingIdsToDelClone.Contains(item.BuildingId))
                    {
                        buildingIdsToDelClone.Add(item.BuildingId);
                    }
                }
                else
                {
                    var justbuildGL = _buildings.Where(z => z.BuildingId == item.BuildingId).SingleOrDefault();
                    var justbuildAll = buildings.Where(z => z.BuildingId == item.BuildingId).SingleOrDefault();
                    if (justbuildGL != null && justbuildAll != null)
                    {
                        // Nullable decimal comparison: a stored null price against an entered 0
                        // also counts as changed.
                        if ((justbuildGL.Price != justbuildAll.Price) && (!buildingIdsToDelClone.Contains(item.BuildingId)))
                        {
                            buildingIdsToDelClone.Add(item.BuildingId);
                        }
                    }
                }
            }
        }

        foreach (var bId in buildingIdsToDelClone)
        {
            ds.DeleteAuctionTempByBuilding(bId);
        }

        foreach (var bId in buildingIdsToDelClone)
        {
            ds.DeleteAuctionStepsByBuilding(bId);
        }

        // For every lot still listed, temporary auction records that have no step 1 are removed.
        foreach (var b in buildings)
        {
            var auctionTemps = ds.GetAuctionTemp(b.BuildingId);
            if (auctionTemps.Count() > 0)
            {
                if (!auctionTemps.Any(z => z.StepNum == 1))
                {
                    ds.DeleteAuctionTempByBuilding(b.BuildingId);
                }
            }
        }

        // Only valid input reaches the cleanup above, the save and the scene change.
        if (isRedItem.Count(b =>b == true) == 0)
        {
            // Saves the whole row set built above and then opens lot selection.
            ds.UpdateBuildingsAI(buildings);

            SceneManager.LoadScene("EnterSelectLot");
        }
    }
}
