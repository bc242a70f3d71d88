/*
 * The host's part of the engine stand-in: builds each scene's bare objects in code, as Unity would
 * load them from scene and prefab files, with the fields, names, tags and click targets that the
 * scripts use. Prefabs are made as assets outside the scene.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Registers every scene in build order.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("Login", Login);
        Engine.RegisterScene("MainMenu", MainMenu);
        Engine.RegisterScene("EnterLots", EnterLots);
        Engine.RegisterScene("EnterSelectLot", EnterSelectLot);
        Engine.RegisterScene("EnterApplicants", EnterApplicants);
        Engine.RegisterScene("SelectAuction", () => OrganizerList(Script<SelectAuctionManager>(out GameObject c), c));
        Engine.RegisterScene("SelectLot", SelectLot);
        Engine.RegisterScene("SelectApplicants", SelectApplicants);
        Engine.RegisterScene("Auction", Auction);
        Engine.RegisterScene("FinalScene", FinalScene);
        Engine.RegisterScene("HistoryAuctions", () => OrganizerList(Script<HistoryAuctions>(out GameObject c), c));
        Engine.RegisterScene("HistoryAuctionLots", HistoryAuctionLots);
        Engine.RegisterScene("HistoryAuctionLot", HistoryAuctionLot);
        Engine.RegisterScene("Settings", Settings);
        Engine.RegisterScene("About", About);
    }

    private static GameObject Go(string name, GameObject parent, string tag = "Untagged")
    {
        GameObject go = new GameObject(name) { tag = tag };
        go.transform.SetParent(parent?.transform);
        return go;
    }

    private static GameObject Sized(GameObject go, float width, float height)
    {
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    /// <summary>
    /// The scene's 1280×720 canvas, with the scene's script on an object of its own.
    /// </summary>
    private static T Script<T>(out GameObject canvas) where T : MonoBehaviour, new()
    {
        // In Unity, a canvas left in its default Screen Space - Overlay mode has its RectTransform
        // sized to the screen, so a size set here would not last. In this host the canvas keeps
        // the size given.
        canvas = Sized(Go("Canvas", null), 1280, 720);
        canvas.AddComponent<Canvas>();
        return Go(typeof(T).Name, canvas).AddComponent<T>();
    }

    private static Text Label(GameObject parent, string name, string text)
    {
        Text t = Go(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    private static Button Btn(GameObject parent, string name, string caption, UnityEngine.Object target = null, string method = null)
    {
        GameObject go = Go(name, parent);
        go.AddComponent<Image>();
        Button b = go.AddComponent<Button>();
        Label(go, "Text", caption);
        if (target != null)
        {
            // Unity's UnityEvent has no public AddPersistentListener. Persistent calls come from
            // the scene file, or in the editor from UnityEventTools.AddPersistentListener, which
            // takes a delegate. Here a target and a method name stand in for such a stored call.
            b.onClick.AddPersistentListener(target, method);
        }
        return b;
    }

    private static InputField Field(GameObject parent, string name)
    {
        GameObject go = Go(name, parent);
        go.AddComponent<Image>();
        return go.AddComponent<InputField>();
    }

    private static GameObject List(GameObject canvas, out Scrollbar scroll)
    {
        scroll = Go("Scrollbar", canvas).AddComponent<Scrollbar>();
        return Sized(Go("Content", canvas), 1240, 560);
    }

    private static GameObject Loader()
    {
        GameObject go = Engine.Asset("Loader");
        go.tag = "Loader";
        go.AddComponent<Image>().color = Color.gray;
        go.AddComponent<PreLoader>();
        return go;
    }

    /// <summary>
    /// A popup prefab: its PopUp, the message first, and a Cancel that closes it unless said.
    /// </summary>
    private static GameObject Popup(string name, string textName, string message, bool cancel = true)
    {
        GameObject go = Engine.Asset(name);
        PopUp popUp = go.AddComponent<PopUp>();
        popUp.popup = go;
        Label(go, textName, message);
        if (cancel)
        {
            Btn(go, "Cancel", "ОТМЕНА", popUp, "CancelClick");
        }
        return go;
    }

    private static void AddEventSystem()
    {
        GameObject go = Go("EventSystem", null);
        // A Unity EventSystem receives input only through an input module such as
        // StandaloneInputModule, and none is added here. Commands reach controls through Player
        // instead, and EventSystem.current serves only to hold the selected object.
        go.AddComponent<EventSystem>();
        go.AddComponent<InputTabSelect>();
    }

    private static GameObject LotPanel(string name, string tag = "Stretched")
    {
        GameObject go = Engine.Asset(name);
        go.tag = tag;
        go.AddComponent<Image>();
        Label(go, tag == "Stretched" ? "LotNumText" : "AuctionInfo", "");
        if (tag == "Stretched")
        {
            Label(go, "LotInfoText", "");
        }
        Btn(go, "Button", "ВЫБРАТЬ");
        return go;
    }

    private static GameObject StepPanel(string name, string tag, bool applicantId)
    {
        GameObject go = Engine.Asset(name);
        go.tag = tag;
        foreach (string text in new[] { "StepNumText", "StepTimeText", "StepPercText", "StepPercPriceText", "EndPrice", "ApplicantName" })
        {
            Label(go, text, "");
        }
        if (applicantId)
        {
            Label(go, "ApplicantId", "");
        }
        return go;
    }

    /// <summary>
    /// The applicant panel prefab of EnterApplicants and SelectApplicants: number, name and a toggle.
    /// </summary>
    private static GameObject ApplicantPanel(string toggleName)
    {
        GameObject panel = Engine.Asset("AddApplicantPanel");
        panel.tag = "Stretched";
        Field(panel, "ApplicantNum");
        Field(panel, "ApplicantDescription");
        GameObject toggle = Go(toggleName, panel);
        toggle.AddComponent<Image>();
        toggle.AddComponent<Toggle>();
        return panel;
    }

    private static void Login()
    {
        LoginManager m = Script<LoginManager>(out GameObject c);
        Buttons buttons = c.AddComponent<Buttons>();
        m.canvas = c;
        m.preLoader = Loader();
        Field(c, "LoginInputField");
        Field(c, "PasswordInputField");
        m.errorLabel = Label(c, "errorLabel", "");
        Btn(c, "Login", "ВОЙТИ", m, "LoginClick");
        Btn(c, "Skip", "РАБОТАТЬ БЕЗ АВТОРИЗАЦИИ", buttons, "GoToMainBttnClick");
        Btn(c, "Site", "САЙТ", buttons, "GoToSite");
        AddEventSystem();
    }

    private static void MainMenu()
    {
        MainMenuManager m = Script<MainMenuManager>(out GameObject c);
        Go("UserLogin", c).AddComponent<UserLogin>();
        m.canvas = c;
        m.preLoader = Loader();
        m.version = Label(c, "Version", "");
        m.CopyRight = Label(c, "CopyRight", "");
        m.SlideShow = Go("SlideShow", c);
        m.usernameBttn = Btn(c, "UserName", "");
        m.GoToAuction = Btn(c, "StartAuction", "ПРОВЕСТИ АУКЦИОН", m, "StartAuctionClick");
        m.ili = Label(c, "ili", "или");
        Btn(c, "History", "ИСТОРИЯ АУКЦИОНОВ", m, "GoToAuctionHistoryClick");
        Btn(c, "Settings", "НАСТРОЙКИ", m, "GoToSettingsClick");
        Btn(c, "About", "О ПРОГРАММЕ", m, "GoToAboutClick");
        GameObject popup = Engine.Asset("UpdatePopUp");
        popup.AddComponent<UpdatePopup>().popup = popup;
        Label(popup, "Message", "Доступна новая версия программы");
        Btn(popup, "Cancel", "ПОЗЖЕ");
        Btn(popup, "Ok", "ОБНОВИТЬ");
        m.UpdatePopUp = popup;
    }

    private static void EnterLots()
    {
        LotsManager m = Script<LotsManager>(out GameObject c);
        m.mainCanvas = c;
        m.Canvas = List(c, out m.scroll);
        GameObject panel = Engine.Asset("AddLotPanel");
        panel.tag = "Stretched";
        Field(panel, "LotNum");
        Field(panel, "LotDescription");
        Field(panel, "LotPrice");
        Btn(panel, "DeleteBttn", "X");
        m.AddLotPanel = panel;
        m.popUp = Popup("PopUp", "Text", "Удалить все лоты и претендентов?");
        Btn(m.popUp, "Ok", "ДА", m.popUp.GetComponent<PopUp>(), "DestroyData");
        m.deleteData = Btn(c, "DeleteData", "ОЧИСТИТЬ ДАННЫЕ", m, "ClearData").gameObject;
        Go("Image", m.deleteData).AddComponent<Image>();
        m.goToApplicants = Btn(c, "GoToApplicants", "ДАЛЕЕ", m, "GoToApplicants").gameObject;
        Btn(c, "AddLot", "+ ДОБАВИТЬ ЛОТ", m, "AddLotClick");
        Btn(c, "Back", "НАЗАД", c.AddComponent<Buttons>(), "GoToMainBttnClick");
    }

    private static void EnterSelectLot()
    {
        EnterSelectLot m = Script<EnterSelectLot>(out GameObject c);
        m.mainCanvas = c;
        m.canvas = List(c, out m.scroll);
        m.loader = Loader();
        m.LotPanel = LotPanel("LotPanel");
        Btn(c, "StartAuction", "ПЕРЕЙТИ К АУКЦИОНУ", m, "StartAuction");
        Btn(c, "Back", "НАЗАД", m, "GoBackClick");
    }

    private static void EnterApplicants()
    {
        ApplicantsManager m = Script<ApplicantsManager>(out GameObject c);
        m.mainCanvas = c;
        m.H1 = Label(c, "H1", "");
        m.Canvas = List(c, out m.scroll);
        GameObject panel = ApplicantPanel("Toggle");
        Btn(panel, "DeleteBttn", "X");
        m.AddApplicantPanel = panel;
        m.cancel = Btn(c, "Cancel", "ОТМЕНА", m, "CancelClick").gameObject;
        Go("Image", m.cancel).AddComponent<Image>();
        m.saveButton = Btn(c, "Save", "СОХРАНИТЬ");
        m.goToAuction = m.saveButton.gameObject;
        m.popUpAlert = Popup("PopUpAlert", "PanelText", "По этому лоту есть сохраненный незавершенный аукцион!\nПри изменении участников он будет удален.");
        Btn(m.popUpAlert, "Ok", "ДА, СОХРАНИТЬ ИЗМЕНЕНИЯ");
        Btn(c, "AddApplicant", "+ ДОБАВИТЬ ПРЕТЕНДЕНТА", m, "AddApplicantClick");
    }

    /// <summary>
    /// SelectAuction and HistoryAuctions: the same list of organisers, with Update and Back.
    /// </summary>
    private static void OrganizerList(MonoBehaviour m, GameObject c)
    {
        dynamic d = m;
        d.mainCanvas = c;
        d.canvas = List(c, out Scrollbar scroll);
        d.scroll = scroll;
        d.loader = Loader();
        d.auctionSelect = LotPanel("AuctionSelect", "AuctionSelect");
        Btn(c, "Update", "ОБНОВИТЬ", m, "UpdateDataClick");
        Btn(c, "Back", "НАЗАД", c.AddComponent<Buttons>(), "GoToMainBttnClick");
    }

    private static void SelectLot()
    {
        SelectLot m = Script<SelectLot>(out GameObject c);
        m.mainCanvas = c;
        m.canvas = List(c, out m.scroll);
        m.selectLotPanel = LotPanel("SelectLotPanel");
        m.popUpReplay = Popup("PopUpReplay", "Text", "Аукцион по лоту завершен. Провести повторно?");
        Btn(m.popUpReplay, "Ok", "ДА");
        m.popUpSavedTempLoad = Popup("PopUpSavedTempLoad", "Text", "Есть сохраненный незавершенный аукцион по лоту. Продолжить его?", false);
        Btn(m.popUpSavedTempLoad, "Ok", "ПРОДОЛЖИТЬ");
        Btn(m.popUpSavedTempLoad, "Cancel", "НАЧАТЬ ЗАНОВО");
        Btn(c, "Back", "НАЗАД", m, "GoBackClick");
    }

    private static void SelectApplicants()
    {
        SelectApplicantsManager m = Script<SelectApplicantsManager>(out GameObject c);
        m._canvas = c;
        m.H1 = Label(c, "H1", "");
        m.Canvas = List(c, out m.scroll);
        m.preLoader = Loader();
        GameObject panel = ApplicantPanel("RightHolder");
        Btn(panel, "Attended", "ПРИСУТСТВУЕТ");
        Label(Go("AllowedPanel", panel), "AllowedText", "НЕ ДОПУЩЕН");
        m.AddApplicantPanel = panel;
        m.goToAuctionBtn = Btn(c, "GoToAuction", "", m, "GoToAuctionClick");
        Btn(c, "Back", "НАЗАД", m, "GoBackClick");
    }

    private static void Auction()
    {
        Auction a = Script<Auction>(out GameObject c);
        a.mainCanvas = c;
        a.loader = Loader();
        AuctionStretch s = Go("AuctionStretch", c).AddComponent<AuctionStretch>();
        s.mainCanvas = c;
        s.refPointPanel = Sized(Go("RefPointPanel", c), 1280, 720);
        a.LotDescrText = Label(c, "LotDescrText", "");
        s.stepNumPanel = Go("StepNumPanel", c);
        a.StepText = Label(s.stepNumPanel, "StepText", "");
        s.startPricePanel = Go("StartPricePanel", c);
        a.StartPriceText = Label(s.startPricePanel, "StartPriceText", "");
        a.StartPriceToText = Label(s.startPricePanel, "StartPriceToText", "");
        s.stepPercPanel = Go("StepPercPanel", c);
        a.StepPercText = Label(s.stepPercPanel, "StepPercText", "");
        a.StepPercToText = Label(s.stepPercPanel, "StepPercToText", "");
        s.endPricePanel = Go("EndPricePanel", c);
        a.EndPriceText = Label(s.endPricePanel, "EndPriceText", "");
        a.EndPriceToText = Label(s.endPricePanel, "EndPriceToText", "");
        s.panelApplicants = Go("PanelApplicants", c);
        a.canvas = Sized(Go("ApplicantsContent", s.panelApplicants), 1220, 120);
        s.historyPanel = Go("HistoryPanel", c);
        a.historyCanvas = Sized(Go("HistoryContent", s.historyPanel), 510, 400);
        a.scroll = Go("Scrollbar", s.historyPanel).AddComponent<Scrollbar>();
        s.textPanel = Go("TextPanel", c);
        a.AuctionistText = Label(s.textPanel, "AuctionistText", "");
        a.EndStep = Btn(c, "EndStep", "", a, "EndStepClick");
        a.CancelStepBtn = Btn(c, "CancelStepBtn", "ОТМЕНИТЬ ШАГ", a, "CancelStepClick");
        s.btnBack = a.CancelStepBtn.gameObject;
        s.btnQuit = Btn(c, "Quit", "ВЫЙТИ", a, "QuitAuction").gameObject;
        GameObject applicant = Engine.Asset("Applicant");
        applicant.tag = "BtnApplicant";
        a.Applicant = applicant.AddComponent<Button>();
        GameObject numImg = Go("NumImg", applicant);
        numImg.AddComponent<Image>().color = Color.red;
        Label(numImg, "Num", "");
        Label(applicant, "BtnApplicantText", "");
        a.historyStepPanel = StepPanel("HistoryStepPanel", "HistorySmallPanel", true);
        a.CancelPopup = Popup("CancelPopup", "PopUpText", "Отменить последний шаг аукциона?");
        Btn(a.CancelPopup, "Ok", "ДА");
        a.QuitPopup = Popup("QuitPopup", "Text", "Выйти из аукциона?");
        Btn(a.QuitPopup, "OkDelete", "ВЫЙТИ БЕЗ СОХРАНЕНИЯ");
        Btn(a.QuitPopup, "OkSave", "СОХРАНИТЬ И ВЫЙТИ");
    }

    private static void FinalScene()
    {
        FinalSceneManager m = Script<FinalSceneManager>(out GameObject c);
        m.canvas = c;
        m.preLoader = Loader();
        m.FinalText = Label(c, "FinalText", "");
        m.GoToLotsAndSaveData = Btn(c, "GoToLotsAndSaveData", "СОХРАНИТЬ И ПЕРЕЙТИ К ЛОТАМ", m, "GoToLotsAndSaveClick").gameObject;
        m.ili = Label(c, "ili", "или").gameObject;
        Btn(c, "GoToMain", "В ГЛАВНОЕ МЕНЮ БЕЗ СОХРАНЕНИЯ", m, "GoToMainBttnClick");
        Btn(c, "Cancel", "ВЕРНУТЬСЯ К ЛОТАМ", m, "GoToLotsAndCancelClick");
    }

    private static void HistoryAuctionLots()
    {
        HistoryAuctionLots m = Script<HistoryAuctionLots>(out GameObject c);
        m.mainCanvas = c.GetComponent<Canvas>();
        m.canvas = List(c, out m.scroll);
        m.selectLotPanel = LotPanel("SelectLotPanel");
        m.popUp = Popup("PopUp", "Text", "Удалить историю всех аукционов?");
        Btn(m.popUp, "Ok", "ДА", m.popUp.GetComponent<PopUp>(), "DestroyHistoryData");
        Btn(c, "DeleteData", "ОЧИСТИТЬ ИСТОРИЮ", m, "ClearData");
        Btn(c, "Cancel", "К ОРГАНИЗАТОРАМ", m, "GoBackClick");
        Btn(c, "Back", "В ГЛАВНОЕ МЕНЮ", c.AddComponent<Buttons>(), "GoToMainBttnClick");
    }

    private static void HistoryAuctionLot()
    {
        HistoryAuctionLot m = Script<HistoryAuctionLot>(out GameObject c);
        m.mainCanvas = c;
        m.H1 = Label(c, "H1", "");
        m.Canvas = List(c, out m.scroll);
        m.loader = Loader();
        m.preLoader = Loader();
        m.StepPanel = StepPanel("StepPanel", "Stretched", false);
        m.EmailPopup = Popup("EmailPopup", "Text", "Email:");
        Field(m.EmailPopup, "Email");
        Btn(m.EmailPopup, "Ok", "ОТПРАВИТЬ");
        m.FilePopup = Popup("FilePopup", "Text", "", false);
        Btn(m.FilePopup, "Ok", "OK", m.FilePopup.GetComponent<PopUp>(), "CancelClick");
        m.ExportBtn = Btn(c, "Export", "СОХРАНИТЬ В ФАЙЛ", m, "ExportClick");
        m.EmailBtn = Btn(c, "Email", "ОТПРАВИТЬ НА EMAIL", m, "EmailClick");
        Btn(c, "Back", "НАЗАД", m, "GoBackClick");
    }

    private static void Settings()
    {
        Settings m = Script<Settings>(out GameObject c);
        m.stepRate = Field(c, "StepRate");
        m.alertText = Label(c, "alertText", "Введите число");
        m.alertText.enabled = false;
        Btn(c, "Back", "НАЗАД", m, "GoToMain");
        AddEventSystem();
    }

    private static void About()
    {
        About m = Script<About>(out GameObject c);
        m.scroll = Go("Scrollbar", c).AddComponent<Scrollbar>();
        Buttons buttons = c.AddComponent<Buttons>();
        Btn(c, "Back", "НАЗАД", buttons, "GoToMainBttnClick");
        Btn(c, "Site", "САЙТ", buttons, "GoToSite");
    }
}
