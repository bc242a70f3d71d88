/*
 * Lists the lots of the chosen organization, or all stored lots offline, as panels sorted by
 * LotNum, colored by auction state. Only lots that can show a history get an active button.
 * Clicking a button stores the lot's BuildingId in the static selectedLot and loads the
 * HistoryAuctionLot scene, which reads it in its Start. Update handles Escape and re-lays out
 * "Stretched" panels when the canvas aspect ratio changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

public class HistoryAuctionLots : MonoBehaviour {

    /// <summary>
    /// Static, so it survives the scene load and HistoryAuctionLot can read it.
    /// </summary>
    public static int selectedLot; // Выбранный лот

    public GameObject selectLotPanel;
    public GameObject canvas;
    public Scrollbar scroll;
    public GameObject popUp;

    public Canvas mainCanvas; // Основная канва

    private Organizer67 organizer;
    private Vector3 result;

    private float windowRatio; // Переменная для проверки соотношения сторон приложения при ресайзе
    private float appWidth; // Ширина объекта панели апликации
    private float appHeight; // Высота объекта панели апликации



    // Use this for initialization
    void Start () {

        // LoadScene only takes effect at the end of the frame, so Start returns at once rather
        // than use a null selectedOrg.
        if (UserLogin.autorized && HistoryAuctions.selectedOrg == null)
        {
            SceneManager.LoadScene("HistoryAuctions");
            return;
        }

        // Если авторизован, заполняем по реальным даным
        if (UserLogin.autorized)
        {
            organizer = new DataService(MainMenuManager.dbName).GetOrganizer(HistoryAuctions.selectedOrg.Id);

            // Удаляем кнопку очистки данных
            GameObject btnCancel = GameObject.Find("DeleteData");
            // Logged-in users cannot clear data here. GameObject.Find finds only active objects
            // with that exact name.
            Destroy(btnCancel);
        }
        // Если оффлайн, грузим по всем лотам
        else
        {
            organizer = new Organizer67();
            // The database is created before it is read in offline mode.
            new DataService(MainMenuManager.dbName).CreateDB();
            organizer.Buildings = new DataService(MainMenuManager.dbName).GetBuildingsAI();

            // Удаляем кнопку отмены из кнопок
            GameObject btnCancel = GameObject.Find("Cancel");
            Destroy(btnCancel);
        }


        foreach (Building item in organizer.Buildings.OrderBy(z => z.LotNum).ToList())
        {
            GameObject go = Instantiate(selectLotPanel, new Vector3(0, 0, 0), Quaternion.identity);
            go.transform.SetParent(canvas.transform, false);

            // Создаем массив из панелек чтобы в цикле назначить им координаты как в свойствах канвы
            GameObject[] items = { go };
            stretchItems(items);

            // Labels are filled by their position in GetComponentsInChildren order: the first gets
            // the lot number and the second the description.
            Text[] texts = go.GetComponentsInChildren<Text>();

            var i = 0;
            foreach(Text t in texts)
            {
                if(i == 0)
                {
                    t.text = "ЛОТ №" + item.LotNum;
                }  else if(i == 1) {
                    t.text = item.Description;
                }

                if (!item.Finished)
                {
                    // Alpha 100 of 255 dims every Text of an unfinished lot, the button label
                    // included.
                    t.color = new Color32(0, 0, 0, 100);
                }

                i++;
            }

            if (item.Finished)
            {
                go.GetComponent<Image>().color = Color.green;
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "ПОСМОТРЕТЬ ИСТОРИЮ ПРОВЕДЕНИЯ >";
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
            }
            else
            {
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "АУКЦИОН НЕ ПРОВЕДЕН";
                go.GetComponentInChildren<Button>().interactable = false;
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
            }

            // Красим панельки в красный если претендентов нет, нет допущенных или никто не явился; в зеленый если претендент один
            if(item.Applicants.Count == 0)
            {
                go.GetComponent<Image>().color = Color.red;
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "НЕТ НИ ОДНОГО ПРЕТЕНДЕНТА НА ЛОТ";
                go.GetComponentInChildren<Button>().interactable = false;
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
            } else if(item.Applicants.Count(z => z.Allowed) == 0)
            {
                go.GetComponent<Image>().color = Color.red;
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "НЕТ НИ ОДНОГО ДОПУЩЕНОГО ПРЕТЕНДЕНТА НА ЛОТ";
                go.GetComponentInChildren<Button>().interactable = false;
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
            } else if (item.Applicants.Count(z => z.Attended) == 0)
            {
                go.GetComponent<Image>().color = Color.red;
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "НЕ ЯВИЛСЯ НИ ОДИН ПРЕТЕНДЕНТ НА ЛОТ";
                go.GetComponentInChildren<Button>().interactable = false;
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
            }
            else if (item.Applicants.Count(z => z.Allowed && z.Attended) == 1)
            {
                go.GetComponent<Image>().color = Color.green;
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "1 ПРЕТЕНДЕНТ НА ЛОТ, АУКЦИОН НЕ СОСТОЯЛСЯ";
                go.GetComponentInChildren<Button>().interactable = false;
                go.GetComponentInChildren<Button>().GetComponentInChildren<Text>().resizeTextForBestFit = true;
            }

            // Every panel gets a listener, but a disabled button does not raise onClick.
            ButtonListener(go.GetComponentInChildren<Button>(), item);
        }

        scroll.value = 1;
    }

    /// <summary>
    /// Растягивает элементы списка, чтобы попадали в размер канвы
    /// </summary>
    /// <param name="items"></param>
    private void stretchItems(GameObject[] items)
    {
        // Example with content width 1000 and x 0: Button is 240 wide at x 380, so its right edge
        // is at 500. LotNumText is 100 wide at about -433.3. LotInfoText is only resized to 610,
        // and its position is kept.
        foreach (GameObject item in items)
        {
            RectTransform[] ch = item.GetComponentsInChildren<RectTransform>();

            float appWidth = canvas.GetComponent<RectTransform>().rect.width;

            foreach (RectTransform rea in ch)
            {
                if (rea.name == "Button")
                {
                    float width = appWidth / 100 * 24;
                    rea.sizeDelta = new Vector2(width, rea.rect.height);
                    rea.localPosition = new Vector2(canvas.GetComponent<RectTransform>().localPosition.x + appWidth / 2 - width / 2, rea.localPosition.y);
                }

                if (rea.name == "LotNumText")
                {
                    float width = appWidth / 100 * 10;
                    rea.sizeDelta = new Vector2(width, rea.rect.height);
                    rea.localPosition = new Vector2(canvas.GetComponent<RectTransform>().localPosition.x - appWidth / 2 + width / 1.5f, rea.localPosition.y);
                }

                if (rea.name == "LotInfoText")
                {
                    float width = appWidth / 100 * 61;
                    rea.sizeDelta = new Vector2(width, rea.rect.height);
                }
            }
        }
    }

    /// <summary>
    /// Добавляем лисенер
    /// </summary>
    /// <param name="b"></param>
    /// <param name="model"></param>
    private void ButtonListener(Button b, Building model)
    {
        // Each listener closes over the model passed in this call, so every button opens its own
        // lot.
        b.onClick.AddListener(() => ClickLot(model));
    }

    /// <summary>
    /// Выбираем лот, переходим к истории его проведения
    /// </summary>
    /// <param name="model"></param>
    public void ClickLot(Building model)
    {
        // selectedLot must be set before the scene loads, because HistoryAuctionLot reads it in
        // Start.
        selectedLot = model.BuildingId;
        SceneManager.LoadScene("HistoryAuctionLot");
    }


    /// <summary>
    /// Only shows the popup; any clearing happens in that popup.
    /// </summary>
    public void ClearData()
    {
        // Инициируем попап
        GameObject _go = Instantiate(popUp, new Vector3(0, 0, 0), Quaternion.identity);
        _go.transform.SetParent(mainCanvas.transform, false);
    }

    void Update()
    {
        // Если ESC можно выйти красиво
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene("HistoryAuctions");
        }

        // The ratio is taken from mainCanvas, while stretchItems measures the content canvas.
        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;
        float _coef = appWidth / appHeight;
        if (windowRatio != _coef)
        {
            GameObject[] gObjs = GameObject.FindGameObjectsWithTag("Stretched");
            stretchItems(gObjs);
        }
        windowRatio = _coef;
    }

    // Назад в меню
    public void GoBackClick()
    {
        // Если авторизован, можем нажать назад
        if (UserLogin.autorized)
        {
            SceneManager.LoadScene("HistoryAuctions");
        }
    }
}
