/*
 * Shows a scrollable list of auction organizers and opens the lots scene for the one the user
 * clicks. Each row's colour and button text depend on how many of the organizer's lots have
 * recorded auction steps. Start either runs the GetAuctions coroutine, which fetches organizers
 * from the server and writes them to the local database, or reads them straight from that
 * database; both paths end by setting loaded. Update builds the rows once loaded is set, then sets
 * finished so later frames skip the rebuild. Rows are re-laid out to the canvas width whenever its
 * aspect ratio changes, and UpdateDataClick clears the rows and both flags to repeat the fetch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class HistoryAuctions : MonoBehaviour
{

    public GameObject loader;
    public GameObject auctionSelect;
    public GameObject canvas;
    public Scrollbar scroll;
	public GameObject mainCanvas;

    /// <summary>
    /// Static, so the chosen organizer is still held after ClickOrganizer changes scene.
    /// </summary>
    static public Organizer67 selectedOrg;

    /// <summary>
    /// Filled by GetAuctions or by the database branch of Start; Update reads it only after loaded
    /// is true.
    /// </summary>
    private List<Organizer67> organizers;

    /// <summary>
    /// loaded and finished work as a pair: a loader sets loaded once organizers is filled, Update
    /// builds rows while loaded &amp;&amp; !finished and then sets finished, and UpdateDataClick
    /// resets both.
    /// </summary>
    private bool loaded;
    private bool finished;
   
    /// <summary>
    /// Last seen canvas width/height ratio; starting at 0 makes the first Update see a change and
    /// stretch the rows.
    /// </summary>
    private float windowRatio = 0;

    private float appWidth;
    private float appHeight;



    /// <summary>
    /// Requests all organizers with their lots, applicants and steps as one JSON array, sending the
    /// headers from UserLogin.client(); with null post data WWW issues a GET.
    /// </summary>
    private IEnumerator GetAuctions()
    {
        Dictionary<string, string> headers = UserLogin.client();

        WWW www = new WWW(UserLogin.APP_PATH + "/api/Organizer67/GetOrganizer67", null, headers);

        yield return www;

        // On any request error the organizers come from the local database, as in Start.
        if (!string.IsNullOrEmpty(www.error))
        {
            print(www.text);
            print(www.error);
            organizers = new DataService(MainMenuManager.dbName).GetOrganizers();
            loaded = true;
        }

        else
        {
            // Each level is read by index with a counter advanced alongside its foreach, so
            // STATS_DATA[Or_iter] is the same node as Obj, and likewise for lots, applicants and
            // steps.
            JSONNode STATS_DATA = JSON.Parse(www.text);

            organizers = new List<Organizer67>();

            JSONArray propList = STATS_DATA.AsArray;

            int Or_iter = 0;
            foreach (JSONNode Obj in propList)
            {
                Organizer67 organizer = new Organizer67();
                organizer.Id = STATS_DATA[Or_iter]["Id"].AsInt;
                organizer.Name = STATS_DATA[Or_iter]["Name"].Value;
				
				// Parsed only when the JSON value is not the text "null"; otherwise
				// AuctionDateTime stays empty and Update shows the no-date text.
				if(STATS_DATA[Or_iter]["AuctionDateTime"].Value != "null")
                {
                    organizer.AuctionDateTime = DateTime.Parse(STATS_DATA[Or_iter]["AuctionDateTime"].Value);
                }

                organizer.selected = false;

                JSONArray LotList = STATS_DATA[Or_iter]["Lots"].AsArray;

                int La_iter = 0;
                foreach (JSONNode item in LotList)
                {
                    Building lot = new Building();
                    lot.BuildingId = STATS_DATA[Or_iter]["Lots"][La_iter]["LotId"].AsInt;
                    lot.LotNum = STATS_DATA[Or_iter]["Lots"][La_iter]["LotNum"].AsInt;
                    lot.Description = STATS_DATA[Or_iter]["Lots"][La_iter]["Description"].Value;
                    // Values arrive through AsDouble and are then cast to decimal, so they pass
                    // through double precision first.
                    lot.Price = (Decimal?)STATS_DATA[Or_iter]["Lots"][La_iter]["Price"].AsDouble;
                    lot.Space = (Decimal?)STATS_DATA[Or_iter]["Lots"][La_iter]["Space"].AsDouble;

                    #region Участники
                    JSONArray ApplicantList = STATS_DATA[Or_iter]["Lots"][La_iter]["Applicants"].AsArray;

                    int Ap_iter = 0;
                    foreach (JSONNode item2 in ApplicantList)
                    {
                        Organizer67Applicant appl = new Organizer67Applicant();
                        appl.Id = STATS_DATA[Or_iter]["Lots"][La_iter]["Applicants"][Ap_iter]["Id"].AsInt;
                        appl.ApplicantNumInLot = STATS_DATA[Or_iter]["Lots"][La_iter]["Applicants"][Ap_iter]["ApplicantNumInLot"].AsInt;
                        appl.Name = STATS_DATA[Or_iter]["Lots"][La_iter]["Applicants"][Ap_iter]["Name"].Value;
                        appl.Attended = STATS_DATA[Or_iter]["Lots"][La_iter]["Applicants"][Ap_iter]["Attended"].AsBool;
                        appl.Allowed = STATS_DATA[Or_iter]["Lots"][La_iter]["Applicants"][Ap_iter]["Allowed"].AsBool;

                        // Only the codes "0", "1" and "2" set a type; any other value leaves
                        // ApplicantType at its default.
                        if (STATS_DATA[Or_iter]["Lots"][La_iter]["Applicants"][Ap_iter]["ApplicantType"].Value == "0")
                        {
                            appl.ApplicantType = ApplicantType.Applicant;
                        }
                        if (STATS_DATA[Or_iter]["Lots"][La_iter]["Applicants"][Ap_iter]["ApplicantType"].Value == "1")
                        {
                            appl.ApplicantType = ApplicantType.ApplicantIndivid;
                        }
                        if (STATS_DATA[Or_iter]["Lots"][La_iter]["Applicants"][Ap_iter]["ApplicantType"].Value == "2")
                        {
                            appl.ApplicantType = ApplicantType.ApplicantIndividFirm;
                        }
                        lot.Applicants.Add(appl);
                        Ap_iter++;
                    }
                    #endregion
                    #region Шаги
                    JSONArray AuctionStepList = STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"].AsArray;

                    int As_iter = 0;
                    if (AuctionStepList.Count > 0)
                    {
                        foreach (JSONNode item2 in AuctionStepList)
                        {
                            Organizer67AuctionStep step = new Organizer67AuctionStep();
                            step.AuctionStepId = STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["AuctionStepId"].AsInt;

                            // The three id fields are checked in order, and each one not equal to
                            // "null" overwrites the previous, so if several are present the firm
                            // id and type win.
                            if (STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["ApplicantId"].Value != "null")
                            {
                                step.ApplicantId = STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["ApplicantId"].AsInt;
                                step.ApplicantType = (int)ApplicantType.Applicant;
                            }
                            if (STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["ApplicantIndividId"].Value != "null")
                            {
                                step.ApplicantId = STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["ApplicantIndividId"].AsInt;
                                step.ApplicantType = (int)ApplicantType.ApplicantIndivid;
                            }
                            if (STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["ApplicantIndividFirmId"].Value != "null")
                            {
                                step.ApplicantId = STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["ApplicantIndividFirmId"].AsInt;
                                step.ApplicantType = (int)ApplicantType.ApplicantIndividFirm;
                            }

                            step.Price = (decimal)STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["Price"].AsDouble;
                            step.StartPrice = (decimal)STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["StartPrice"].AsDouble;
                            step.StepNum = STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["StepNum"].AsInt;
                            step.StepPerc = (decimal)STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["StepPerc"].AsDouble;
                            step.StepPrice = (decimal)STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["StepPrice"].AsDouble;
                            // Time has no "null" check, so DateTime.Parse throws on a missing or
                            // malformed value and the coroutine stops before loaded is set.
                            step.Time = DateTime.Parse(STATS_DATA[Or_iter]["Lots"][La_iter]["AuctionSteps"][As_iter]["Time"].Value);

                            lot.AuctionSteps.Add(step);

                            As_iter++;
                        }

                        // A lot counts as finished exactly when it has at least one step; the row
                        // colours in Update depend on this flag.
                        lot.Finished = true;
                    }

                    #endregion

                    organizer.Buildings.Add(lot);

                    La_iter++;
                }

                organizers.Add(organizer);

                Or_iter++;
            }

            // The parsed list is written to the same local database that the offline branches read
            // with GetOrganizers.
            StartSync(organizers);

            // Set only after parsing and the database write, so Update never renders a partly
            // filled list.
            loaded = true;
        }
    }

    private void StartSync(List<Organizer67> organizers)
    {
        DataService ds = new DataService(MainMenuManager.dbName);
        ds.CreateDB(organizers);
    }


    void Start()
    {
		// Загрузчик
		GameObject loaderControl = Instantiate(loader, new Vector3(0, 0, 0), Quaternion.identity);
		loaderControl.transform.SetParent(mainCanvas.transform, false);
		// Если есть действующий токен авторизации, запрашиваем данные с сервера
		if(!String.IsNullOrEmpty(UserLogin.Token) && UserLogin.ExpirationDate > DateTime.Now.AddDays(1))
        {
            // Если авторизованы - получаем организаторов
            if (UserLogin.autorized)
            {
                StartCoroutine(GetAuctions());
            }
            // Если нет, грузим окно авторизации
            else
            {
                // In this branch loaded is never set, so no rows are built before the scene
                // changes.
                SceneManager.LoadScene("Login");
            }
		}
		// Иначе берём данные из локальной базы
		else
		{
			organizers = new DataService (MainMenuManager.dbName).GetOrganizers ();
			loaded = true;
			finished = false;
		}
    }

    void Update()
    {

        if(loaded && !finished)
        {
            // Removes every object tagged Loader before the rows are built.
            GameObject[] loaders = GameObject.FindGameObjectsWithTag("Loader");
            foreach (GameObject a in loaders) Destroy(a);

            // Organizers with no lots get no row at all.
            foreach(Organizer67 organizer in organizers)
            {
                // Если есть лоты
                if(organizer.Buildings.Count() > 0)
                {
                    // A new Guid gives each row object a unique name.
                    Guid guid = System.Guid.NewGuid();

                    GameObject auctionSel = Instantiate(auctionSelect, new Vector3(0, 0, 0), Quaternion.identity);
                    auctionSel.name = "SelAuction-" + guid;
                    auctionSel.transform.SetParent(canvas.transform, false);

                    GameObject[] arr = new GameObject[] { auctionSel };
                    // New rows are stretched at once, because the ratio check further down only
                    // reacts to size changes.
                    stretchItems(arr);

                    Button btn = auctionSel.GetComponentInChildren<Button>();
                    ButtonListener(btn, organizer);

                    if (organizer.Buildings != null && organizer.Buildings.Count() > 0)
                    {
                        // Some but not all lots finished gives yellow, all finished gives green,
                        // and none finished keeps the prefab colour with the not-held label; for
                        // example 2 of 3 finished is yellow.
                        if (organizer.Buildings.Where(z => z.Finished == true).Count() > 0
                            && organizer.Buildings.Where(z => z.Finished == true).Count() < organizer.Buildings.Count())
                        {
                            auctionSel.GetComponent<Image>().color = Color.yellow;
                            btn.GetComponentInChildren<Text>().text = "ПОСМОТРЕТЬ ИСТОРИЮ\nПРОВЕДЕНИЯ АУКЦИОНА >";
                            btn.GetComponentInChildren<Text>().resizeTextForBestFit = true;
                        }
                        else if (organizer.Buildings.Where(z => z.Finished == true).Count() == organizer.Buildings.Count())
                        {
                            auctionSel.GetComponent<Image>().color = Color.green;
                            btn.GetComponentInChildren<Text>().text = "ПОСМОТРЕТЬ ИСТОРИЮ\nПРОВЕДЕНИЯ АУКЦИОНА >";
                            btn.GetComponentInChildren<Text>().resizeTextForBestFit = true;
                        }
                        else
                        {
                            btn.GetComponentInChildren<Text>().text = "АУКЦИОН НЕ ПРОВЕДЕН ИЛИ НЕ СОСТОЯЛСЯ >";
                            btn.GetComponentInChildren<Text>().resizeTextForBestFit = true;
                        }
                    }

					// Если нет лотов
					if (organizer.Buildings.Count == 0) 
					{
						// red
                        auctionSel.GetComponent<Image>().color = Color.red;
                        btn.GetComponentInChildren<Text>().text = "НЕТ ЗАГРУЖЕННЫХ ЛОТОВ";
                        btn.interactable = false;
                        btn.GetComponentInChildren<Text>().resizeTextForBestFit = true;
					}

                    DateTime date = organizer.AuctionDateTime ?? DateTime.Now;
                    // Title is the name, or a placeholder when it is the text "null", plus the
                    // date as day.month.year with day and month padded to two digits (day 5, month
                    // 3 gives "05.03."), or a no-date text when AuctionDateTime is empty.
                    auctionSel.GetComponentInChildren<Text>().text = (organizer.Name != "null" ? organizer.Name : "Нет организатора")+ " (дата аукциона: "+ (organizer.AuctionDateTime.HasValue ? (date.Day < 10 ? "0"+date.Day : date.Day.ToString()) + "." + (date.Month < 10 ? "0" + date.Month : date.Month.ToString()) + "." +  date.Year : "нет даты") + ")";
                }
            }

            // Stops the rows from being rebuilt on later frames.
            finished = true;
            scroll.value = 1;
        }

		// Escape click
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			SceneManager.LoadScene("MainMenu");
		}

        // The canvas ratio is compared with the previous frame's; any change re-stretches every
        // object tagged AuctionSelect.
        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;

        float ratio = appWidth / appHeight;

        if (windowRatio != ratio)
        {
            GameObject[] arr = GameObject.FindGameObjectsWithTag("AuctionSelect");
            stretchItems(arr);
        }

        windowRatio = ratio;
    }

    /// <summary>
    /// Sizes the children named AuctionInfo and Button as percentages of the canvas width, measured
    /// from the canvas left edge (its x minus half its width), keeping heights and y. With width
    /// 1000, AuctionInfo becomes 730 wide starting 20 in (position edge+385), and Button 240 wide
    /// starting 770 in (position edge+890).
    /// </summary>
    void stretchItems(GameObject[] items)
    {
        foreach(GameObject result in items)
        {
            RectTransform[] rects = result.GetComponentsInChildren<RectTransform>();

            float screenWidth = canvas.GetComponent<RectTransform>().rect.width;

            foreach(RectTransform rect in rects)
            {

                if (rect.name == "AuctionInfo")
                {
                    float newWidth = (screenWidth / 100) * 73;
                    rect.sizeDelta = new Vector2(newWidth, rect.rect.height);

                    rect.localPosition = new Vector2((screenWidth / 100) * 2 + (canvas.GetComponent<RectTransform>().localPosition.x - screenWidth / 2) + newWidth / 2, rect.localPosition.y);
                }

                if (rect.name == "Button")
                {
                    float newWidth = (screenWidth / 100) * 24;
                    rect.sizeDelta = new Vector2(newWidth, rect.rect.height);

                    rect.localPosition = new Vector2((screenWidth / 100) * 77 + (canvas.GetComponent<RectTransform>().localPosition.x - screenWidth / 2 + newWidth / 2), rect.localPosition.y);
                }
            }
        }
    }

    /// <summary>
    /// The lambda captures this row's organizer, so each button passes its own organizer to
    /// ClickOrganizer.
    /// </summary>
    void ButtonListener(Button b, Organizer67 a)
    {
        b.onClick.AddListener(() => ClickOrganizer(a));
    }

    /// <summary>
    /// Clears every selected flag and stores the clicked organizer in the static field before
    /// LoadScene, so the value is in place when the scene changes.
    /// </summary>
    public void ClickOrganizer(Organizer67 a)
    {
        foreach(Organizer67 organizer in organizers)
        {
            organizer.selected = false;
        }

        selectedOrg = a;

        SceneManager.LoadScene("HistoryAuctionLots");
    }

    /// <summary>
    /// Destroys the rows, shows a loader and clears both flags before restarting GetAuctions, so
    /// Update waits for the new data instead of rebuilding from the old list.
    /// </summary>
    public void UpdateDataClick()
    {
        GameObject[] selectAuction = GameObject.FindGameObjectsWithTag("AuctionSelect");
        foreach (GameObject a in selectAuction) Destroy(a);

        Instantiate(loader, new Vector3(0, 0, 0), Quaternion.identity);

        finished = false;
        loaded = false;

        StartCoroutine(GetAuctions());
    }
}
