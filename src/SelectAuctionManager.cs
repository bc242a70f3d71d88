/*
 * Builds the auction selection screen: a loader is shown, then a list of Organizer67 records is
 * filled either from a web API or from the local DataService database. GetAuctions parses the JSON
 * into organisers, lots, applicants and recorded steps. StartSync then passes the organisers to
 * the local database and removes temporary auction data for lots that no longer match the server.
 * The loaded flag tells Update to build one UI item per organiser, and finished stops it from
 * building them again. Clicking an item stores its organiser in the static selectedOrg and loads
 * the SelectLot scene, while UpdateDataClick clears the items and downloads again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SelectAuctionManager : MonoBehaviour {

	/// <summary>
	/// Being static, it keeps its value after ClickOrganizer loads the SelectLot scene, where the
	/// chosen organiser is read from here.
	/// </summary>
	public static Organizer67 selectedOrg;
	/// <summary>
	/// Prefab shown while data loads; Update destroys every object tagged Loader once loaded
	/// becomes true.
	/// </summary>
	public GameObject loader;
	/// <summary>
	/// Prefab instantiated once per organiser under canvas; stretchItems resizes its AuctionInfo
	/// and Button children.
	/// </summary>
	public GameObject auctionSelect;
	public GameObject canvas;
	public Scrollbar scroll;
	public GameObject mainCanvas;

	/// <summary>
	/// Filled by Start from the database or by GetAuctions, and read by Update to build the list.
	/// </summary>
	List<Organizer67> organizers;
	/// <summary>
	/// loaded means organizers is ready and finished means the items are built, so Update builds
	/// only while loaded is true and finished is false; UpdateDataClick resets both.
	/// </summary>
	bool loaded = false;
	bool finished = false;
	/// <summary>
	/// Organisers with at least one Finished lot, set after a successful download; Start sets it to
	/// an empty list.
	/// </summary>
	List<Organizer67> finishedLots;
	//resizing items
	float windowRatio;
	float appWidth;
	float appHeight;
    /// <summary>
    /// The server is used only when a token is present and expires more than one day from now; with
    /// such a token but no authorisation the Login scene loads instead. Otherwise organisers are
    /// read from the local database at once, and loaded lets the next Update build the list.
    /// </summary>
    void Start() // Use this for initialization
    {
        GameObject clone = Instantiate(loader, new Vector3(0, 0, 0), Quaternion.identity);
        clone.transform.SetParent(this.mainCanvas.transform, false);

        if (!string.IsNullOrEmpty(UserLogin.Token) && UserLogin.ExpirationDate > DateTime.Now.AddDays(1))
        {
            if (UserLogin.autorized)
                StartCoroutine(GetAuctions());
            else
                SceneManager.LoadScene("Login");
        }
        else
        {
            DataService ds = new DataService(MainMenuManager.dbName);
            organizers = ds.GetOrganizers();

            loaded = true;
            finished = false;
            finishedLots = new List<Organizer67>();
        }
    }

    /// <summary>
    /// Coroutine that requests all organisers with the headers from UserLogin.client(); after the
    /// request completes it either falls back to the local database or parses the response and
    /// syncs it.
    /// </summary>
    private IEnumerator GetAuctions()
    {
        Dictionary<String, String> headers = UserLogin.client();
        WWW www = new WWW(UserLogin.APP_PATH + "/api/Organizer67/GetOrganizer67", null, headers);

        // Suspends the coroutine until the request finishes, so error and text are set before they
        // are read below.
        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            print(www.error);
            // On any request error the organisers come from the local database, as in Start.
            organizers = new DataService(MainMenuManager.dbName).GetOrganizers();
            loaded = true;
        }
        else
        {
            // The response is read as a JSON array of organisers, each with a Lots array; elements
            // are read by the running indexes iter, iter2, iter3 and iter4 rather than by the loop
            // variables, so each index must advance once at the end of its loop body.
            var e = JSONNode.Parse(www.text);
            organizers = new List<Organizer67>();
            int iter = 0;
            foreach (var i in e.AsArray)
            {
                Organizer67 temp = new Organizer67();
                temp.Id = e[iter]["Id"].AsInt;
                temp.Name = e[iter]["Name"].Value.ToString();
                // The text "null" is treated as no date, leaving AuctionDateTime unset, and Update
                // then shows its no-date text.
                if (e[iter]["AuctionDateTime"].Value != "null")
                    temp.AuctionDateTime = DateTime.Parse(e[iter]["AuctionDateTime"].Value);
                temp.selected = false;

                int iter2 = 0;
                foreach (var j in e[iter]["Lots"].AsArray)
                {
                    Building tempB = new Building();
                    tempB.BuildingId = e[iter]["Lots"][iter2]["LotId"].AsInt;
                    tempB.LotNum = e[iter]["Lots"][iter2]["LotNum"].AsInt;
                    tempB.Description = e[iter]["Lots"][iter2]["Description"].Value;
                    // Price and Space are read as double and cast to decimal.
                    tempB.Price = (decimal)e[iter]["Lots"][iter2]["Price"].AsDouble;
                    tempB.Space = (decimal)e[iter]["Lots"][iter2]["Space"].AsDouble;

                    int iter3 = 0;
                    foreach (var k in e[iter]["Lots"][iter2]["Applicants"].AsArray)
                    {
                        Organizer67Applicant tempApplicant = new Organizer67Applicant();
                        tempApplicant.Id = e[iter]["Lots"][iter2]["Applicants"][iter3]["Id"].AsInt;
                        tempApplicant.ApplicantNumInLot = e[iter]["Lots"][iter2]["Applicants"][iter3]["ApplicantNumInLot"].AsInt;
                        tempApplicant.Name = e[iter]["Lots"][iter2]["Applicants"][iter3]["Name"].Value;
                        tempApplicant.Attended = e[iter]["Lots"][iter2]["Applicants"][iter3]["Attended"].AsBool;
                        tempApplicant.Allowed = e[iter]["Lots"][iter2]["Applicants"][iter3]["Allowed"].AsBool;
                        // ApplicantType codes "0", "1" and "2" map to the three enum values; any
                        // other code leaves the property at its default.
                        if (e[iter]["Lots"][iter2]["Applicants"][iter3]["ApplicantType"].Value == "0")
                        {
                            tempApplicant.ApplicantType = ApplicantType.Applicant;
                        }
                        else if (e[iter]["Lots"][iter2]["Applicants"][iter3]["ApplicantType"].Value == "1")
                        {
                            tempApplicant.ApplicantType = ApplicantType.ApplicantIndivid;
                        }
                        else if (e[iter]["Lots"][iter2]["Applicants"][iter3]["ApplicantType"].Value == "2")
                        {
                            tempApplicant.ApplicantType = ApplicantType.ApplicantIndividFirm;
                        }

                        tempB.Applicants.Add(tempApplicant);
                        iter3++;
                    }
                    int iter4 = 0;
                    var arr = e[iter]["Lots"][iter2]["AuctionSteps"].AsArray;
                    // A lot with at least one recorded auction step is marked Finished; a lot with
                    // an empty AuctionSteps array keeps its default.
                    if (arr.Count > 0)
                    {
                        foreach (var m in e[iter]["Lots"][iter2]["AuctionSteps"].AsArray)
                        {
                            Organizer67AuctionStep tempAuction = new Organizer67AuctionStep();
                            tempAuction.AuctionStepId = e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["AuctionStepId"].AsInt;
                            // The three id fields are checked in order and each non-null one
                            // overwrites ApplicantId and ApplicantType, so when more than one is
                            // set, ApplicantIndividFirmId wins.
                            if (e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["ApplicantId"].Value != "null")
                            {
                                tempAuction.ApplicantId = e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["ApplicantId"].AsInt;
                                tempAuction.ApplicantType = (int)ApplicantType.Applicant;
                            }
                            if (e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["ApplicantIndividId"].Value != "null")
                            {
                                tempAuction.ApplicantId = e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["ApplicantIndividId"].AsInt;
                                tempAuction.ApplicantType = (int)ApplicantType.ApplicantIndivid;
                            }
                            if (e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["ApplicantIndividFirmId"].Value != "null")
                            {
                                tempAuction.ApplicantId = e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["ApplicantIndividFirmId"].AsInt;
                                tempAuction.ApplicantType = (int)ApplicantType.ApplicantIndividFirm;
                            }
                            tempAuction.Price = (decimal)e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["Price"].AsDouble;
                            tempAuction.StartPrice = (decimal)e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["StartPrice"].AsDouble;
                            tempAuction.StepNum = e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["StepNum"].AsInt;
                            tempAuction.StepPerc = (decimal)e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["StepPerc"].AsDouble;
                            tempAuction.StepPrice = (decimal)e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["StepPrice"].AsDouble;
                            tempAuction.Time = DateTime.Parse(e[iter]["Lots"][iter2]["AuctionSteps"][iter4]["Time"].Value);
                            tempB.AuctionSteps.Add(tempAuction);
                            iter4++;
                        }
                        tempB.Finished = true;
                    }
                    temp.Buildings.Add(tempB);
                    iter2++;
                }
                organizers.Add(temp);
                iter++;
            }
            // StartSync runs before loaded is set, so the local database is updated before Update
            // builds the items.
            StartSync(organizers);
            finishedLots = organizers.Where(z => z.Buildings.Any(x => x.Finished == true)).ToList();
            loaded = true;
        }
    }

    /// <summary>
    /// Resizes the AuctionInfo and Button children of each item to percentages of the canvas width,
    /// matching by object name so other children keep their size. Called for each new item and
    /// again whenever the canvas ratio changes.
    /// </summary>
    private void stretchItems(GameObject[] items)
    {
        foreach (GameObject item in items)
        {
            RectTransform[] panels = item.GetComponentsInChildren<RectTransform>();
            float appRes = this.canvas.GetComponent<RectTransform>().rect.width;
            foreach (RectTransform panel in panels)
            {
                if (panel.name == "AuctionInfo")
                {
                    // Layout in percent of canvas width: the info panel is 73% wide starting at
                    // 2%, and the button is 24% wide starting at 76%. On a 1000-wide canvas, the
                    // info spans 20 to 750 and the button spans 760 to 1000.
                    var width = appRes / 100 * 73;
                    panel.sizeDelta = new Vector2(width, panel.rect.height);
                    // localPosition is a centre, so the left edge (2% of the width) is shifted by
                    // the canvas's own x offset minus half its width, then half the panel width is
                    // added.
                    panel.localPosition = new Vector2(appRes / 100 * 2 + (this.canvas.GetComponent<RectTransform>().localPosition.x - appRes / 2) +
                                width / 2, panel.localPosition.y);
                }
                if (panel.name == "Button")
                {
                    var width = appRes / 100 * 24;
                    panel.sizeDelta = new Vector2(width, panel.rect.height);
                    panel.localPosition = new Vector2(appRes / 100 * 76 + (this.canvas.GetComponent<RectTransform>().localPosition.x - appRes / 2 + width / 2), panel.localPosition.y);
                }
            }
        }
    }

    /// <summary>
    /// Passes the downloaded organisers to CreateDB, then checks every stored AuctionTemp step
    /// against the fresh lots and applicants. Building ids whose temporary steps must go are
    /// collected without duplicates and deleted together at the end.
    /// </summary>
    private void StartSync(List<Organizer67> organizers)
    {

        DataService dbService = new DataService(MainMenuManager.dbName);
        dbService.CreateDB(organizers);

        var allTempAuctions = dbService.GetAllAuctionTemp();

        List<Building> allBuildings = organizers.SelectMany(z => z.Buildings).ToList();
        List<Organizer67Applicant> allApplicants = allBuildings.SelectMany(z => z.Applicants).ToList();
        ICollection<int> listToDelete = new List<int>();

        //Correcting lots        
        foreach (var step in allTempAuctions)
        {
            // A step's lot is marked when the lot is gone from the server, or when the first
            // stored step for it has a StartPrice different from the server Price. Example: a
            // stored StartPrice of 1000 against a server Price of 1200 puts that BuildingId on the
            // list.
            if (allBuildings.Any(z => z.BuildingId == step.BuildingId))
            {
                // SingleOrDefault expects at most one downloaded lot per BuildingId.
                if (allBuildings.Where(z => z.BuildingId == step.BuildingId).SingleOrDefault() != null
                    && allTempAuctions.Where(z => z.BuildingId == step.BuildingId).FirstOrDefault() != null)
                {
                    if (allTempAuctions.Where(z => z.BuildingId == step.BuildingId).FirstOrDefault().StartPrice !=
                       allBuildings.Where(z => z.BuildingId == step.BuildingId).SingleOrDefault().Price)
                    {
                        if (!listToDelete.Contains(step.BuildingId))
                            listToDelete.Add(step.BuildingId);

                    }
                }
            }
            else
            {
                if (!listToDelete.Contains(step.BuildingId))
                    listToDelete.Add(step.BuildingId);
            }

            // A step that names an applicant also marks its lot when no downloaded applicant has
            // the same Id and type; steps with a null ApplicantId skip this check.
            if (step.ApplicantId != null)
            {
                ApplicantType type = (ApplicantType)step.ApplicantType;
                if (!allApplicants.Any(z => z.Id == (int)step.ApplicantId && z.ApplicantType == type))
                {
                    if (!listToDelete.Contains(step.BuildingId))
                        listToDelete.Add(step.BuildingId);
                }
            }
        }

        //Correcting applicants
        foreach (var applicant in allApplicants)
        {
            // Converts the enum to the int stored in AuctionTemp.ApplicantType; an unmatched value
            // leaves 0.
            int type = 0;
            switch (applicant.ApplicantType)
            {
                case ApplicantType.Applicant:
                    type = (int)ApplicantType.Applicant;                    
                    break;
                case ApplicantType.ApplicantIndivid:
                    type = (int)ApplicantType.ApplicantIndivid;
                    break;
                case ApplicantType.ApplicantIndividFirm:
                    type = (int)ApplicantType.ApplicantIndividFirm;
                    break;
            }

            // Lots holding any stored step by an applicant who is not allowed are marked.
            if (!applicant.Allowed)
            {
                List<AuctionTemp> stepsToDelete = allTempAuctions.Where(
                           z => z.ApplicantId == applicant.Id &&
                           z.ApplicantType == type).ToList();
                if (stepsToDelete != null && stepsToDelete.Count() > 0)
                    foreach (var step in stepsToDelete)
                    {
                        if (!listToDelete.Contains(step.BuildingId))
                            listToDelete.Add(step.BuildingId);
                    }
            }

            // Lots holding any stored step by an applicant who did not attend are marked the same
            // way.
            if (!applicant.Attended)
            {
                List<AuctionTemp> stepsToDelete = allTempAuctions.Where(
                            z => z.ApplicantId == applicant.Id &&
                            z.ApplicantType == type).ToList();
                if (stepsToDelete != null && stepsToDelete.Count() > 0)
                    foreach (var step in stepsToDelete)
                    {
                        if (!listToDelete.Contains(step.BuildingId))
                            listToDelete.Add(step.BuildingId);
                    }
            }

        }

        // Deletion runs only after all checks, so the lists read above stay unchanged while they
        // are being checked.
        foreach (var item in listToDelete)
        {
            dbService.DeleteAuctionTempByBuilding(item);
        }

    }

    /// <summary>
    /// Each frame it builds the list once after loading, returns to MainMenu on Escape, and
    /// restretches items when the canvas ratio changes.
    /// </summary>
    void Update()
    {
        if (loaded && !finished)
        {
            // Removes every object tagged Loader, including the one created in Start.
            GameObject[] loaders = GameObject.FindGameObjectsWithTag("Loader");
            foreach (GameObject l in loaders)
            {
                Destroy(l);
            }
            foreach (Organizer67 org in organizers)
            {
                // The GUID gives each item a unique name.
                Guid resultGUID = Guid.NewGuid();
                GameObject item = Instantiate(auctionSelect, new Vector3(0, 0, 0), Quaternion.identity);
                item.name = "SelAuction-" + resultGUID.ToString();
                item.transform.SetParent(this.canvas.transform, false);

                GameObject[] items = new GameObject[] { item };
                stretchItems(items);

                Button b = item.GetComponentInChildren<Button>();
                this.ButtonListener(b, org);

                //green - все обработано
                //yellow - в процессе
                //red - лотов нет
                if (org.Buildings != null && org.Buildings.Count() > 0)
                {
                    // Yellow when some but not all lots are Finished, green when all are; with
                    // lots but none Finished, the item keeps the prefab's colour and button text.
                    if (org.Buildings.Where(z => z.Finished == true).Count() > 0
                        && org.Buildings.Where(z => z.Finished == true).Count() < org.Buildings.Count)
                    {
                        item.GetComponent<Image>().color = Color.yellow;
                        b.GetComponentInChildren<Text>().text = "АУКЦИОН НЕ ЗАВЕРШЕН\nЗАВЕРШИТЬ АУКЦИОН >";
                        b.GetComponentInChildren<Text>().resizeTextForBestFit = true;
                    }
                    else if (org.Buildings.Where(z => z.Finished == true).Count() == org.Buildings.Count)
                    {
                        item.GetComponent<Image>().color = Color.green;
                        b.GetComponentInChildren<Text>().text = "АУКЦИОН ЗАВЕРШЕН\nПРОВЕСТИ ПОВТОРНО? >";
                        b.GetComponentInChildren<Text>().resizeTextForBestFit = true;
                    }
                }

                // With no lots the item turns red and its button is disabled, so ClickOrganizer
                // cannot be reached for that organiser.
                if (org.Buildings.Count == 0)
                {
                    item.GetComponent<Image>().color = Color.red;
                    b.GetComponentInChildren<Text>().text = "Нет загруженныx лотов";
                    b.interactable = false;
                    b.GetComponentInChildren<Text>().resizeTextForBestFit = true;
                }

                // temp is only used when a date exists; DateTime.Now just gives the ?? expression
                // a value.
                DateTime temp = org.AuctionDateTime ?? DateTime.Now;

                // Day and month are padded to two digits, so day 5 and month 3 become "05" and
                // "03". A Name of "null" is replaced by a placeholder.
                item.GetComponentInChildren<Text>().text = (org.Name != "null" ? org.Name : "Нет организатора") + " (дата аукциона: " +
                ((org.AuctionDateTime != null) ? (temp.Day < 10 ? "0" + temp.Day : temp.Day.ToString()) + "." +
                   ((temp.Month < 10 ? "0" + temp.Month : temp.Month.ToString()) + "." + temp.Year) : "нет даты") + ")";
            }
            // Setting finished stops rebuilding until UpdateDataClick clears it; the scrollbar is
            // reset to value 1 after filling.
            finished = true;
            scroll.value = 1;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene("MainMenu");
        }

        // The ratio is compared with the previous frame, so items are restretched only when the
        // window shape changes.
        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;
        float ratio = appWidth / appHeight;
        if (this.windowRatio != ratio)
        {
            var items = GameObject.FindGameObjectsWithTag("AuctionSelect");
            this.stretchItems(items);
        }
        this.windowRatio = ratio;
    }

    /// <summary>
    /// The closure captures a, so each button opens its own organiser.
    /// </summary>
    private void ButtonListener(Button b, Organizer67 a)
    {
        b.onClick.AddListener(() =>
        {
            this.ClickOrganizer(a);
        });
    }

    /// <summary>
    /// Clears the selected flag on every organiser, stores a in the static selectedOrg and loads
    /// the SelectLot scene.
    /// </summary>
    public void ClickOrganizer(Organizer67 a)
    {
        foreach (Organizer67 org in organizers)
        {
            org.selected = false;
        }
        selectedOrg = a;
        SceneManager.LoadScene("SelectLot");
    }

    /// <summary>
    /// Destroys the existing items and resets both flags, so Update does nothing until GetAuctions
    /// sets loaded again and then rebuilds the list. It always asks the server, without the token
    /// check in Start.
    /// </summary>
    public void UpdateDataClick()
    {
        var items = GameObject.FindGameObjectsWithTag("AuctionSelect");
        foreach (GameObject item in items)
        {
            Destroy(item);
        }
        GameObject clone = Instantiate(loader, new Vector3(0, 0, 0), Quaternion.identity);
        finished = false;
        loaded = false;
        StartCoroutine(GetAuctions());
    }
}
