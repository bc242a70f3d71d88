/*
 * Drives the app without signing in and checks each scene through text. Each test starts the app
 * with App.Start, optionally at a named scene and with seeded lots given as pairs of start price
 * and applicant names. It then sends App.Do command strings such as "click X", "type X value",
 * "key Tab" or "wait 30" and inspects the screen dump that App.Do returns. In that dump a colour
 * shows in parentheses, a field's text in square brackets, a button label in angle brackets, and
 * "(disabled)" or "*selected*" after the element. Stored state is read back through App.Db, and
 * static fields such as Auction.auctionSteps and SelectLot.selectedLot are read or set directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class OfflineTests
{
    [Fact]
    public void StartShowsLoginThenMainMenuAndEscapeQuits()
    {
        Assert.Contains("LoginInputField", App.Start());
        string menu = App.Do("key Escape");
        Assert.StartsWith("== MainMenu", menu);
        Assert.Contains("ver. 0.4", menu);
        Assert.Contains("©2014-" + System.DateTime.Now.Year, menu);
        Assert.DoesNotContain("Доступна новая версия", menu);
        App.Do("key Escape");
        Assert.True(Engine.QuitRequested);
    }

    /// <summary>
    /// A step rate is kept only if it parses as a number, so "abc" keeps the Settings screen with
    /// the alert and "2.5" returns to the menu. The next auction computes its step from that rate:
    /// 2.5% of the seeded 1000 is 25, which the partial match accepts.
    /// </summary>
    [Fact]
    public void SettingsKeepANumberAndTheNextAuctionUsesIt()
    {
        App.Start(scene: "MainMenu");
        Assert.Contains("StepRate: [1]", App.Do("click Settings"));
        string alert = App.Do("type StepRate abc", "click Back");
        Assert.StartsWith("== Settings", alert);
        Assert.Contains("alertText: Введите число", alert);
        Assert.StartsWith("== MainMenu", App.Do("type StepRate 2.5", "click Back"));
        // Seed adds lots to the running app without restarting it.
        App.Seed((1000, new[] { "А", "Б" }));
        Assert.Contains("StepPercText: 2.5%(25", App.Do("click StartAuction", "click GoToApplicants", "click StartAuction"));
    }

    /// <summary>
    /// Rows are added and removed by their numbered buttons, where #2 is the second row. A
    /// non-numeric lot number marks the field red and blocks both saving and moving on. The price
    /// accepts a space as group separator and a comma as decimal mark, so "1 500,50" is stored as
    /// 1500.50 and shown back as 1500.5.
    /// </summary>
    [Fact]
    public void EnterLotsAddsDeletesChecksAndSaves()
    {
        App.Start(scene: "EnterLots");
        Assert.Contains("LotNum: [2]", App.Do("click AddLot"));
        Assert.DoesNotContain("LotNum: [2]", App.Do("click DeleteBttn#2"));
        string red = App.Do("type LotNum x", "type LotDescription Склад", "type LotPrice 1 500,50", "click GoToApplicants");
        Assert.Contains("LotNum: (red) [x]", red);
        Assert.Empty(App.Db.GetBuildingsAI());
        Assert.StartsWith("== EnterSelectLot", App.Do("type LotNum 7", "click GoToApplicants"));
        Assert.Equal((7, "Склад", 1500.50m), App.Db.GetBuildingsAI().Select(b => (b.LotNum, b.Description, b.Price.Value)).Single());
        Assert.Contains("LotPrice: [1500.5]", App.Do("click Back"));
        // Under a Russian culture the comma input must still parse, and the save replaces the one
        // stored lot rather than adding a second.
        App.InRussian(() => App.Do("type LotPrice 1234,56", "click GoToApplicants"));
        Assert.Equal(1234.56m, App.Db.GetBuildingsAI().Single().Price);
    }

    /// <summary>
    /// Temp auction rows are keyed by BuildingId, which is 1 and 2 here in the order the lots were
    /// given. An unparseable price leaves lot 1's row in place, while a real change to 1100 drops
    /// it. Lot 2's row stays because its price was not edited.
    /// </summary>
    [Fact]
    public void ChangingALotsPriceDropsItsSavedAuction()
    {
        App.Start(scene: "EnterLots", lots: App.Lots((1000, new[] { "А", "Б" }), (2000, new[] { "В", "Г" })));
        App.Db.InsertAuctionTemp(new List<AuctionTemp> { new AuctionTemp { BuildingId = 1, StepNum = 1, Price = 1010 } });
        App.Db.InsertAuctionTemp(new List<AuctionTemp> { new AuctionTemp { BuildingId = 2, StepNum = 1, Price = 2020 } });
        App.Do("type LotPrice цена", "click GoToApplicants");
        Assert.Single(App.Db.GetAuctionTemp(1));
        App.Do("type LotPrice 1100", "click GoToApplicants");
        Assert.Empty(App.Db.GetAuctionTemp(1));
        Assert.Single(App.Db.GetAuctionTemp(2));
    }

    /// <summary>
    /// Delete-all opens a confirmation. Cancel closes it and keeps the lot; Ok empties the table
    /// and leaves an empty entry form on the same scene.
    /// </summary>
    [Fact]
    public void ClearDataWipesLotsOnOkOnly()
    {
        App.Start(scene: "EnterLots", lots: App.Lots((1000, new[] { "А", "Б" })));
        Assert.Contains("Удалить все лоты", App.Do("click DeleteData"));
        Assert.DoesNotContain("Удалить все лоты", App.Do("click Cancel"));
        Assert.Single(App.Db.GetBuildingsAI());
        string cleared = App.Do("click DeleteData", "click Ok");
        Assert.StartsWith("== EnterLots", cleared);
        Assert.Contains("LotDescription: []", cleared);
        Assert.Empty(App.Db.GetBuildingsAI());
    }

    /// <summary>
    /// A lot with applicants is green and its button counts them, and a lot without any is red with
    /// a fill-in prompt. Button#2 opens the second lot's applicant editor, and the remaining clicks
    /// walk the neighbouring scenes.
    /// </summary>
    [Fact]
    public void LotListShowsApplicantsAndLeadsOn()
    {
        string list = App.Start(scene: "EnterSelectLot", lots: App.Lots((1000, new[] { "А", "Б" }), (2000, new string[0])));
        Assert.Contains("LotPanel(Clone): (green)", list);
        Assert.Contains("LotInfoText: Лот 1 / Претенденты: А, Б", list);
        Assert.Contains("Button: <Редактировать претендентов(2) >>", list);
        Assert.Contains("LotPanel(Clone): (red)", list);
        Assert.Contains("Нет ни одного претендента", list);
        Assert.Contains("Button: <Заполнить претендентов >>", list);
        Assert.Contains("ДЛЯ ЛОТА №2", App.Do("click Button#2"));
        Assert.StartsWith("== EnterSelectLot", App.Do("click Cancel"));
        Assert.StartsWith("== SelectLot", App.Do("click StartAuction"));
        Assert.StartsWith("== EnterLots", App.Do("click Back", "click Back"));
    }

    /// <summary>
    /// After the third row is removed, a non-numeric number in row 2 turns it red and Save writes
    /// nothing. Once it is fixed, both applicants are stored as 1 and 2 and the lot list shows
    /// them.
    /// </summary>
    [Fact]
    public void EnterApplicantsAddsDeletesChecksAndSaves()
    {
        App.Start(scene: "EnterSelectLot", lots: App.Lots((1000, new string[0])));
        App.Do("click Button", "type ApplicantDescription А", "click AddApplicant", "click AddApplicant", "type ApplicantDescription#2 Б");
        string red = App.Do("click DeleteBttn#3", "type ApplicantNum#2 два", "click Save");
        Assert.Contains("ApplicantNum: (red) [два]", red);
        Assert.Empty(App.Db.GetBuildingsAI().Single().Applicants);
        Assert.Contains("Претенденты: А, Б", App.Do("type ApplicantNum#2 2", "click Save"));
        Assert.Equal(new[] { (1, "А"), (2, "Б") }, App.Db.GetBuildingsAI().Single().Applicants.Select(a => (a.ApplicantNumInLot, a.Name)));
    }

    /// <summary>
    /// One stored step gives lot 1 a history. Cancel drops an edit without asking, whereas Save
    /// asks first. Ok then writes the change, replacing the first name А with В, and deletes the
    /// lot's steps.
    /// </summary>
    [Fact]
    public void SavingApplicantsOfALotWithHistoryAsksFirstAndCancelKeepsThem()
    {
        App.Start(scene: "EnterSelectLot", lots: App.Lots((1000, new[] { "А", "Б" })));
        App.Db.InsertStepsAuction(new List<AuctionStep> { App.Step(1, 1, 1010, 1) });
        App.Do("click Button", "type ApplicantDescription В");
        Assert.StartsWith("== EnterSelectLot", App.Do("click Cancel"));
        Assert.Contains("Претенденты: А, Б", Player.Screen());
        string ask = App.Do("click Button", "type ApplicantDescription В", "click Save");
        Assert.Contains("имеется история хода аукциона", ask);
        Assert.Contains("ДА, СОХРАНИТЬ ИЗМЕНЕНИЯ И УДАЛИТЬ ИСТОРИЮ АУКЦИОНА", ask);
        Assert.Contains("Претенденты: В, Б", App.Do("click Ok"));
        Assert.Empty(App.Db.GetBuildingsAI().Single().AuctionSteps);
    }

    /// <summary>
    /// There are four lots, one per status. Lot 1 has a stored step and is finished and green; lot
    /// 2 has a current temp row and is unfinished and yellow; lot 3 has no applicants and lot 4
    /// only one, and both are disabled. Splitting on the panel name and skipping the text before
    /// the first panel gives one string per lot, in order. The first Button belongs to the finished
    /// lot, so it asks to re-run, and Ok opens that lot's auction.
    /// </summary>
    [Fact]
    public void SelectLotColoursLotsByStatusAndAsksToHoldAFinishedOneAgain()
    {
        App.Start(scene: "MainMenu", lots: App.Lots((1000, new[] { "А", "Б" }), (2000, new[] { "В", "Г" }), (3000, new string[0]), (4000, new[] { "Д" })));
        App.Db.InsertStepsAuction(new List<AuctionStep> { App.Step(1, 1, 1010, 1) });
        App.Db.InsertAuctionTemp(new List<AuctionTemp> { new AuctionTemp { BuildingId = 2, StepNum = 1, Price = 2020, CurrentData = true } });
        string list = App.Do("click StartAuction", "click GoToApplicants", "click StartAuction");
        string[] panels = list.Split("SelectLotPanel(Clone): ").Skip(1).ToArray();
        Assert.StartsWith("(green)", panels[0]);
        Assert.Contains("<АУКЦИОН ПО ЛОТУ ЗАВЕРШЕН>", panels[0]);
        Assert.StartsWith("(yellow)", panels[1]);
        Assert.Contains("<АУКЦИОН ПО ЛОТУ НЕ ЗАВЕРШЕН>", panels[1]);
        Assert.Contains("(red)", panels[2]);
        Assert.Contains("<НЕТ НИ ОДНОГО ПРЕТЕНДЕНТА НА ЛОТ> (disabled)", panels[2]);
        Assert.Contains("<1 ПРЕТЕНДЕНТ НА ЛОТ, АУКЦИОН НЕ СОСТОЯЛСЯ> (disabled)", panels[3]);
        Assert.Contains("Провести повторно?", App.Do("click Button"));
        Assert.Contains("LotDescrText: Лот №1", App.Do("click Ok"));
    }

    /// <summary>
    /// With exactly one unfinished lot, StartAuction skips the lot list and opens the auction.
    /// </summary>
    [Fact]
    public void ASingleUnfinishedLotOpensItsAuctionByItself()
    {
        App.Start(scene: "EnterSelectLot", lots: App.Lots((1000, new[] { "А", "Б" })));
        Assert.StartsWith("== Auction", App.Do("click StartAuction"));
    }

    /// <summary>
    /// Worked numbers at the default 1%: 1% of 1234.56 is 12.3456, shown as 12.35. The first end
    /// price is therefore 1234.56 + 12.35 = 1246.91, and a second step gives 1259.26.
    /// </summary>
    [Fact]
    public void AuctionRecordsStepsRaisesThePriceAndUndoes()
    {
        string auction = App.Start(scene: "SelectLot", lots: App.Lots((1234.56m, new[] { "А", "Б" })));
        Assert.Contains("StartPriceText: 1234.56", auction);
        Assert.Contains("StartPriceToText: Одна тысяча двести тридцать четыре рубля 56 копеек", auction);
        Assert.Contains("StepPercText: 1%(12.35)", auction);
        Assert.Contains("StepPercToText: Двенадцать рублей 35 копеек", auction);
        Assert.Contains("EndPriceText: 1246.91", auction);
        Assert.Contains("составляет Одна тысяча двести сорок шесть рублей девяносто одна копейка", auction);
        // A bidder who has just bid is disabled and named on screen, and the end-step button then
        // offers to finish the auction.
        string bid = App.Do("click Applicant-1");
        Assert.Contains("Applicant-1: <> (disabled)", bid);
        Assert.Contains("ApplicantName: №1 (А)", bid);
        Assert.Contains("EndStep: <Завершить шаг и закончить аукцион>", bid);
        string next = App.Do("click Applicant-2", "click EndStep", "click Applicant-2");
        Assert.Contains("StepText: 2", next);
        Assert.Contains("EndPriceText: 1259.26", next);
        // Each undo needs an Ok. Two undos return to step 1 and its price and re-enable
        // Applicant-2, and the trailing newline rules out a following "(disabled)". One step is
        // left in memory.
        string undone = App.Do("click CancelStepBtn", "click Ok", "click CancelStepBtn", "click Ok");
        Assert.Contains("StepText: 1", undone);
        Assert.Contains("EndPriceText: 1246.91", undone);
        Assert.Contains("Applicant-2: <>\n", undone);
        Assert.Single(global::Auction.auctionSteps);
    }

    /// <summary>
    /// "wait 30" lets play time pass, after which the four bids so far are expected in lot 1's temp
    /// table. Quit with OkSave keeps them, and on return Ok resumes at step 2 with price 1000 + 10
    /// + 10 = 1020. Quit with OkDelete then empties the temp table.
    /// </summary>
    [Fact]
    public void AuctionProgressIsSavedResumedOrDropped()
    {
        App.Start(scene: "SelectLot", lots: App.Lots((1000, new[] { "А", "Б" })));
        App.Do("click Applicant-1", "click Applicant-2", "click EndStep", "click Applicant-1", "wait 30");
        Assert.Equal(4, App.Db.GetAuctionTemp(1).Count());
        App.Do("click Applicant-2", "click Quit");
        Assert.StartsWith("== MainMenu", App.Do("click OkSave"));
        string resumed = App.Do("click StartAuction", "click GoToApplicants", "click StartAuction", "click Ok");
        Assert.Contains("StepText: 2", resumed);
        Assert.Contains("EndPriceText: 1020", resumed);
        Assert.Equal(4, global::Auction.auctionSteps.Count);
        Assert.StartsWith("== MainMenu", App.Do("click Quit", "click OkDelete"));
        Assert.Empty(App.Db.GetAuctionTemp(1));
    }

    /// <summary>
    /// Two steps of 10 on a start of 1000 make the last card raised win at 1020. Saving marks the
    /// lot finished and stores the three bids in order. A re-run left through GoToMain keeps those
    /// three stored steps.
    /// </summary>
    [Fact]
    public void FinalSceneShowsTheWinnerAndSavesTheSteps()
    {
        App.Start(scene: "SelectLot", lots: App.Lots((1000, new[] { "А", "Б" })));
        string final = App.Do("click Applicant-1", "click Applicant-2", "click EndStep", "click Applicant-2", "click EndStep");
        Assert.Contains("FinalText: Аукцион по лоту 1 завершен / Последнее предложение о цене договора: / Карточка №2 / Победитель - Б / Цена договора: 1020 (Одна тысяча двадцать рублей 00 копеек)", final);
        Assert.Contains("<АУКЦИОН ПО ЛОТУ ЗАВЕРШЕН>", App.Do("click GoToLotsAndSaveData"));
        Assert.Equal(new[] { 1, 2, 2 }, App.Db.GetBuildingsAI().Single().AuctionSteps.Select(s => s.ApplicantId.Value));
        App.Do("click Button", "click Ok", "click Applicant-1", "click EndStep");
        Assert.StartsWith("== MainMenu", App.Do("click GoToMain"));
        Assert.Equal(3, App.Db.GetBuildingsAI().Single().AuctionSteps.Count);
    }

    /// <summary>
    /// FinalScene is started directly, after setting the static lot choice and an empty step list.
    /// A lot with one applicant ends without an auction, offers that applicant the contract and has
    /// no save button.
    /// </summary>
    [Fact]
    public void FinalSceneWithOneParticipantOffersTheContract()
    {
        App.Start(scene: "MainMenu", lots: App.Lots((1000, new[] { "А" })));
        SelectLot.selectedLot = 1;
        global::Auction.auctionSteps = new List<AuctionStep>();
        Player.Start(App.Data, App.ClosedUrl(), "FinalScene");
        string final = Player.Screen();
        Assert.Contains("FinalText: Аукцион по лоту №1 не состоялся. / Заключить договор с единственным участником А", final);
        Assert.DoesNotContain("GoToLotsAndSaveData", final);
    }

    /// <summary>
    /// The first start has no lots, and opening, clearing and leaving the empty history must print
    /// no exception. The second start stores a step for lot 1 only, so only lot 1 gets a view
    /// button. The offline list has no organiser button, and clearing deletes the stored steps.
    /// </summary>
    [Fact]
    public void HistoryListsLotsOpensAFinishedOneAndClears()
    {
        App.Start(scene: "MainMenu");
        Assert.DoesNotContain("Exception", App.Printed("click History"));
        string empty = Player.Screen();
        Assert.Contains("DeleteData: <ОЧИСТИТЬ ИСТОРИЮ>", empty);
        Assert.Contains("Back: <В ГЛАВНОЕ МЕНЮ>", empty);
        Assert.DoesNotContain("К ОРГАНИЗАТОРАМ", empty);
        Assert.DoesNotContain("Exception", App.Printed("click DeleteData", "click Ok", "click Back"));
        Assert.StartsWith("== MainMenu", Player.Screen());

        App.Start(scene: "MainMenu", lots: App.Lots((1000, new[] { "А", "Б" }), (2000, new[] { "В", "Г" })));
        App.Db.InsertStepsAuction(new List<AuctionStep> { App.Step(1, 1, 1010, 1) });
        string history = App.Do("click History");
        Assert.StartsWith("== HistoryAuctionLots", history);
        Assert.Contains("<ПОСМОТРЕТЬ ИСТОРИЮ ПРОВЕДЕНИЯ >>", history);
        Assert.Contains("<АУКЦИОН НЕ ПРОВЕДЕН> (disabled)", history);
        Assert.DoesNotContain("Cancel", history);
        Assert.StartsWith("== HistoryAuctionLot", App.Do("click Button", "click Back"));
        Assert.DoesNotContain("ПОСМОТРЕТЬ ИСТОРИЮ", App.Do("click DeleteData", "click Ok"));
        Assert.Empty(App.Db.GetBuildingsAI()[0].AuctionSteps);
    }

    /// <summary>
    /// The third step has no bidder. The view shows 1020 as end price, which is step 2's price and
    /// not step 3's 1030. Export writes a single file into the Аукционы folder under App.Data,
    /// where the bidderless step is written as nobody raising a card.
    /// </summary>
    [Fact]
    public void LotHistoryShowsStepsAndExportsThem()
    {
        App.Start(scene: "MainMenu", lots: App.Lots((1000, new[] { "А", "Б" })));
        App.Db.InsertStepsAuction(new List<AuctionStep> { App.Step(1, 1, 1010, 1), App.Step(1, 2, 1020, 2), App.Step(1, 3, 1030, null) });
        string steps = App.Do("click History", "click Button");
        Assert.Contains("H1: ХОД АУКЦИОНА ПО ЛОТУ №1(1000 Р)", steps);
        Assert.True(steps.IndexOf("StepNumText: Шаг 1") < steps.IndexOf("StepNumText: Шаг 2"));
        Assert.Contains("EndPrice: 1020 руб", steps);
        Assert.Contains("ApplicantName: №2 (Б)", steps);
        string saved = App.Do("click Export");
        string file = Directory.GetFiles(Path.Combine(App.Data, "Аукционы")).Single();
        Assert.Contains("Файл сохранен в папке " + file, saved);
        Assert.Contains("Карточка №1 (А)\n", File.ReadAllText(file));
        Assert.Contains("Никто не поднял карточку", File.ReadAllText(file));
    }

    /// <summary>
    /// The test runs its own Server and starts the app against it. An invalid address marks the
    /// field red, and a valid one sends the history, which the server writes as a file into its
    /// outbox with the backslash in a name kept. Once the server is disposed, the same send reports
    /// an error.
    /// </summary>
    [Fact]
    public void LotHistoryIsEmailedThroughTheWebService()
    {
        using Server server = App.Serve(out string url);
        App.Start(url, "MainMenu", lots: App.Lots((1000, new[] { "А", "Б\\В" })));
        App.Db.InsertStepsAuction(new List<AuctionStep> { App.Step(1, 1, 1010, 2) });
        Assert.Contains("Email: (red) [нет]", App.Do("click History", "click Button", "click Email", "type Email нет", "click Ok"));
        Assert.Contains("Данные успешно отправлены на buyer@example.com", App.Do("type Email buyer@example.com", "click Ok"));
        string mail = File.ReadAllText(Directory.GetFiles(server.Outbox).Single());
        Assert.Contains("To: buyer@example.com", mail);
        Assert.Contains("Лот №1, Лот 1", mail);
        Assert.Contains("№2 Б\\В", mail);
        server.Dispose();
        Assert.Contains("Ошибка отправки данных на почту", App.Do("click Ok", "click Email", "type Email buyer@example.com", "click Ok"));
    }

    /// <summary>
    /// Site is expected to print an OpenURL line, and the About scrollbar to sit at value 1.
    /// </summary>
    [Fact]
    public void AboutGoesBackAndShowsTheSite()
    {
        App.Start(scene: "MainMenu");
        Assert.Contains("OpenURL https://auction-docs.example/", App.Printed("click About", "click Site"));
        Assert.Equal(1, GameObject.Find("Scrollbar").GetComponent<UnityEngine.UI.Scrollbar>().value);
        Assert.StartsWith("== MainMenu", App.Do("click Back"));
    }

    /// <summary>
    /// Tab moves the selection to the next field: login to password, and on Settings the rate to
    /// Back; Tab with nothing selected must not throw. Loading Auction directly shows one Loader,
    /// rotated after the first frame and gone after 0.1 s.
    /// </summary>
    [Fact]
    public void TabMovesToTheNextFieldAndTheLoaderSpinsWhileLoading()
    {
        App.Start();
        Assert.Contains("PasswordInputField: []  *selected*", App.Do("type LoginInputField user", "key Tab"));
        App.Start(scene: "Settings");
        Assert.DoesNotContain("Exception", App.Printed("key Tab"));
        Assert.Contains("Back: <НАЗАД>  *selected*", App.Do("type StepRate 2", "key Tab"));
        App.Seed((1000, new[] { "А", "Б" }));
        SelectLot.selectedLot = 1;
        Engine.Load("Auction");
        Engine.Frame();
        Assert.True(GameObject.FindGameObjectsWithTag("Loader").Single().transform.eulerAngles.z < 0);
        Engine.Run(0.1f);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Loader"));
    }

    /// <summary>
    /// The flag reads true on a fresh data directory and false after Save, also after a restart
    /// that reuses App.Data.
    /// </summary>
    [Fact]
    public void TutorialFlagIsTrueUntilSavedAcrossRestarts()
    {
        App.Start(scene: "MainMenu");
        Assert.True(new SaveLoadTutorial().Load());
        new SaveLoadTutorial().Save();
        App.Start(scene: "MainMenu", data: App.Data);
        Assert.False(new SaveLoadTutorial().Load());
    }
}
