/*
 * Shows the bid history of one lot as a scrolling list of step panels, and can export it to a text
 * file or post it to a server that e-mails it. Start loads the organizer data, picks the building
 * whose BuildingId equals HistoryAuctionLots.selectedLot, and starts one AddPanels coroutine per
 * step in StepNum order. The loading overlay is removed when the panel for the last stored step is
 * built. AddPanels then sets _finished, and the next Update uses it to move the scrollbar once.
 * EmailClick wires the popup's Ok button to SendEmail, which validates the address and starts
 * SendData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
using System.IO;
using System.Text;

/// <summary>
/// Step number, time, step percent and price, end price and applicant are shown and exported the
/// same way, and the applicant is matched by both Id and ApplicantType in every case.
/// </summary>
public class HistoryAuctionLot : MonoBehaviour {

    /// <summary>
    /// Container for the step panels; its rect width sets the column widths in stretchItems.
    /// </summary>
    public GameObject Canvas; // Основная канва
    public Text H1;
    public Scrollbar scroll; // Скроллбар списка
    /// <summary>
    /// Prefab for one step; its child Text objects are found by name, so those names must match the
    /// strings used in AddPanels and stretchItems.
    /// </summary>
    public GameObject StepPanel;
    public GameObject loader;
    public GameObject mainCanvas;
    public GameObject EmailPopup;
    public GameObject FilePopup;
    public GameObject preLoader;
    public Button ExportBtn;
    public Button EmailBtn;

    private Organizer67 organizer;
    private Building building;
    /// <summary>
    /// Set by AddPanels after the last panel is built, and read and cleared by the next Update.
    /// </summary>
    private bool _finished;
    /// <summary>
    /// Starts at 0, so the first Update with a nonzero canvas size always re-stretches the panels.
    /// </summary>
    private float windowRatio; // Переменная для проверки соотношения сторон приложения при ресайзе
    private float appWidth; // Ширина объекта панели апликации
    private float appHeight; // Высота объекта панели апликации

    // Use this for initialization
    void Start () {

        // Подгружаем лоадер
        StartCoroutine(Loader());

        // Если авторизован, заполняем по реальным даным
        if (UserLogin.autorized)
        {
            // Reads the organization chosen in the HistoryAuctions scene. Unlike
            // HistoryAuctionLots.Start, there is no null check on selectedOrg here.
            organizer = new DataService(MainMenuManager.dbName).GetOrganizer(HistoryAuctions.selectedOrg.Id);
        }
        // Если оффлайн, грузим по всем лотам
        else
        {
            // Offline there is no organization, so an empty Organizer67 holds every building from
            // GetBuildingsAI, and selectedLot is looked up among all of them.
            organizer = new Organizer67();
            organizer.Buildings = new DataService(MainMenuManager.dbName).GetBuildingsAI();
        }

        // SingleOrDefault yields null when no building has this id and throws when two do; the
        // next line uses building directly.
        building = organizer.Buildings.Where(z => z.BuildingId == HistoryAuctionLots.selectedLot).SingleOrDefault();
        H1.text = "ХОД АУКЦИОНА ПО ЛОТУ №" + building.LotNum + "(" + building.Price + " Р)";

        // ToList takes a snapshot sorted by StepNum, and each step gets its own coroutine.
        foreach (Organizer67AuctionStep item in building.AuctionSteps.OrderBy(z => z.StepNum).ToList())
        {

            StartCoroutine(AddPanels(item));
        }

        // With no steps no panel is built to remove the loader, so it goes here.
        if (building.AuctionSteps.Count() == 0)
        {
            GameObject[] gObjs = GameObject.FindGameObjectsWithTag("Loader");
            foreach (GameObject goObj in gObjs)
            {
                Destroy(goObj);
            }
        }
    }

    /// <summary>
    /// Puts the loading overlay on the main canvas; it is removed later by its "Loader" tag when
    /// the last step panel is built, by Start when there is no step, or when sending finishes.
    /// </summary>
    IEnumerator Loader()
    {
        GameObject _load = Instantiate(loader, new Vector3(0, 0, 0), Quaternion.identity);
        _load.transform.SetParent(mainCanvas.transform, false);
        yield return _load;
    }

    /// <summary>
    /// Добавляем панели ходов
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    IEnumerator AddPanels(Organizer67AuctionStep item)
    {
        // A zero wait still suspends the coroutine, so the panel is built in a later frame, not
        // inside Start.
        yield return new WaitForSeconds(0f);

        GameObject go = Instantiate(StepPanel, new Vector3(0, 0, 0), Quaternion.identity);
        // Passing false keeps the prefab's local position and size relative to Canvas instead of
        // its world placement.
        go.transform.SetParent(Canvas.transform, false);

        // Создаем массив из панелек чтобы в цикле назначить им координаты как в свойствах канвы
        GameObject[] items = { go };
        // stretchItems takes an array, so the single panel is wrapped in one.
        stretchItems(items);

        // Labels are matched by GameObject name. A Text with any other name keeps its prefab text.
        Text[] texts = go.GetComponentsInChildren<Text>();

        foreach (Text t in texts)
        {
            if (t.name == "StepNumText")
            {
                t.text = "Шаг " + item.StepNum;
            }

            if (t.name == "StepTimeText")
            {
                t.text = item.Time.ToString();
            }

            if (t.name == "StepPercText")
            {
                t.text = "Шаг " + item.StepPerc + "%";
            }

            if (t.name == "StepPercPriceText")
            {
                t.text = item.StepPrice + " руб";
            }

            if (t.name == "EndPrice")
            {
                t.text = item.Price + " руб";
            }

            if (t.name == "ApplicantName")
            {

                // When nobody took the step, ApplicantId is null and the ApplicantName label keeps
                // its prefab text. ExportClick writes an explicit line for this case instead.
                if (item.ApplicantId != null)
                {
                    // An applicant whose Id matches but whose ApplicantType differs is not
                    // accepted. If no applicant matches, the label reads that the applicant was
                    // removed.
                    Organizer67Applicant app = building.Applicants.Where(z => z.Id == item.ApplicantId && (int)z.ApplicantType == item.ApplicantType).SingleOrDefault();

                    if(app != null)
                    {
                        t.text = "№" + app.ApplicantNumInLot + " (" + app.Name + ")";
                    }
                    else
                    {
                        t.text = "Претендент удален";
                    }

                    
                }
            }
        }

        // This is a reference comparison with the last element of AuctionSteps in its stored
        // order, not with the StepNum-sorted list used in Start.
        if (item == building.AuctionSteps.LastOrDefault())
        {
            GameObject[] gObjs = GameObject.FindGameObjectsWithTag("Loader");
            foreach (GameObject goObj in gObjs)
            {
                Destroy(goObj);
            }
            // Scrolling is left to Update, which runs after this frame's layout work.
            _finished = true;
        }
        yield return go;
    }


    /// <summary>
    /// ОБработка резайза окна
    /// </summary>
    void Update()
    {
        if (_finished)
        {
            // Sets the list to the value-1 end of the scrollbar once, then clears the flag so the
            // user can scroll freely.
            scroll.value = 1;
            _finished = false;
        }

        // Если ESC можно выйти красиво
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape goes back to the lot list, as GoBackClick does.
            SceneManager.LoadScene("HistoryAuctionLots");
        }

        // Размер канвы
        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;
        // Only the width-to-height ratio is compared. For example, going from 1920×1080 to
        // 1280×720 keeps the ratio at about 1.778, so nothing is re-stretched.
        float _coef = appWidth / appHeight;
        if (windowRatio != _coef)
        {
            // Only objects tagged "Stretched" are laid out again, so step panels rely on that tag
            // in the prefab.
            GameObject[] gObjs = GameObject.FindGameObjectsWithTag("Stretched");
            stretchItems(gObjs);
        }
        windowRatio = _coef;
    }

    /// <summary>
    /// Растягивает элементы списка, чтобы попадали в размер канвы
    /// </summary>
    /// <param name="items"></param>
    private void stretchItems(GameObject[] items)
    {
        // Each column's width is a percent of Canvas width. Its x is the column's start offset
        // from the canvas's left edge plus width/1.5, and y is kept. Example with width 1000 and
        // Canvas x 0: StepNumText is 120 wide at x -420, StepTimeText at -300, the two
        // step-percent labels are 240 wide at -120, EndPrice at 120, and ApplicantName is 260 wide
        // at about 373.3.
        foreach (GameObject item in items)
        {
            RectTransform[] ch = item.GetComponentsInChildren<RectTransform>();

            // This local shadows the appWidth field. The width comes from Canvas, not from
            // mainCanvas.
            float appWidth = Canvas.GetComponent<RectTransform>().rect.width;

            foreach (RectTransform rea in ch)
            {
                if (rea.name == "StepNumText")
                {
                    float width = appWidth / 100 * 12;
                    rea.sizeDelta = new Vector2(width, rea.rect.height);
                    rea.localPosition = new Vector2(Canvas.GetComponent<RectTransform>().localPosition.x - appWidth / 2 + width / 1.5f, rea.localPosition.y);
                }

                if (rea.name == "StepTimeText")
                {
                    float width = appWidth / 100 * 12;
                    rea.sizeDelta = new Vector2(width, rea.rect.height);
                    rea.localPosition = new Vector2(width + Canvas.GetComponent<RectTransform>().localPosition.x - appWidth / 2 + width / 1.5f, rea.localPosition.y);
                }

                // Both labels get the same x and width and keep their own y, so they share one
                // column.
                if (rea.name == "StepPercText" || rea.name == "StepPercPriceText")
                {
                    float width = appWidth / 100 * 24;
                    rea.sizeDelta = new Vector2(width, rea.rect.height);
                    rea.localPosition = new Vector2(appWidth / 100 * 22 + Canvas.GetComponent<RectTransform>().localPosition.x - appWidth / 2 + width / 1.5f, rea.localPosition.y);
                }

                if (rea.name == "EndPriceText" || rea.name == "EndPrice")
                {
                    float width = appWidth / 100 * 24;
                    rea.sizeDelta = new Vector2(width, rea.rect.height);
                    rea.localPosition = new Vector2(appWidth / 100 * 46 + Canvas.GetComponent<RectTransform>().localPosition.x - appWidth / 2 + width / 1.5f, rea.localPosition.y);
                }

                if (rea.name == "ApplicantName")
                {
                    float width = appWidth / 100 * 26;
                    rea.sizeDelta = new Vector2(width, rea.rect.height);
                    rea.localPosition = new Vector2(appWidth / 100 * 70 + Canvas.GetComponent<RectTransform>().localPosition.x - appWidth / 2 + width / 1.5f, rea.localPosition.y);
                }
            }
        }
    }

    // ========================= СОБЫТИЯ КЛИКА ========================= //

    /// <summary>
    /// ВЕРНУТЬСЯ НА СТРАНИЦУ НАЗАД
    /// </summary>
    public void GoBackClick()
    {
        SceneManager.LoadScene("HistoryAuctionLots");
    }

    /// <summary>
    /// Сохранение файла в целом
    /// </summary>
    public void ExportClick()
    {
        string stringData = string.Empty;

        // Builds the same step text as the panels, in StepNum order, separated by dashed lines.
        foreach (Organizer67AuctionStep item in building.AuctionSteps.OrderBy(z => z.StepNum).ToList())
        {
            stringData += "Шаг " + item.StepNum + "\n";
            stringData += "Время: " + item.Time.ToString() + "\n";
            stringData += "Шаг аукциона: " + item.StepPerc + "% (" + item.StepPrice + " руб)\n";
            stringData += "Цена: " + item.Price + " руб\n";
            if (item.ApplicantId != null)
            {
                Organizer67Applicant app = building.Applicants.Where(z => z.Id == item.ApplicantId && (int)z.ApplicantType == item.ApplicantType).SingleOrDefault();

                if (app != null)
                {
                    stringData += "Карточка №" + app.ApplicantNumInLot + " (" + app.Name + ")\n";
                }
                else
                {
                    stringData += "Претендент удален\n";
                }

            }
            else
            {
                stringData += "Никто не поднял карточку\n";
            }

            stringData += "-------------------------\n\n";
        }

        System.DateTime date = System.DateTime.Now;
        // DateTime.ToString uses the current culture, so the exact name varies. Spaces, slashes
        // and colons become underscores so the file name is valid, and other characters pass
        // through. Two exports in the same second get the same name.
        string output = date.ToString().Replace(" ", "_").Replace("/", "_").Replace(":", "_");

        //Пишем в файл
        Directory.CreateDirectory(Application.persistentDataPath + "/Аукционы/");
        // This StreamWriter constructor overwrites an existing file of the same name.
        StreamWriter writer = new StreamWriter(Application.persistentDataPath + "/Аукционы/" + output + ".txt");
        writer.WriteLine(stringData);
        writer.Close();

        // Выведем попап что успешно
        GameObject goPop = Instantiate(FilePopup, new Vector3(0, 0, 0), Quaternion.identity);
        // The popup is filled in before it is parented, with the full path of the saved file.
        Text popupText = goPop.GetComponentInChildren<Text>();
        popupText.text = "Файл сохранен в папке " + Application.persistentDataPath + "/Аукционы/" + output + ".txt";
        goPop.transform.SetParent(mainCanvas.transform, false);
    }

    /// <summary>
    /// Открываем попап для отправки данных на почту
    /// </summary>
    public void EmailClick()
    {
        GameObject goPop = Instantiate(EmailPopup, new Vector3(0, 0, 0), Quaternion.identity);
        goPop.transform.SetParent(mainCanvas.transform, false);

        // Найдем инпут
        if(UserLogin.autorized)
        {
            if(!string.IsNullOrEmpty(UserLogin.UserName))
            {
                // The input is prefilled only when logged in and the user name is not empty;
                // otherwise it keeps its prefab text.
                goPop.GetComponentInChildren<InputField>().text = UserLogin.UserName;
            }
        }

        // Генерируем ивент на кнопку OK
        Button[] btns = goPop.GetComponentsInChildren<Button>();

        foreach (Button btn in btns)
        {
            if (btn.name == "Ok")
            {
                // The lambda captures goPop, so SendEmail reads the input of this popup. Buttons
                // with other names get no listener here.
                btn.onClick.AddListener(() => SendEmail(goPop));
            }
        }
    }

    /// <summary>
    /// Валидация и отправка email
    /// </summary>
    /// <param name="goPop"></param>
    void SendEmail(GameObject goPop)
    {
        string emailText = goPop.GetComponentInChildren<InputField>().text;

        // Проверка на пустую строку и символ
        if (!string.IsNullOrEmpty(emailText) && emailText.Contains("@"))
        {
            // SendData later destroys every object tagged "Loader", whether the request succeeds
            // or fails.
            GameObject goPremove = Instantiate(preLoader, new Vector3(0, 0, 0), Quaternion.identity);
            goPremove.transform.SetParent(mainCanvas.transform, false);
            Destroy(goPop);
            StartCoroutine(SendData(emailText));
        }
        else
        {
            goPop.GetComponentInChildren<InputField>().GetComponent<Image>().color = Color.red;
        }
    }

    /// <summary>
    /// Text as a JSON string value: double quotes are removed so they cannot close the string
    /// early, and backslashes and line breaks are escaped.
    /// </summary>
    private static string JsonText(string text)
    {
        // Backslashes are doubled before \r, \n and \t become escape sequences, so the backslashes
        // added for them are not doubled again.
        return text.Replace("\"", string.Empty).Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
    }

    /// <summary>
    /// Отсылаем данные на почту
    /// </summary>
    /// <param name="email"></param>
    /// <returns></returns>
    IEnumerator SendData(string email)
    {
        // Dictionary.Add throws if client() already returned an accept or content-type key.
        Dictionary<string, string> headers = UserLogin.client();

        string stepsJson = string.Empty;

        // i is used only to leave out the comma before the first object.
        int i = 0;

        // The JSON is assembled by hand. Applicant names and the description go through JsonText;
        // the e-mail text is inserted unchanged.
        foreach (Organizer67AuctionStep item in building.AuctionSteps.OrderBy(z => z.StepNum).ToList())
        {
            // app is null both when ApplicantId is null and when the applicant was removed. Both
            // cases send the text saying nobody raised the card.
            Organizer67Applicant app = building.Applicants.Where(z => z.Id == item.ApplicantId && (int)z.ApplicantType == item.ApplicantType).SingleOrDefault();

            // Every field, numbers included, is sent as a JSON string produced by ToString in the
            // current culture.
            stepsJson += (i == 0 ? string.Empty : ",") + "{\"AuctionStepId\":\"" + item.AuctionStepId.ToString()
                                                      + "\",\"StepNum\":\"" + item.StepNum.ToString()
                                                      + "\",\"StartPrice\":\"" + item.StartPrice.ToString() 
                                                      + "\",\"StepPerc\":\"" + item.StepPerc.ToString() 
                                                      + "\",\"StepPrice\":\"" + item.StepPrice.ToString() 
                                                      + "\",\"Price\":\"" + item.Price.ToString()
                                                      + "\",\"Time\":\"" + item.Time.ToString()
                                                      + "\",\"ApplicantName\":\"" + (app != null ? "№" + app.ApplicantNumInLot.ToString() + " " + JsonText(app.Name.ToString()) : "Никто не поднял карточку" ) + "\"}";

            i++;
        }

        // A null Description becomes an empty string, so JsonText is never given null.
        string JsonArraystring = "{ \"Email\":\"" + email 
                                 + "\", \"BuildingDescription\":\"Лот №" + building.LotNum + ", " + JsonText(building.Description ?? string.Empty) + "\", \"AnonimusAuctionStepDTO\":[" + stepsJson + "]}";

        headers.Add("accept", "text/json");
        headers.Add("content-type", "application/json");
        byte[] rawData = System.Text.Encoding.UTF8.GetBytes(JsonArraystring);

        // A WWW with post data sends a POST to the server path under APP_PATH.
        WWW www = new WWW(UserLogin.APP_PATH + "api/Organizer67/SendResultsToEmail" , rawData, headers);

        // The coroutine resumes only when the request has finished, whether it succeeded or
        // failed.
        yield return www;

        // A non-empty error means failure. The message always points to the e-mail address,
        // whatever the cause was.
        if(!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            print(www.error);
            GameObject[] pops = GameObject.FindGameObjectsWithTag("Loader");

            foreach (GameObject goPop in pops)
            {
                Destroy(goPop);
            }

            GameObject goP = Instantiate(FilePopup, new Vector3(0, 0, 0), Quaternion.identity);
            Text popupText = goP.GetComponentInChildren<Text>();
            popupText.text = "Ошибка отправки данных на почту. Проверьте правильность введенного Email.";
            goP.transform.SetParent(mainCanvas.transform, false);
        }
        else
        {
            GameObject[] pops = GameObject.FindGameObjectsWithTag("Loader");

            foreach (GameObject goPop in pops)
            {
                Destroy(goPop);
            }

            GameObject goP = Instantiate(FilePopup, new Vector3(0, 0, 0), Quaternion.identity);
            Text popupText = goP.GetComponentInChildren<Text>();
            popupText.text = "Данные успешно отправлены на " + email;
            goP.transform.SetParent(mainCanvas.transform, false);
        }
    }
}
