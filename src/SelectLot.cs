/*
 * Builds the lot list screen and routes the user into an auction. When the user is authorized it
 * loads the organizer chosen on the previous screen. Otherwise it gathers the locally stored
 * buildings into a new Organizer67, and when there is exactly one unfinished lot it skips the list
 * and moves on directly. Each building gets a panel colored by its status, and the panel's button
 * goes through ClickLot, a confirmation popup, and then ClickLotEnter or ClickLotEnter2. The
 * chosen id travels to later scenes through the static selectedLot, and Update rescales the panels
 * whenever the canvas aspect ratio changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System;
using SQLite4Unity3d;
using System.Linq;

public class SelectLot : MonoBehaviour {
    /// <summary>
    /// Static, so the id keeps its value after a scene load; Start's shortcut and ClickLot both set
    /// it before any scene change.
    /// </summary>
    public static int selectedLot;

    public GameObject selectLotPanel;
    public GameObject canvas;
    public Scrollbar scroll;

    public GameObject mainCanvas;
    public GameObject popUpReplay;
    public GameObject popUpSavedTempLoad;

    /// <summary>
    /// Holds the buildings that Start lists; it is filled once per scene start.
    /// </summary>
    Organizer67 organizer;

    /// <summary>
    /// Starts at 0, so the first Update always sees a ratio change and stretches every tagged item
    /// once.
    /// </summary>
    private float windowRatio = 0;
    private float appWidth = 0;
    private float appHeight = 0;

    void Start () {
        if (UserLogin.autorized) {
            if (SelectAuctionManager.selectedOrg == null) {
                SceneManager.LoadScene("SelectAuction");
                return;
            }
        }

        // In authorized mode one organizer is read by the selected id; otherwise all buildings
        // from the local database go into a fresh Organizer67.
        if (UserLogin.autorized) {
            organizer = new DataService(MainMenuManager.dbName).GetOrganizer(SelectAuctionManager.selectedOrg.Id);
        } else {
            organizer = new Organizer67();
            organizer.Buildings = new DataService(MainMenuManager.dbName).GetBuildingsAI();
            // The shortcut applies only when there is exactly one building and it is unfinished.
            // With two or more applicants it opens the auction, first offering to resume or
            // discard a saved run. With fewer applicants it passes the id to EnterSelectLot and
            // opens applicant entry. A single finished building falls through to the normal list.
            if (organizer.Buildings.Count() == 1) {
                if (organizer.Buildings.Where(z => z.Finished == false).Count() == 1) {
                    selectedLot = organizer.Buildings.Single().BuildingId;

                    if (organizer.Buildings.Single().Applicants.Count() > 1) {
                        bool savedTempExist = new DataService(MainMenuManager.dbName).IsAuctionTempExist(selectedLot);
                        if (savedTempExist) {
                            GameObject popUp = GameObject.Instantiate(popUpSavedTempLoad, new Vector3(0, 0, 0), Quaternion.identity);
                            popUp.transform.SetParent(mainCanvas.transform, false);
                            Button[] buttons = popUp.GetComponentsInChildren<Button>();
                            foreach (Button b in buttons) {
                                // Buttons are matched by GameObject name, so the prefab must use
                                // exactly these names. Cancel discards the saved run and Ok keeps
                                // it. The lambdas read the static selectedLot at click time.
                                if (b.name == "Cancel") {
                                    b.onClick.AddListener(() => ClickLotEnter2(selectedLot, true));
                                } else if (b.name == "Ok") {
                                    b.onClick.AddListener(() => ClickLotEnter2(selectedLot));
                                }
                            }
                        } else {
                            SceneManager.LoadScene("Auction");
                        }
                    } else {
                        EnterSelectLot.selectedLot = selectedLot;
                        SceneManager.LoadScene("EnterApplicants");
                    }
                }
            }
        }

        // Panels are created in ascending LotNum order and sized right away against the list
        // canvas width.
        foreach (Building building in organizer.Buildings.OrderBy(z => z.LotNum)) {
            GameObject panelObject = GameObject.Instantiate(selectLotPanel, new Vector3(0, 0, 0), Quaternion.identity);
            panelObject.transform.SetParent(canvas.transform, false);
            stretchItems(new GameObject[] { panelObject });

            Text[] info = panelObject.GetComponentsInChildren<Text>();
            // Text children are filled by position, so the prefab's child order decides which Text
            // gets the lot number label and which gets the description.
            int c = 0;
            foreach (Text i in info) {
                if (c == 0) {
                    i.text = "ЛОТ №" + building.LotNum;
                } else if (c == 1) {
                    i.text = building.Description;
                }

                c++;
            }

            // The status checks run in sequence, and later ones overwrite the color and caption. A
            // saved unfinished run (yellow) overrides finished (green). An applicant count of 0
            // (red) or 1 (green) overrides both and also disables the button. Example: a finished
            // lot with one applicant ends green, with the one-applicant caption and a disabled
            // button.
            bool savedTempExist = new DataService(MainMenuManager.dbName).IsAuctionTempExist(building.BuildingId);
            if (building.Finished) {
                panelObject.GetComponent<Image>().color = Color.green;
                panelObject.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "АУКЦИОН ПО ЛОТУ ЗАВЕРШЕН";
                panelObject.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
            }
            if (savedTempExist) {
                panelObject.GetComponent<Image>().color = Color.yellow;
                panelObject.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "АУКЦИОН ПО ЛОТУ НЕ ЗАВЕРШЕН";
                panelObject.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
            }
            if (building.Applicants.Count == 0) {
                panelObject.GetComponent<Image>().color = Color.red;
                panelObject.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "НЕТ НИ ОДНОГО ПРЕТЕНДЕНТА НА ЛОТ";
                panelObject.GetComponentInChildren<Button>().interactable = false;
                panelObject.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
            } else if (building.Applicants.Count == 1) {
                panelObject.GetComponent<Image>().color = Color.green;
                panelObject.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "1 ПРЕТЕНДЕНТ НА ЛОТ, АУКЦИОН НЕ СОСТОЯЛСЯ";
                panelObject.GetComponentInChildren<Button>().interactable = false;
                panelObject.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
            }
            // Wires this panel's button to ClickLot with its own building.
            ButtonListener(panelObject.GetComponentInChildren<Button>(), building);
        }
        // With the usual bottom-to-top direction, a value of 1 puts the scrollbar at the top, so
        // the list opens at the first lot.
        scroll.value = 1f;
    }

    void ButtonListener (Button b, Building a) {
        b.onClick.AddListener(() => ClickLot(a));
    }

    /// <summary>
    /// Stores the id, then chooses by state. A finished lot with no saved run asks for confirmation
    /// through popUpReplay, and only its Ok button gets a listener. A saved run offers resume (Ok)
    /// or discard (Cancel). Any other lot is entered at once.
    /// </summary>
    public void ClickLot (Building a) {
        selectedLot = a.BuildingId;
        bool savedTempExist = new DataService(MainMenuManager.dbName).IsAuctionTempExist(a.BuildingId);
        if (a.Finished && !savedTempExist) {
            GameObject popUp = GameObject.Instantiate(popUpReplay, new Vector3(0, 0, 0), Quaternion.identity);
            popUp.transform.SetParent(mainCanvas.transform, false);
            Button[] buttons = popUp.GetComponentsInChildren<Button>();
            foreach (Button b in buttons) {
                if (b.name == "Ok") {
                    b.onClick.AddListener(() => ClickLotEnter());
                }
            }
        } else if (savedTempExist) {
            GameObject popUp = GameObject.Instantiate(popUpSavedTempLoad, new Vector3(0, 0, 0), Quaternion.identity);
            popUp.transform.SetParent(mainCanvas.transform, false);
            Button[] buttons = popUp.GetComponentsInChildren<Button>();
            foreach (Button b in buttons) {
                if (b.name == "Cancel") {
                    b.onClick.AddListener(() => ClickLotEnter2(a.BuildingId, true));
                } else if (b.name == "Ok") {
                    b.onClick.AddListener(() => ClickLotEnter2(a.BuildingId, false));
                }
            }
        } else {
            ClickLotEnter();
        }
    }

    /// <summary>
    /// Starts the selected lot fresh: authorized users choose applicants first, while others go
    /// straight to the auction scene.
    /// </summary>
    public void ClickLotEnter () {
        if (UserLogin.autorized) {
            SceneManager.LoadScene("SelectApplicants");
        } else {
            SceneManager.LoadScene("Auction");
        }
    }

    /// <summary>
    /// When deleteTemp is true, the saved run for the building is removed and the lot starts fresh,
    /// as in ClickLotEnter. When it is false, the auction scene loads with the saved run kept, in
    /// both modes.
    /// </summary>
    public void ClickLotEnter2 (int buildingId, bool deleteTemp = false) {
        if (deleteTemp) {
            new DataService(MainMenuManager.dbName).DeleteAuctionTempByBuilding(buildingId);
            if (UserLogin.autorized) {
                SceneManager.LoadScene("SelectApplicants");
            } else {
                SceneManager.LoadScene("Auction");
            }
        } else {
            SceneManager.LoadScene("Auction");
        }
    }

    void Update () {
        // Escape leaves by the same routes as GoBackClick.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (UserLogin.autorized) {
                SceneManager.LoadScene("SelectAuction");
            } else {
                SceneManager.LoadScene("EnterSelectLot");
            }
        }

        // The main canvas is measured every frame, but the Stretched items are resized only when
        // width/height changes. For example, 1920x1080 gives about 1.778, and turning to 1080x1920
        // gives 0.5625, which triggers one pass.
        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;
        float currentRatio = appWidth / appHeight;
        if (windowRatio != currentRatio) {
            GameObject[] items = GameObject.FindGameObjectsWithTag("Stretched");
            stretchItems(items);
        }
        windowRatio = currentRatio;
    }

    /// <summary>
    /// Sizes children by name as percentages of the list canvas width, keeping their heights:
    /// Button gets 24% placed at the right, LotNumText 10% near the left, and LotInfoText 61% with
    /// width only. Example with a width of 1000: Button is 240 wide at x offset 500-120=+380, and
    /// LotNumText is 100 wide at -500+66.7≈-433.
    /// </summary>
    void stretchItems (GameObject[] items) {
        foreach (GameObject i in items) {
            RectTransform[] items2 = i.GetComponentsInChildren<RectTransform>();
            float areaWidth = canvas.GetComponent<RectTransform>().rect.width;
            foreach (RectTransform j in items2) {
                if (j.name == "Button") {
                    float width = areaWidth / 100 * 24;
                    j.sizeDelta = new Vector2(width, j.rect.height);
                    j.localPosition = new Vector2(canvas.GetComponent<RectTransform>().localPosition.x + (areaWidth / 2) - (width / 2), j.localPosition.y);
                }
                if (j.name == "LotNumText") {
                    float width = (areaWidth / 100) * 10;
                    j.sizeDelta = new Vector2(width, j.rect.height);
                    j.localPosition = new Vector2(canvas.GetComponent<RectTransform>().localPosition.x - (areaWidth / 2) + (width / 1.5f), j.localPosition.y);
                }
                if (j.name == "LotInfoText") {
                    float width = (areaWidth / 100) * 61;
                    j.sizeDelta = new Vector2(width, j.rect.height);
                }
            }
        }
    }

    /// <summary>
    /// Back button: authorized users return to auction selection, others to the EnterSelectLot
    /// scene.
    /// </summary>
    public void GoBackClick () {
        if (UserLogin.autorized) {
            SceneManager.LoadScene("SelectAuction");
        } else {
            SceneManager.LoadScene("EnterSelectLot");
        }
    }
}
