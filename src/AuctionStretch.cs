/*
 * Lays out the auction screen's panels and buttons horizontally, as percentages of a fixed
 * reference panel's width. Start reads the canvas size and lays out once. Update rereads it each
 * frame and lays out again only when the width-to-height ratio changes. Heights and vertical
 * positions are kept.
 */
using UnityEngine;

public class AuctionStretch : MonoBehaviour
{
    //Холст
    public GameObject mainCanvas;

    //Эталонная панель всегда имеет одинаковые размер, что бы не мучаться с процентными относительными размерами других
    //панелей(у них же размер тоже меняется), можно сделать всегда одинаковыми размеры двух панелей(можно размер панели)
    public GameObject refPointPanel;

    //Панели которые будем растягивать динамически
    public GameObject stepNumPanel;
    public GameObject startPricePanel;
    public GameObject stepPercPanel;
    public GameObject endPricePanel;
    public GameObject historyPanel;
    public GameObject textPanel;
    public GameObject btnBack;
    public GameObject btnQuit;
    public GameObject panelApplicants;

    //Переменные для хранения ширины и высоты холста и соотношения сторон
    private float appWidth = 0;
    private float appHeight = 0;
    /// <summary>
    /// windowRatio starts at 0, so the first Update always sees a changed ratio and lays everything
    /// out a second time.
    /// </summary>
    private float windowRatio = 0;

    private void Start()
    {
        //В переменные пишем ширину и высоту холста
        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;

        StretchScreens();
    }

    // Update is called once per frame
    private void Update()
    {
        appWidth = mainCanvas.GetComponent<RectTransform>().rect.width;
        appHeight = mainCanvas.GetComponent<RectTransform>().rect.height;

        float ratio = appWidth / appHeight;

        //Если соотношение сторон пользовательского экрана не равно предыдущему то растягиваем экраны
        if (windowRatio != ratio)
        {
            StretchScreens();
        }

        windowRatio = ratio;
    }

    //Метод для размещения экранов научного процесса
    private void StretchScreens()
    {
        //первый параметр панель, второй ширина в процентах, третий отступ в процентах

        stretchItem(stepNumPanel, 5.0f, 0.0f);

        // With the step-number panel, the top row tiles the whole reference width: 0–5, 5–38,
        // 38–67 and 67–100 percent.
        stretchItem(startPricePanel, 33.0f, 5.0f);

        stretchItem(stepPercPanel, 29.0f, 38.0f);

        stretchItem(endPricePanel, 33.0f, 67.0f);

        stretchItem(historyPanel, 40.0f, 0.0f);
        stretchItem(textPanel, 60.0f, 40.0f);

        //Прочее
        stretchItem(btnBack, 4.5f, 0.0f);
        stretchItem(btnQuit, 11.0f, 0.0f);

        // The applicant panel starts where the back button ends, at 4.5%, and fills the remaining
        // 95.5%.
        stretchItem(panelApplicants, 95.5f, 4.5f);
    }

    //Метод для расширения одного кадра, параметры панель, размер в процентах, отступ в процентах от начала координат
    private void stretchItem(GameObject gameObject, float perc, float indentPerc)
    {
        //Присваиваем параметрам переменной ширину холста
        float refPointPanelCanvasWidth = refPointPanel.GetComponent<RectTransform>().rect.width;

        //Рассчитываем размер
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        float newWidth = refPointPanelCanvasWidth / 100 * perc;
        rt.sizeDelta = new Vector2(newWidth, rt.rect.height);

        // The x position puts the item's centre at the reference's left edge (-width/2), plus the
        // offset, plus half the item's new width. With a 1000-wide reference, startPricePanel gets
        // width 330 and x = -500 + 50 + 165 = -285.
        rt.localPosition = new Vector2(-refPointPanelCanvasWidth / 2 + ((refPointPanelCanvasWidth / 100) * indentPerc) + rt.rect.width / 2, rt.localPosition.y);
    }
}
