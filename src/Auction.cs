/*
 * Runs one auction for a single selected lot as a Unity scene. It loads the lot and its
 * applicants, shows one button per applicant, and records each raised card as a step at the
 * current price. Awake picks the lot and any saved progress. Start computes the step amount and
 * replays saved steps. The click handlers then move the auction on: a click records a bid, ending
 * a step raises the price by one step amount, and cancelling rolls back the last recorded bid. The
 * step counter, the price fields and the static step list are mirrored into history panels and
 * saved every 30 seconds, so an interrupted auction can resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Docs.Common.NumToTxt;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Applicant buttons are not held in fields. They are found at run time by the "BtnApplicant" tag,
/// and a disabled button marks an applicant who raised a card in the current step.
/// </summary>
public class Auction : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. When logged in it is read from the database for the selected organizer.
    /// Otherwise it is a new object whose buildings come from GetBuildingsAI.
    /// </summary>
    private Organizer67 organizer;
    public Text LotDescrText;
    public Text StepText;
    public Text StartPriceText;
    public Text StepPercText;
    public Text EndPriceText;
    public Text StartPriceToText;
    public Text StepPercToText;
    public Text EndPriceToText;
    public Text AuctionistText;
    public Button Applicant;
    public Button CancelStepBtn;
    public Button EndStep;
    public GameObject canvas;
    public GameObject historyCanvas;
    public GameObject historyStepPanel;
    public Scrollbar scroll;
    public GameObject CancelPopup;
    public GameObject QuitPopup;
    public GameObject loader;
    public GameObject mainCanvas;

    /// <summary>
    /// Number of the step in progress. It starts at 1, rises by one in EndStepClick, and is rolled
    /// back by CancelStep or restored from a save.
    /// </summary>
    private int step;
    /// <summary>
    /// Taken from the lot's price, or 0 when the lot has none. Later code never changes it.
    /// </summary>
    private decimal startPrice;
    /// <summary>
    /// Step size as a percentage of the start price, taken from Settings.StepRate.
    /// </summary>
    private decimal stepPercFromPrice;
    /// <summary>
    /// Amount added to the price at each step, rounded to two decimals.
    /// </summary>
    private decimal stepFromPrice;
    /// <summary>
    /// Price offered in the current step, which is the price a bidder accepts by clicking.
    /// </summary>
    private decimal endPrice;


    /// <summary>
    /// Template whose %Name%, %StartPrice%, %StepPrice% and %EndPrice% placeholders are filled in
    /// Update. Update writes the result to the Text and never back here, so the placeholders are
    /// still present on every frame.
    /// </summary>
    private string auctionistText = "Аукцион %Name% по лоту начался.\nНачальная цена договора составляет %StartPrice%\nШаг аукциона составляет %StepPrice%\nЦена договора с учетом повышения составляет %EndPrice%\nУчастникам, желающим заключить договор, по объявленной цене предлагается поднять карточки.\nОрганизатор торгов в течение двух рабочих дней с даты подписания протокола передает на подписание договор победителю."
        ;
    /// <summary>
    /// Aspect ratio seen on the previous frame. It starts at 0, so the first Update always
    /// restretches the history panels.
    /// </summary>
    private float windowRatio;
    private float appWidth;
    private float appHeight;

    /// <summary>
    /// Applicants who get buttons: when logged in only admitted and present ones, otherwise every
    /// applicant of the lot.
    /// </summary>
    private List<Organizer67Applicant> applicants;

    private DataService ds;

    private Building lot;

    public static bool allLotsFinished;

    /// <summary>
    /// Recreated in Awake on each scene load, so it holds only this lot's steps. Entries are
    /// appended in click order, and several can share a StepNum when more than one applicant raises
    /// a card in the same step.
    /// </summary>
    public static List<AuctionStep> auctionSteps;

    /// <summary>
    /// Rows saved by an earlier session for this lot. It stays null when no lot was found.
    /// </summary>
    private IEnumerable<AuctionTemp> auctionTemp;

    private void Awake()
    {
        // StartCoroutine runs Loader up to its first yield, so the loading overlay is created
        // before the database reads below.
        StartCoroutine(Loader());
        if(UserLogin.autorized)
        {
            organizer = (new DataService(MainMenuManager.dbName)).GetOrganizer(SelectAuctionManager.selectedOrg.Id);
        }
        else
        {
            organizer = new Organizer67();
            organizer.Buildings = (new DataService(MainMenuManager.dbName)).GetBuildingsAI();
        }
        // A missing lot leaves lot null, and Start skips the setup.
        if (organizer != null && SelectLot.selectedLot != 0 && organizer.Buildings.Any(z => z.BuildingId == SelectLot.selectedLot))
        {
            // SingleOrDefault throws if two buildings share the selected id.
            lot = organizer.Buildings.Where(z => z.BuildingId == SelectLot.selectedLot).SingleOrDefault();
            // The logged-in case keeps only admitted and present applicants; the other case keeps
            // them all.
            if (UserLogin.autorized)
            {
                applicants = lot.Applicants.Where(z => z.Allowed == true && z.Attended == true).ToList();

            }
            else
            {
                applicants = lot.Applicants.ToList();
            }
            // Saved progress for the lot, which Start replays if present.
            auctionTemp = (new DataService(MainMenuManager.dbName)).GetAuctionTemp(lot.BuildingId);
        }
        // Reset even when no lot was found, so steps from an earlier auction never leak into this
        // one.
        auctionSteps = new List<AuctionStep>();
        ds = new DataService(MainMenuManager.dbName);
    }

    // Start is called before the first frame update
    void Start()
    {
        if(lot != null)
        {
            // With exactly one admitted and present applicant no bidding happens. LoadScene takes
            // effect only later, so the rest of Start still runs this frame.
            if (applicants.Where(z => z.Allowed == true && z.Attended == true).Count() == 1)
            {
                SceneManager.LoadScene("FinalScene");
            }
            LotDescrText.text = "Лот №" + lot.LotNum + ". " + lot.Description;
            step = 1;
            // The step rate is re-read from settings here; a resumed save below overrides it.
            stepPercFromPrice = Settings.StepRate;
            startPrice = lot.Price == null ? 0 : (decimal)lot.Price;   //получаем начальную цену из объекта в БД

            // Buttons are created in lot-number order, each by its own coroutine.
            foreach (var a in applicants.OrderBy(z => z.ApplicantNumInLot))
            {
                StartCoroutine(AddButtons(a));
            }

            //рассчитываем цены шагов
            StartPriceText.text = Math.Round(startPrice, 2).ToString();
            stepFromPrice = Math.Round((startPrice / 100) * stepPercFromPrice, 2); //cчитаем сумму шага
            endPrice = Math.Round((startPrice + stepFromPrice), 2); //считаем сумму шага с начальной ценой

            // Resume path. Rows without CurrentData are replayed in StepNum order to rebuild the
            // history panels and the step list.
            if (auctionTemp != null && auctionTemp.Count() > 0)
            {
                foreach (AuctionTemp item in auctionTemp.OrderBy(z => z.StepNum))
                {
                    if (!item.CurrentData)
                    {
                        LoadStep(item);
                    }
                }

                // Single throws unless exactly one current row was saved. That row overrides the
                // values just computed, so the price, step number and step size continue from
                // where the session stopped.
                var currentStep = auctionTemp.Where(z => z.CurrentData == true).Single();

                endPrice = currentStep.Price;
                step = currentStep.StepNum;
                stepPercFromPrice = currentStep.StepPerc;
                stepFromPrice = currentStep.StepPrice;
            }
            // Autosave starts only when a lot exists, because saving uses lot.BuildingId.
            StartCoroutine(AutoSave());
        }
        // The end-step button stays disabled, hidden and grey until someone raises a card.
        EndStep.enabled = false;
        EndStep.GetComponent<Image>().enabled = false;
        EndStep.GetComponentInChildren<Text>().color = Color.gray;
    }

    /// <summary>
    /// Builds one applicant button under canvas and wires its click. The zero-second wait defers
    /// the work past the current frame.
    /// </summary>
    IEnumerator AddButtons(Organizer67Applicant b)
    {
        yield return new WaitForSeconds(0f);
        Button btn = Instantiate(Applicant, new Vector3(0, 0, 0), Quaternion.identity);
        btn.transform.SetParent(canvas.transform, false);
        // The "<type>-<id>" name is how CancelStep finds the button to re-enable.
        btn.name = b.ApplicantType + "-" + b.Id;
        Text[] texts = btn.GetComponentsInChildren<Text>();
        foreach (var c in texts)
        {
            if (c.name == "Num")
            {
                c.text = b.ApplicantNumInLot.ToString();
            }
            else if (c.name == "BtnApplicantText")
            {
                c.text = b.Name;
            }
        }
        AddListener(btn, b);
        // Loader objects are removed when the button for the list's last applicant is built. That
        // is not necessarily the last button created, because creation follows lot-number order.
        if (b == applicants.LastOrDefault())
        {
            GameObject[] objs = GameObject.FindGameObjectsWithTag("Loader");
            foreach (var obj in objs)
            {
                Destroy(obj);
            }
        }

    }


    /// <summary>
    /// Shows the loading overlay over mainCanvas. AddButtons later destroys every object tagged
    /// "Loader".
    /// </summary>
    IEnumerator Loader()
    {
        GameObject _load = Instantiate(loader, new Vector3(0, 0, 0), Quaternion.identity);
        _load.transform.SetParent(mainCanvas.transform, false);
        
        // Yielding a non-null object only resumes the coroutine on the next frame, and nothing
        // follows it.
        yield return _load;

        

    }

    // Update is called once per frame
    void Update()
    {
        // Every label is rebuilt each frame from the fields, so the handlers only change fields
        // and never touch these texts.
        StepText.text = step.ToString();
        StepPercText.text = stepPercFromPrice.ToString() + "%(" + stepFromPrice.ToString() + ")";
        EndPriceText.text = endPrice.ToString();
        // Amounts are spelled out in Russian words through RuDateAndMoneyConverter, next to the
        // numeric labels.
        StartPriceToText.text = RuDateAndMoneyConverter.CurrencyToTxt((double)startPrice, true);
        StepPercToText.text = RuDateAndMoneyConverter.CurrencyToTxt((double)stepFromPrice, true);
        EndPriceToText.text = RuDateAndMoneyConverter.CurrencyToTxt((double)endPrice, true);
        // Each Replace works on the fresh template result, so the order of the four replacements
        // does not matter. lot?.Description leaves %Name% empty when no lot was found.
        AuctionistText.text = auctionistText.Replace("%Name%", lot?.Description);
        AuctionistText.text = AuctionistText.text.Replace("%StartPrice%", RuDateAndMoneyConverter.CurrencyToTxtFull((double)startPrice, true));
        AuctionistText.text = AuctionistText.text.Replace("%StepPrice%", RuDateAndMoneyConverter.CurrencyToTxtFull((double)stepFromPrice, true));
        AuctionistText.text = AuctionistText.text.Replace("%EndPrice%", RuDateAndMoneyConverter.CurrencyToTxtFull((double)endPrice, true));

        // Escape leaves without saving, so only the last autosave remains.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene("MainMenu");
        }

        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;
        float windowRatioTemp = appWidth / appHeight;
        // The panels are laid out in fractions of the history width, so they are restretched only
        // when the aspect ratio changes.
        if (windowRatio != windowRatioTemp)
        {
            GameObject[] objs = GameObject.FindGameObjectsWithTag("HistorySmallPanel");
            stretchItems(objs);
        }
        windowRatio = windowRatioTemp;

    }



    /// <summary>
    /// Updates the end-step caption from the number of applicants who raised a card in this step.
    /// It runs at the fixed physics rate, not once per frame.
    /// </summary>
    private void FixedUpdate()
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("BtnApplicant");
        ICollection<Button> buttons = new List<Button>();
        if (objs != null && objs.Count() > 0)
        {
            foreach (var obj in objs)
            {
                var button = obj.GetComponent<Button>();
                if (button.enabled == false)
                {
                    buttons.Add(button);
                }
            }
            // Exactly one bidder means ending the step ends the auction, which matches the check
            // in EndStepClick.
            if (buttons.Count() == 1)
            {
                EndStep.GetComponentInChildren<Text>().text = "Завершить шаг и закончить аукцион";
            }
            else
            {
                EndStep.GetComponentInChildren<Text>().text = "Завершить шаг и перейти к следующему";
            }
        }

    }


    void AddListener(Button b, Organizer67Applicant a)
    {
        // The lambda captures both the button and the applicant, so each button reports its own
        // applicant.
        b.onClick.AddListener(() => {
            Organizer67ApplicantClick(b, a);
        });
    }
    /// <summary>
    /// Records a bid by this applicant at the current price and marks the button. The bid is saved
    /// to the step list first, so a later cancel can find it.
    /// </summary>
    public void Organizer67ApplicantClick(Button b, Organizer67Applicant a)
    {
        AddStep(a);
        var images = b.GetComponentsInChildren<Image>();
        foreach (var image in images)
        {
            if (image.name == "NumImg")
            {
                image.color = Color.green;
            }
        }

        // Disabling the button blocks a second bid in the same step. It also marks the applicant
        // as a bidder for FixedUpdate, EndStepClick and CancelStep.
        b.enabled = false;
        EndStep.enabled = true;
        EndStep.GetComponent<Image>().enabled = true;
        // The end-step button is enabled and shown with green text once any card is raised.
        EndStep.GetComponentInChildren<Text>().color = new Color32(59, 142, 50, 255);
    }


    /// <summary>
    /// Closes the current step: advances the step number, raises the price and re-opens every
    /// applicant button. If only one applicant raised a card, the auction ends instead.
    /// </summary>
    public void EndStepClick()
    {

        step = step + 1;
        // Example: 1,050,000 plus a 50,000 step gives 1,100,000.
        endPrice = endPrice + stepFromPrice;
        EndStep.enabled = false;
        EndStep.GetComponent<Image>().enabled = false;
        EndStep.GetComponentInChildren<Text>().color = Color.gray;
        GameObject[] objs = GameObject.FindGameObjectsWithTag("BtnApplicant");
        ICollection<Button> buttons = new List<Button>();
        if (objs != null && objs.Count() > 0)
        {
            foreach (var obj in objs)
            {
                var button = obj.GetComponent<Button>();
                // Disabled buttons are counted before they are re-enabled, so the count is the
                // number of bidders in the step just closed.
                if (button.enabled == false)
                {
                    buttons.Add(button);
                }
                button.enabled = true;
                var images = button.GetComponentsInChildren<Image>();
                foreach (var image in images)
                {
                    if (image.name == "NumImg")
                    {
                        image.color = Color.red;
                    }
                }
            }

            // With a single bidder the auction moves to the final scene. Step and price have
            // already been advanced, but the last recorded step keeps the winning price.
            if (buttons.Count() == 1)
            {
                // The latest step that has an applicant must exist for the scene change to happen.
                var lastStep = auctionSteps.OrderBy(z => z.StepNum).Where(z => z.ApplicantId != null).LastOrDefault();
                if (lastStep != null)
                {
                    ApplicantType applicantType = (ApplicantType)lastStep.ApplicantType;
                    var winner = applicants.Where(z => z.Id == lastStep.ApplicantId && z.ApplicantType == applicantType).SingleOrDefault();
                    NoApplicants(null, true);
                }
            }
        }


    }

    /// <summary>
    /// Destroys the given object when there is one, then loads the final scene.
    /// </summary>
    private void NoApplicants(GameObject go = null, bool SaveStep = true)
    {
        if (go != null)
        {
            Destroy(go);
        }
        SceneManager.LoadScene("FinalScene");

    }
    /// <summary>
    /// Opens the cancel confirmation. The latest step only decides the wording: with no steps
    /// recorded, the popup offers to cancel the whole auction instead.
    /// </summary>
    public void CancelStepClick()
    {
        var lastStep = auctionSteps.OrderBy(z => z.StepNum).LastOrDefault();

        GameObject goPop = Instantiate(CancelPopup, new Vector3(0, 0, 0), Quaternion.identity);
        goPop.transform.SetParent(mainCanvas.transform, false);
        if (lastStep == null)
        {
            Text[] texts = goPop.GetComponentsInChildren<Text>();
            foreach (var text in texts)
            {
                if (text.name == "PopUpText")
                {
                    text.text = "Отменить аукцион и перейти к выбору лота?";
                }
            }
        }
        Button[] buttons = goPop.GetComponentsInChildren<Button>();

        foreach (var button in buttons)
        {
            if (button.name == "Ok")
            {
                // Only the "Ok" button is wired here, and it runs CancelStep with this popup so
                // the popup can be destroyed afterwards.
                button.onClick.AddListener(() =>
                {
                    CancelStep(goPop);
                });
            }
        }

    }
    /// <summary>
    /// Opens the quit popup. "OkDelete" discards the saved progress and "OkSave" saves it, and both
    /// then return to the main menu.
    /// </summary>
    public void QuitAuction()
    {
        GameObject goPop = Instantiate(QuitPopup, new Vector3(0, 0, 0), Quaternion.identity);
        goPop.transform.SetParent(mainCanvas.transform, false);

        Button[] buttons = goPop.GetComponentsInChildren<Button>();

        foreach (var button in buttons)
        {
            if (button.name == "OkDelete")
            {
                button.onClick.AddListener(() =>
                {
                    PopupTempButtons(true);
                });
            }
            if (button.name == "OkSave")
            {
                button.onClick.AddListener(() =>
                {
                    PopupTempButtons(false);
                });
            }
        }
    }

    /// <summary>
    /// Undoes the latest recorded bid: it removes the step, its history panel and the bidder's
    /// mark, and restores the values stored with that step. With nothing recorded it returns to the
    /// main menu.
    /// </summary>
    private void CancelStep(GameObject goPop)
    {
        var lastStep = auctionSteps.OrderBy(z => z.StepNum).LastOrDefault();
        if (lastStep != null)
        {
            // OrderBy is a stable sort, so among bids sharing a StepNum the one added last is
            // removed.
            auctionSteps.Remove(lastStep);
            GameObject[] objs = GameObject.FindGameObjectsWithTag("HistorySmallPanel");
            var lastSmall = objs.LastOrDefault();
            // Destroy is deferred to the end of the frame, so lastSmall's texts can still be read
            // below.
            Destroy(lastSmall);
            // The stored values are those in force at the click. Example: a bid in step 3 at
            // 1,100,000, followed by ending the step, is undone back to step 3 at 1,100,000.
            step = lastStep.StepNum;
            endPrice = lastStep.Price;
            stepPercFromPrice = lastStep.StepPerc;
            stepFromPrice = lastStep.StepPrice;

            GameObject[] objsApplicants = GameObject.FindGameObjectsWithTag("BtnApplicant");
            if (objsApplicants != null && objsApplicants.Count() > 0)
            {
                ICollection<Button> buttons = new List<Button>();
                foreach (var obj in objsApplicants)
                {
                    var button = obj.GetComponent<Button>();
                    if (button.enabled == false)
                    {
                        buttons.Add(button);
                    }
                }

                // Only a button that is still disabled, meaning its owner bid in the current step,
                // can be re-enabled. For a bid from an already closed step, every button is
                // already enabled.
                if (buttons.Count() > 0)
                {
                    string name = string.Empty;
                    var texts = lastSmall.GetComponentsInChildren<Text>();
                    foreach (var text in texts)
                    {
                        // AddStep and LoadStep rename the "ApplicantId" text to "<type>-<id>",
                        // the name of that applicant's button.
                        if (text.name.Contains("-"))
                        {
                            name = text.name;
                        }
                    }
                    foreach (var button in buttons)
                    {
                        if (button.name == name)
                        {
                            button.enabled = true;
                            var images = button.GetComponentsInChildren<Image>();
                            foreach (var image in images)
                            {
                                if (image.name == "NumImg")
                                {
                                    image.color = Color.red;
                                }
                            }
                        }
                    }
                }
                // Disabled buttons are recounted after the re-enable. When none remain, the
                // end-step button is disabled again.
                buttons = new List<Button>();
                foreach (var obj in objsApplicants)
                {
                    var button = obj.GetComponent<Button>();
                    if (button.enabled == false)
                    {
                        buttons.Add(button);
                    }
                }

                if (buttons.Count() == 0)
                {
                    EndStep.enabled = false;
                    EndStep.GetComponent<Image>().enabled = false;
                    EndStep.GetComponentInChildren<Text>().color = Color.gray;
                }

            }
        }
        else
        {
            SceneManager.LoadScene("MainMenu");
        }
        Destroy(goPop);
    }

    /// <summary>
    /// Records a bid at the current state and adds its history panel. Every caller in this class
    /// passes an applicant.
    /// </summary>
    private void AddStep(Organizer67Applicant applicant = null)
    {
        GameObject _load = Instantiate(loader, new Vector3(0, 0, 0), Quaternion.identity);
        _load.transform.SetParent(mainCanvas.transform, false);


        AuctionStep auctionStep = new AuctionStep();
        auctionStep.BuildingId = lot.BuildingId;
        auctionStep.ApplicantId = null;
        auctionStep.ApplicantType = null;
        if (applicant != null)
        {
            auctionStep.ApplicantId = applicant.Id;
            // Known applicant types are stored as their integer value. Any other type leaves
            // ApplicantType null.
            switch (applicant.ApplicantType)
            {
                case ApplicantType.Applicant:
                    auctionStep.ApplicantType = (int)ApplicantType.Applicant; break;
                case ApplicantType.ApplicantIndivid:
                    auctionStep.ApplicantType = (int)ApplicantType.ApplicantIndivid; break;
                case ApplicantType.ApplicantIndividFirm:
                    auctionStep.ApplicantType = (int)ApplicantType.ApplicantIndividFirm; break;
                default:
                    break;
            }

        }

        auctionStep.Time = DateTime.Now;
        // The price stored is the one offered in this step, which the applicant accepted.
        auctionStep.Price = endPrice;
        auctionStep.StepPerc = stepPercFromPrice;
        auctionStep.StepPrice = stepFromPrice;
        auctionStep.StartPrice = startPrice;
        auctionStep.StepNum = step;

        auctionSteps.Add(auctionStep);

        //Generate panel
        GameObject gen = Instantiate(historyStepPanel, new Vector3(0, 0, 0), Quaternion.identity);
        gen.transform.SetParent(historyCanvas.transform, false);
        GameObject[] objs = new GameObject[] { gen };
        stretchItems(objs);
        // Putting the panel first places the newest step at the top of the history.
        gen.transform.SetAsFirstSibling();
        var texts = gen.GetComponentsInChildren<Text>();
        foreach (var text in texts)
        {
            if (text.name == "StepNumText")
            {
                text.text = "ШАГ " + auctionStep.StepNum;
            }
            if (text.name == "StepTimeText")
            {
                text.text = auctionStep.Time.ToString();
            }
            if (text.name == "StepPercText")
            {
                text.text = "Шаг " + auctionStep.StepPerc + "%";
            }
            if (text.name == "StepPercPriceText")
            {
                text.text = auctionStep.StepPrice + " руб";
            }
            if (text.name == "EndPrice")
            {
                text.text = auctionStep.Price + " руб";
            }
            // The name line is filled only when the step has an applicant type, and is highlighted
            // in blue bold.
            if (text.name == "ApplicantName" && auctionStep.ApplicantType != null)
            {
                text.text = "№" + applicant.ApplicantNumInLot + " (" + applicant.Name + ")";
                text.color = new Color32(69, 145, 236, 255);
                text.fontStyle = FontStyle.Bold;

            }
            // The renamed text lets CancelStep match this panel to its applicant's button.
            if (text.name == "ApplicantId")
            {
                text.name = applicant.ApplicantType + "-" + applicant.Id;
            }
        }
        // Bids in the same step give several panels the same name.
        gen.name = "step-" + auctionStep.StepNum;
        // The scroll is set now and set again later by ScrollDown.
        scroll.value = 1;
        StartCoroutine(ScrollDown());
        Destroy(_load);
    }

    /// <summary>
    /// Rebuilds one saved step: a history panel laid out like those from AddStep, plus a matching
    /// entry in the step list.
    /// </summary>
    void LoadStep(AuctionTemp actionTempItem)
    {
        GameObject gen = Instantiate(historyStepPanel, new Vector3(0, 0, 0), Quaternion.identity);
        gen.transform.SetParent(historyCanvas.transform, false);
        GameObject[] objs = new GameObject[] { gen };
        stretchItems(objs);
        gen.transform.SetAsFirstSibling();
        var texts = gen.GetComponentsInChildren<Text>();
        foreach (var text in texts)
        {
            if (text.name == "StepNumText")
            {
                text.text = "ШАГ " + actionTempItem.StepNum;
            }
            if (text.name == "StepTimeText")
            {
                text.text = actionTempItem.Time.ToString();
            }
            if (text.name == "StepPercText")
            {
                text.text = "Шаг " + actionTempItem.StepPerc + "%";
            }
            if (text.name == "StepPercPriceText")
            {
                text.text = actionTempItem.StepPrice + " руб";
            }
            if (text.name == "EndPrice")
            {
                text.text = actionTempItem.Price + " руб";
            }
            
            if(actionTempItem.ApplicantId.HasValue)
            {
                ApplicantType applType = (ApplicantType)actionTempItem.ApplicantType;
                // The lot's full list is searched, so an applicant who bid and is no longer
                // admitted or present still has a name.
                var appl = lot.Applicants.Where(z => z.Id == actionTempItem.ApplicantId && z.ApplicantType == applType).SingleOrDefault();
                if (text.name == "ApplicantName")
                {
                    
                    
                    text.text = "№" + appl.ApplicantNumInLot + " (" + appl.Name + ")";
                    text.color = new Color32(69, 145, 236, 255);
                    text.fontStyle = FontStyle.Bold;

                }
            }
            if (text.name == "ApplicantId")
            {
                // A row with no applicant gives the name "-", which matches no button, so
                // cancelling it re-enables nothing.
                text.name = (ApplicantType?)actionTempItem.ApplicantType + "-" + actionTempItem.ApplicantId;
            }
        }
        gen.name = "step-" + actionTempItem.StepNum;


        // The step list gets the same values as the saved row, so later cancels and saves treat
        // resumed steps like new ones.
        AuctionStep auctionStep = new AuctionStep();
        auctionStep.BuildingId = lot.BuildingId;
        auctionStep.ApplicantId = actionTempItem.ApplicantId;
        auctionStep.ApplicantType = actionTempItem.ApplicantType;
        auctionStep.Time = actionTempItem.Time;
        auctionStep.Price = actionTempItem.Price;
        auctionStep.StepPerc = actionTempItem.StepPerc;
        auctionStep.StepPrice = actionTempItem.StepPrice;
        auctionStep.StartPrice = actionTempItem.StartPrice;
        auctionStep.StepNum = actionTempItem.StepNum;

        auctionSteps.Add(auctionStep);

        
        scroll.value = 1;
        StartCoroutine(ScrollDown());
    }

    /// <summary>
    /// Sizes and places each column of the given history panels as a share of the history canvas
    /// width. Each column's left edge sits at its offset from the canvas's left side. Example: at
    /// width 1000 with the canvas at x 0, StepNumText gets width 100 and x = 40 − 500 + 50 = −410,
    /// so it spans 4% to 14%. EndPriceText and EndPrice share the 32–57% column, and StepPercText
    /// and StepPercPriceText share the 57–75% column. Their y positions are kept, so each pair
    /// stays stacked.
    /// </summary>
    private void stretchItems(GameObject[] items)
    {

        foreach (var item in items)
        {
            var itemTexts = item.GetComponentsInChildren<RectTransform>();
            float width = historyCanvas.GetComponent<RectTransform>().rect.width;
            foreach (var itemText in itemTexts)
            {
                if (itemText.name == "StepNumText")
                {
                    float w = (width / 100) * 10;
                    itemText.sizeDelta = new Vector2(w, itemText.rect.height);
                    itemText.localPosition = new Vector2(((width / 100) * 4)
                        + ((historyCanvas.GetComponent<RectTransform>().localPosition.x - (width / 2)) + (w / 2))
                        , itemText.localPosition.y);

                }
                if (itemText.name == "StepTimeText")
                {
                    float w = (width / 100) * 18;
                    itemText.sizeDelta = new Vector2(w, itemText.rect.height);
                    itemText.localPosition = new Vector2(((width / 100) * 14)
                        + ((historyCanvas.GetComponent<RectTransform>().localPosition.x - (width / 2)) + (w / 2))
                        , itemText.localPosition.y);
                }
                if (itemText.name == "EndPriceText")
                {
                    float w = (width / 100) * 25;
                    itemText.sizeDelta = new Vector2(w, itemText.rect.height);
                    itemText.localPosition = new Vector2(((width / 100) * 32)
                        + ((historyCanvas.GetComponent<RectTransform>().localPosition.x - (width / 2)) + (w / 2))
                        , itemText.localPosition.y);
                }
                if (itemText.name == "EndPrice")
                {
                    float w = (width / 100) * 25;
                    itemText.sizeDelta = new Vector2(w, itemText.rect.height);
                    itemText.localPosition = new Vector2(((width / 100) * 32)
                        + ((historyCanvas.GetComponent<RectTransform>().localPosition.x - (width / 2)) + (w / 2))
                        , itemText.localPosition.y);
                }
                if (itemText.name == "StepPercText")
                {
                    float w = (width / 100) * 18;
                    itemText.sizeDelta = new Vector2(w, itemText.rect.height);
                    itemText.localPosition = new Vector2(((width / 100) * 57)
                        + ((historyCanvas.GetComponent<RectTransform>().localPosition.x - (width / 2)) + (w / 2))
                        , itemText.localPosition.y);
                }
                if (itemText.name == "StepPercPriceText")
                {
                    float w = (width / 100) * 18;
                    itemText.sizeDelta = new Vector2(w, itemText.rect.height);
                    itemText.localPosition = new Vector2(((width / 100) * 57)
                        + ((historyCanvas.GetComponent<RectTransform>().localPosition.x - (width / 2)) + (w / 2))
                        , itemText.localPosition.y);
                }
                if (itemText.name == "ApplicantName")
                {
                    float w = (width / 100) * 25;
                    itemText.sizeDelta = new Vector2(w, itemText.rect.height);
                    itemText.localPosition = new Vector2(((width / 100) * 75.5f)
                        + ((historyCanvas.GetComponent<RectTransform>().localPosition.x - (width / 2)) + (w / 2))
                        , itemText.localPosition.y);
                }
            }
        }
    }

    /// <summary>
    /// Sets the scroll value again after 0.1, 0.6 and 1.6 seconds, because content added in earlier
    /// frames can change the layout and move the scrollbar.
    /// </summary>
    IEnumerator ScrollDown()
    {
        yield return new WaitForSeconds(0.1f);
        scroll.value = 1;
        yield return new WaitForSeconds(0.5f);
        scroll.value = 1;
        yield return new WaitForSeconds(1f);
        scroll.value = 1;
    }
    /// <summary>
    /// Handles both quit choices. With true it deletes the lot's saved rows, otherwise it saves the
    /// current progress. Either way it then loads the main menu.
    /// </summary>
    private void PopupTempButtons(bool deleteTemp = false)
    {
        if (deleteTemp)
        {
            ds.DeleteAuctionTempByBuilding(lot.BuildingId);
        }
        else
        {
            SaveAuctionToTemp();
        }

        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Saves every 30 seconds for as long as this behaviour lives; Unity stops the loop when the
    /// scene unloads.
    /// </summary>
    IEnumerator AutoSave()
    {
        while (true)
        {
            yield return new WaitForSeconds(30f);
            Debug.Log(DateTime.Now);
            SaveAuctionToTemp();
        }

    }

    /// <summary>
    /// Writes a snapshot that Start can resume from: one row per recorded step, followed by one row
    /// marked CurrentData that holds the step in progress.
    /// </summary>
    private void SaveAuctionToTemp()
    {

        List<AuctionTemp> auctionTemps = new List<AuctionTemp>();
        foreach (var step in auctionSteps)
        {
            AuctionTemp auctionTemp = new AuctionTemp();
            auctionTemp.ApplicantId = step.ApplicantId;
            auctionTemp.ApplicantType = step.ApplicantType;
            auctionTemp.AuctionStepId = step.AuctionStepId;
            auctionTemp.BuildingId = step.BuildingId;
            auctionTemp.Price = step.Price;
            auctionTemp.StartPrice = step.StartPrice;
            auctionTemp.StepNum = step.StepNum;
            auctionTemp.StepPerc = step.StepPerc;
            auctionTemp.StepPrice = step.StepPrice;
            auctionTemp.Time = step.Time;
            
            auctionTemps.Add(auctionTemp);
        }

        // This is the only row built with CurrentData set, and Start's resume path reads it with
        // Single.
        AuctionTemp auctionTempCurrent = new AuctionTemp();
        auctionTempCurrent.CurrentData = true;
        auctionTempCurrent.StartPrice = startPrice;
        auctionTempCurrent.BuildingId = lot.BuildingId;
        auctionTempCurrent.Time = DateTime.Now;
        var lastStep = auctionSteps.OrderBy(z => z.StepNum).LastOrDefault();
        if (lastStep != null)
        {
            // The current row takes the number of the step in progress, which may already hold
            // recorded steps. With no steps it keeps the default StepNum, so a resume from such a
            // save restores whatever that default is rather than step 1.
            auctionTempCurrent.StepNum = step;
        }
        
        // Step size and offered price come from the live fields, so an ended but unbid step is
        // also restored.
        auctionTempCurrent.StepPerc = stepPercFromPrice;
        auctionTempCurrent.StepPrice = stepFromPrice;
        auctionTempCurrent.Price = endPrice;

        auctionTemps.Add(auctionTempCurrent);

        ds.InsertAuctionTemp(auctionTemps);
    }


}
