/*
 * Builds and edits the applicant list for the selected lot, with one prefab panel per applicant.
 * Awake loads the lot and finds the highest applicant Id. Start creates the panels and picks the
 * save button's action once, so a later change to the lot's state does not change it. Update
 * limits the toggles to one checked, restretches panels when the window changes, and collapses or
 * extends the cancel button. Panel names carry each applicant's Id. The names list keeps the live
 * panels and is what Done reads to build and save the applicants before clearing the lot's auction
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ApplicantsManager : MonoBehaviour
{
    public GameObject AddApplicantPanel;
    public GameObject Canvas;
    public Text H1;
    public Scrollbar scroll;
    public GameObject cancel, goToAuction;
    public GameObject mainCanvas;
    public Button saveButton;
    public GameObject popUpAlert;
    private DataService ds;
    private List<Building> buildings;
    private Building building;
    /// <summary>
    /// Names of live applicant panels, kept in creation order; Done only saves panels listed here.
    /// </summary>
    private List<String> names;
    private bool error;
    /// <summary>
    /// Last Id handed out; new panels take the next value, so Ids stay unique across existing and
    /// new applicants.
    /// </summary>
    private int aNum;
    private float windowRatio;
    private float appWidth, appHeight;
    private bool deleteBtnCollapsed;

    void Awake()
    {
        ds = new DataService(MainMenuManager.dbName);
        buildings = ds.GetBuildingsAI();
        building = buildings.Where(z => z.BuildingId == EnterSelectLot.selectedLot).SingleOrDefault();
        // For Ids 3 and 7 aNum becomes 7, and the next new panel is named "Applicant-8"; with no
        // applicants, or no such lot, it starts at 0.
        aNum = building != null && building.Applicants.OrderByDescending(z => z.Id).FirstOrDefault() != null ? building.Applicants.OrderByDescending(z => z.Id).FirstOrDefault().Id : 0;
    }

    // Use this for initialization
    void Start()
    {
        names = new List<string>();
        H1.text = "ШАГ 2. ВВЕДИТЕ ПРЕТЕНДЕНТОВ, ДЛЯ ЛОТА №" + EnterSelectLot.selectedLot + ":";
        if (building != null)
        {
            if (building.Applicants.Count() > 0)
            {
                foreach (var app in building.Applicants)
                {
                    AddApplicant(app);
                }
            }
            else
            {
                // A lot with no applicants still opens with one empty panel to fill in.
                AddApplicant();
            }
        }
        else
        {
            SceneManager.LoadScene("EnterSelectLot"); //if some unexpected situation
            return;
        }

        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;
        windowRatio = appWidth / appHeight;
        // Below a width-to-height ratio of 1.6 the cancel button is shown icon-only, so the bottom
        // buttons still fit.
        if (windowRatio < 1.6f)
        {
            collapseDeleteBttn();
            deleteBtnCollapsed = true;
        }
        else
        {
            deleteBtnCollapsed = false;
        }

        // A draft auction takes precedence over step history: then the popup keeps its default
        // text, and only with steps and no draft is the history text used.
        if (ds.GetAuctionTemp(building.BuildingId).Count() > 0)
        {
            saveButton.onClick.AddListener(() => ShowTempPopUp());
        }
        else if (building.AuctionSteps.Count() > 0)
        {
            saveButton.onClick.AddListener(() => ShowTempPopUp(true));
        }
        else
        {
            saveButton.onClick.AddListener(() => Done());
        }
    }

    /// <summary>
    /// Reverses extendDeleteBttn. The image moves 6 units right, the width becomes 56, and the
    /// button sits 115 units left of goToAuction. deleteBtnCollapsed must keep the two calls
    /// alternating, or the image offset adds up.
    /// </summary>
    private void collapseDeleteBttn()
    {
        RectTransform[] ob = cancel.GetComponentsInChildren<RectTransform>();
        foreach (RectTransform o in ob)
        {
            if (o.name == "Text")
            {
                o.GetComponent<Text>().text = String.Empty;
            }
            if (o.name == "Image")
            {
                o.localPosition = new Vector3(o.localPosition.x + 6, o.localPosition.y, 0);
            }
        }
        cancel.GetComponent<RectTransform>().sizeDelta = new Vector2(56, cancel.GetComponent<RectTransform>().rect.height);
        cancel.GetComponent<RectTransform>().localPosition = new Vector2(goToAuction.GetComponent<RectTransform>().localPosition.x - 115, cancel.GetComponent<RectTransform>().localPosition.y);
    }

    /// <summary>
    /// Undoes collapseDeleteBttn: the label comes back, the image shifts 6 left, the width returns
    /// to 133, and the button sits 153 units left of goToAuction.
    /// </summary>
    private void extendDeleteBttn()
    {
        RectTransform[] ob = cancel.GetComponentsInChildren<RectTransform>();
        foreach (RectTransform o in ob)
        {
            if (o.name == "Text")
            {
                o.GetComponent<Text>().text = "ОТМЕНА";
            }
            if (o.name == "Image")
            {
                o.localPosition = new Vector3(o.localPosition.x - 6, o.localPosition.y, 0);
            }
        }
        cancel.GetComponent<RectTransform>().sizeDelta = new Vector2(133, cancel.GetComponent<RectTransform>().rect.height);
        cancel.GetComponent<RectTransform>().localPosition = new Vector2(goToAuction.GetComponent<RectTransform>().localPosition.x - 153, cancel.GetComponent<RectTransform>().localPosition.y);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene("EnterSelectLot");
        }

        List<Toggle> allToggles = Canvas.GetComponentsInChildren<Toggle>().ToList();
        // Once any toggle is on, every other toggle is disabled and dimmed, so at most one
        // applicant can be marked at a time; clearing it re-enables all.
        if (allToggles.Where(z => z.isOn ==true).Count() > 0)
        {
            foreach (Toggle toggle in allToggles)
            {
                if (!toggle.isOn)
                {
                    toggle.enabled = false;
                    // This dims the first Image found in the toggle's hierarchy by setting its
                    // alpha to 0.5.
                    Image check = toggle.GetComponentInChildren<Image>();
                    check.color = new Color(check.color.r, check.color.g, check.color.b, 0.5f);
                }
            }
        }
        else
        {
            foreach (Toggle toggle in allToggles)
            {
                toggle.enabled = true;
                Image check = toggle.GetComponentInChildren<Image>();
                check.color = new Color(check.color.r, check.color.g, check.color.b, 1f);
            }
        }
        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;
        // Any change in the ratio, however small, restretches every panel tagged "Stretched" to
        // the new width.
        float newWindowRatio = appWidth / appHeight;
        if (windowRatio != newWindowRatio)
        {
            GameObject[] allItems = GameObject.FindGameObjectsWithTag("Stretched");
            stretchItems(allItems);
        }
        windowRatio = newWindowRatio;

        // The flag makes the button change once per crossing of 1.6, not every frame.
        if (windowRatio < 1.6f && !deleteBtnCollapsed)
        {
            collapseDeleteBttn();
            deleteBtnCollapsed = true;
        }
        else if (windowRatio >= 1.6f && deleteBtnCollapsed)
        {
            extendDeleteBttn();
            deleteBtnCollapsed = false;
        }



    }

    public void CancelClick()
    {
        SceneManager.LoadScene("EnterSelectLot"); //cancel
    }

    public void AddApplicantClick()
    {
        AddApplicant();
    }

    /// <summary>
    /// With no applicant, a new Id is taken from aNum; otherwise the stored Id, number and name are
    /// restored. The panel name must stay "Applicant-&lt;Id&gt;", since Done parses the Id after
    /// the last '-' and deletion finds the panel by that name.
    /// </summary>
    public void AddApplicant(Organizer67Applicant applicant = null)
    {
        GameObject panel = Instantiate(AddApplicantPanel, new Vector3(0, 0, 0), Quaternion.identity);
        if (applicant == null)
        {
            aNum++;
            panel.name = "Applicant-" + aNum;
        }
        else
        {
            panel.name = "Applicant-" + applicant.Id;
        }
        // Passing false keeps the prefab's local layout instead of its world position.
        panel.transform.SetParent(Canvas.transform, false);
        GameObject[] itemsToStretch = { panel };
        stretchItems(itemsToStretch);
        InputField[] fields = panel.GetComponentsInChildren<InputField>();
        foreach (InputField field in fields)
        {
            if (field.name == "ApplicantNum")
            {
                if (applicant != null)
                {
                    field.text = applicant.ApplicantNumInLot.ToString();
                }
                else
                {
                    // A new applicant's number is the count of objects tagged "Stretched". If only
                    // panels carry the tag, three existing panels plus this one give "4".
                    GameObject[] gm = GameObject.FindGameObjectsWithTag("Stretched");
                    field.text = gm.Count().ToString();
                }
            }
            else if (field.name == "ApplicantDescription")
            {
                if (applicant != null)
                {
                    field.text = applicant.Name;
                } 
            }
        }
        names.Add(panel.name);
        Button button = panel.GetComponentInChildren<Button>();
        AddListener(button, panel.name);

        //after creating run the scrollbar down
        StartCoroutine(ScrollDown());
    }

    /// <summary>
    /// Places each panel's parts in percentages of the Canvas width, measured from its left edge
    /// (localPosition.x minus half the width). For width 1000 at x 0, ApplicantNum is 70 wide and
    /// centred at 15 - 500 + 35 = -450, and ApplicantDescription is 785 wide at 90 - 500 + 392.5 =
    /// -17.5.
    /// </summary>
    private void stretchItems(GameObject[] items)
    {
        foreach (GameObject item in items)
        {
            RectTransform[] ob = item.GetComponentsInChildren<RectTransform>();
            float windowWidth = Canvas.GetComponent<RectTransform>().rect.width;
            foreach (RectTransform o in ob)
            {
                if (o.name == "ApplicantNum")
                {
                    float width = (windowWidth / 100) * 7f;
                    o.sizeDelta = new Vector2(width, o.rect.height);
                    o.localPosition = new Vector2((windowWidth / 100) * 1.5f + (Canvas.GetComponent<RectTransform>().localPosition.x - windowWidth / 2) + width / 2, o.localPosition.y);
                }
                if (o.name == "ApplicantDescription")
                {
                    float width = (windowWidth / 100) * 78.5f;
                    o.sizeDelta = new Vector2(width, o.rect.height);
                    o.localPosition = new Vector2((windowWidth / 100) * 9 + (Canvas.GetComponent<RectTransform>().localPosition.x - windowWidth / 2 + width / 2), o.localPosition.y);
                }

                // The toggle and delete button keep their own widths; only their left edges move,
                // to 88% and 95% of the width.
                if (o.name == "Toggle")
                {
                    float width = o.rect.width;
                    o.localPosition = new Vector2((windowWidth / 100) * 88 + (Canvas.GetComponent<RectTransform>().localPosition.x - windowWidth / 2 + width / 2), o.localPosition.y);
                }
                if (o.name == "DeleteBttn")
                {
                    float width = o.rect.width;
                    o.localPosition = new Vector2((windowWidth / 100) * 95 + (Canvas.GetComponent<RectTransform>().localPosition.x - windowWidth / 2 + width / 2), o.localPosition.y);
                }
            }
        }
    }

    /// <summary>
    /// After a short delay a value of 0 moves the list's scrollbar to its bottom, so a newly added
    /// panel is in view.
    /// </summary>
    IEnumerator ScrollDown()
    {
        yield return new WaitForSeconds(0.02f);
        scroll.value = 0;
    }

    #region dynamic items deletion
    private void AddListener(Button b, string panelName)
    {
        // The lambda captures this panel's name, so each delete button removes only its own panel.
        b.onClick.AddListener(() => DeleteMeClick(panelName));
    }

    private void DeleteMeClick(string panelName)
    {
        // The panel's name must be unique, or GameObject.Find may destroy another panel.
        Destroy(GameObject.Find(panelName));
        // Removing the name as well keeps Done from looking up a destroyed panel.
        names.Remove(panelName);
    }
    #endregion dynamic deletion

    /// <summary>
    /// Shows a confirmation popup whose Ok button calls Done. With deleteHistory, the panel text
    /// and the Ok label change to warn that the auction history will be removed. No other popup
    /// button is wired here.
    /// </summary>
    private void ShowTempPopUp(bool deleteHistory = false)
    {
        GameObject popUp = Instantiate(popUpAlert, new Vector3(0f, 0f, 0f), Quaternion.identity);
        popUp.transform.SetParent(mainCanvas.transform, false);
        if (deleteHistory)
        {
            Text[] texts = popUp.GetComponentsInChildren<Text>();
            foreach(var text in texts)
            {
                if (text.name == "PanelText")
                {
                    text.text = "По этому лоту имеется история хода аукциона!\nПри изменении участников аукциона, история хода аукциона будет удалена.";
                }
            }
        }
        Button[] buttons = popUp.GetComponentsInChildren<Button>();
        foreach (Button b in buttons)
        {
            if (b.name == "Ok")
            {
                b.onClick.AddListener(() => Done());
                if (deleteHistory)
                {
                    b.GetComponentInChildren<Text>().text = "ДА, СОХРАНИТЬ ИЗМЕНЕНИЯ И УДАЛИТЬ ИСТОРИЮ АУКЦИОНА";
                }
            }
        }
    }
    /// <summary>
    /// Builds one applicant per listed panel and replaces the lot's applicants with them. It then
    /// deletes the lot's draft auction and auction steps before going back to lot selection.
    /// </summary>
    public void Done()
    {
        List<Organizer67Applicant> applicants = new List<Organizer67Applicant>();
        error = false;
        foreach (string objName in names)
        {
            String id = objName.Substring(objName.LastIndexOf('-') + 1);
            Organizer67Applicant app = new Organizer67Applicant();
            app.Id = Int32.Parse(id);
            GameObject panel = GameObject.Find(objName);
            InputField[] fields = panel.GetComponentsInChildren<InputField>();
            foreach (InputField field in fields)
            {
                if (field.name == "ApplicantNum")
                {
                    try
                    {
                        string num = field.text.Trim();
                        // Inner spaces are stripped too, so " 1 2 " parses as 12.
                        num = num.Replace(" ", string.Empty);
                        app.ApplicantNumInLot = Int32.Parse(num);
                    }
                    catch (Exception)
                    {
                        // An unparsable number turns the field red and sets error, so nothing
                        // is saved and the screen stays.
                        field.GetComponent<Image>().color = Color.red;
                        error = true;
                    }
                }
                else if (field.name == "ApplicantDescription")
                {
                    app.Name = field.text.Trim();
                }
            }
            applicants.Add(app);
        }
        if (error)
        {
            return;
        }
        building.Applicants = applicants;
        ds.UpdateApplicantsAI(building);
        ds.DeleteAuctionTempByBuilding(building.BuildingId);
        ds.DeleteAuctionStepsByBuilding(building.BuildingId);
        SceneManager.LoadScene("EnterSelectLot");
    }
}
