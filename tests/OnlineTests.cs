/*
 * Runs the app against a Server that each test creates in its constructor and disposes afterwards,
 * and checks the paths that need the service. These are sign-in and its stored token, the update
 * notice, organisers, lots and applicants downloaded, attendance and numbers sent back, auction
 * results posted, and history emailed. Tests switch UserLogin.APP_PATH to App.ClosedUrl() mid-run
 * to show which screens still work from local data. ServiceLot reads what the service holds, so a
 * test can check what the app uploaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance per test and calls Dispose after it, so no two tests share a server
/// or url.
/// </summary>
public class OnlineTests : IDisposable
{
    private readonly Server server;
    private readonly string url;

    public OnlineTests()
    {
        server = App.Serve(out url);
    }

    public void Dispose()
    {
        server.Dispose();
    }

    /// <summary>
    /// Starts at the login form and signs in, returning the screen after Login. The login is typed
    /// with a trailing space, and the stored email is expected without it.
    /// </summary>
    private string SignIn(string password = "auction")
    {
        App.Start(url);
        return App.Do("type LoginInputField organizer@example.com ", "type PasswordInputField " + password, "click Login");
    }

    /// <summary>
    /// The lot as the web service now holds it.
    /// </summary>
    private JSONNode ServiceLot(int lotId)
    {
        // Fetches all organisers with the signed-in client headers and flattens their Lots. Single
        // throws unless exactly one lot has the id.
        JSONNode organizers = JSON.Parse(new WWW(url + "api/Organizer67/GetOrganizer67", null, UserLogin.client()).text);
        return organizers.SelectMany(o => o["Lots"]).Single(l => l["LotId"].AsInt == lotId);
    }

    /// <summary>
    /// A wrong password shows the login error without the loader, and the right one stores email
    /// and token in the user database. With the server disposed, sign-in reports a connection
    /// error.
    /// </summary>
    [Fact]
    public void SignInSavesTheTokenOrSaysWhatWentWrong()
    {
        string wrong = SignIn("wrong");
        Assert.Contains("errorLabel: Ошибка при вводе логина или пароля", wrong);
        Assert.DoesNotContain("Loader", wrong);
        Assert.StartsWith("== MainMenu", SignIn());
        Assert.True(UserLogin.autorized);
        Assert.Equal("organizer@example.com", new DataService(SaveLoadUser.userDB).GetUserData().Email);
        Assert.Equal(UserLogin.Token, new DataService(SaveLoadUser.userDB).GetUserData().Token);
        server.Dispose();
        string down = SignIn();
        Assert.Contains("errorLabel: Ошибка подключения", down);
        Assert.DoesNotContain("Loader", down);
    }

    /// <summary>
    /// Signed in, StartAuction and History open the online screens. A restart with the same server
    /// and data keeps the sign-in. A restart against another server drops it, and StartAuction
    /// falls back to the offline lot editor.
    /// </summary>
    [Fact]
    public void SavedSignInIsCheckedAndKeptAcrossStarts()
    {
        SignIn();
        Assert.StartsWith("== SelectAuction", App.Do("click StartAuction"));
        Assert.StartsWith("== HistoryAuctions", App.Do("click Back", "click History"));
        App.Start(url, "MainMenu", App.Data);
        Assert.True(UserLogin.autorized);
        Assert.Equal("organizer@example.com", UserLogin.UserName);
        using Server other = App.Serve(out string otherUrl);
        App.Start(otherUrl, "MainMenu", App.Data);
        Assert.False(UserLogin.autorized);
        Assert.StartsWith("== EnterLots", App.Do("click StartAuction"));
    }

    /// <summary>
    /// A server reporting a newer version triggers the update notice. Cancel hides it, it also
    /// shows under a Russian culture, and Ok asks to quit.
    /// </summary>
    [Fact]
    public void ANewerVersionShowsTheUpdatePopup()
    {
        using Server newer = App.Serve(out string newerUrl, "0.5");
        string menu = App.Start(newerUrl, "MainMenu");
        Assert.Contains("Доступна новая версия программы", menu);
        Assert.DoesNotContain("Доступна новая версия программы", App.Do("click Cancel"));
        App.InRussian(() => Assert.Contains("Доступна новая версия программы", App.Start(newerUrl, "MainMenu")));
        App.Do("click Ok");
        Assert.True(Engine.QuitRequested);
    }

    /// <summary>
    /// Organisers with lots are yellow and show a date or a no-date text, and one without lots is
    /// red with a disabled button. One lot in the service data is not listed. With APP_PATH
    /// switched, going back and in still lists the organisers.
    /// </summary>
    [Fact]
    public void OrganisersAreListedAndLeadToLotsAndApplicants()
    {
        SignIn();
        string list = App.Do("click StartAuction", "click Update");
        Assert.Contains("(yellow)\n      AuctionInfo: ООО \"Организатор торгов\" (дата аукциона: 25.12.2026)", list);
        Assert.Contains("AuctionInfo: МУП \"Городское имущество\" (дата аукциона: 15.01.2027)", list);
        Assert.Contains("(red)\n      AuctionInfo: ГКУ \"Фонд имущества\" (дата аукциона: нет даты)\n      Button: <Нет загруженныx лотов> (disabled)", list);
        string lots = App.Do("click Button");
        Assert.Contains("ЛОТ №3", lots);
        Assert.DoesNotContain("Киоск", lots);
        Assert.Contains("ПРЕТЕНДЕНТЫ НА ЛОТ №1", App.Do("click Button"));
        UserLogin.APP_PATH = App.ClosedUrl();
        Assert.Contains("AuctionInfo: МУП \"Городское имущество\"", App.Do("click Back", "key Escape", "key Escape", "click StartAuction"));
    }

    /// <summary>
    /// Four temp rows are seeded across lots 101, 102, 201 and 202, and after the download only lot
    /// 102's row is expected to remain.
    /// </summary>
    [Fact]
    public void DownloadDropsSavedAuctionsThatNoLongerFit()
    {
        SignIn();
        DataService ds = App.Db;
        ds.CreateDB();
        ds.InsertAuctionTemp(new List<AuctionTemp> { new AuctionTemp { BuildingId = 101, StepNum = 1, StartPrice = 99000, ApplicantId = 1, ApplicantType = 0 } });
        ds.InsertAuctionTemp(new List<AuctionTemp> { new AuctionTemp { BuildingId = 102, StepNum = 1, StartPrice = 50000, ApplicantId = 3, ApplicantType = 1 } });
        ds.InsertAuctionTemp(new List<AuctionTemp> { new AuctionTemp { BuildingId = 201, StepNum = 1, StartPrice = 10000, ApplicantId = 5, ApplicantType = 0 } });
        ds.InsertAuctionTemp(new List<AuctionTemp> { new AuctionTemp { BuildingId = 202, StepNum = 1, StartPrice = 15000, ApplicantId = 6, ApplicantType = 2 } });
        App.Do("click StartAuction");
        Assert.Equal(new[] { 102 }, ds.GetAllAuctionTemp().Select(t => t.BuildingId));
    }

    /// <summary>
    /// Absent applicants are red and present ones green, and marking the second present gives it
    /// number 4. Starting the auction gives one bid button per present applicant, named by type and
    /// number. Attendance reaches both the service and the local database. A number change keeps
    /// the screen while APP_PATH is switched and is sent once it is restored.
    /// </summary>
    [Fact]
    public void AttendanceIsStoredSentAndOnlyThePresentBid()
    {
        SignIn();
        string applicants = App.Do("click StartAuction", "click Button", "click Button");
        Assert.Contains("ApplicantDescription: [ИП Петров П. П.]", applicants);
        Assert.Contains("AllowedText: НЕ ДОПУЩЕН", applicants);
        Assert.Contains("Attended: (#9D2121) <ОТСУТСТВУЕТ>", applicants);
        Assert.Contains("GoToAuction: <НАЧАТЬ АУКЦИОН>", applicants);
        string present = App.Do("click Attended#2");
        Assert.Contains("Attended: (#158F08) <ПРИСУТСТВУЕТ>", present);
        Assert.Contains("ApplicantNum: [4]", present);
        Assert.Contains("GoToAuction: <СОХРАНИТЬ ДАННЫЕ>", App.Do("click Attended#2", "click Attended#3", "click Attended#4"));
        string auction = App.Do("click Attended#3", "click Attended#2", "click GoToAuction");
        Assert.StartsWith("== Auction", auction);
        Assert.Equal(new[] { "Applicant-1", "ApplicantIndivid-2", "ApplicantIndividFirm-1" }, GameObject.FindGameObjectsWithTag("BtnApplicant").Select(b => b.name).OrderBy(n => n));
        JSONNode sidorov = ServiceLot(101)["Applicants"].Single(a => a["Name"].Value.StartsWith("Сидоров"));
        Assert.True(sidorov["Attended"].AsBool);
        Assert.False(ServiceLot(101)["Applicants"].Single(a => a["Name"].Value.StartsWith("Иванов"))["Attended"].AsBool);
        Assert.True(App.Db.GetOrganizer(1).Buildings.First().Applicants.Single(a => a.Name.StartsWith("Сидоров")).Attended);
        App.Do("click Quit", "click OkDelete", "click StartAuction", "click Button", "click Button#2", "click Ok", "type ApplicantNum#2 5");
        UserLogin.APP_PATH = App.ClosedUrl();
        Assert.StartsWith("== SelectApplicants", App.Do("click GoToAuction"));
        UserLogin.APP_PATH = url;
        Assert.StartsWith("== Auction", App.Do("click GoToAuction"));
        Assert.Equal(5, ServiceLot(102)["Applicants"].Single(a => a["Name"].Value.StartsWith("Кузнецов"))["ApplicantNumInLot"].AsInt);
    }

    /// <summary>
    /// One bid is made per applicant type and the third is undone, which re-enables its button. The
    /// firm-type bidder then wins at 102000. The service's third step carries only the firm-type
    /// id, with ApplicantId null.
    /// </summary>
    [Fact]
    public void OnlineAuctionOfEveryTypeSendsTheResult()
    {
        SignIn();
        App.Do("click StartAuction", "click Button", "click Button", "click GoToAuction");
        string undone = App.Do("click Applicant-1", "click ApplicantIndivid-1", "click ApplicantIndividFirm-1", "click CancelStepBtn", "click Ok");
        Assert.Contains("ApplicantIndividFirm-1: <>\n", undone);
        Assert.Contains("ApplicantIndivid-1: <> (disabled)", undone);
        string final = App.Do("click EndStep", "click ApplicantIndividFirm-1", "click EndStep");
        Assert.Contains("Карточка №3 / Победитель - ИП Петров П. П. / Цена договора: 102000", final);
        Assert.StartsWith("== SelectLot", App.Do("click GoToLotsAndSaveData"));
        Assert.Equal(3, App.Db.GetOrganizer(1).Buildings.Single(b => b.BuildingId == 101).AuctionSteps.Count);
        JSONNode last = ServiceLot(101)["AuctionSteps"][2];
        Assert.Equal(("1", "null", 102000.0), (last["ApplicantIndividFirmId"].Value, last["ApplicantId"].Value, last["Price"].AsDouble));
    }

    /// <summary>
    /// Two absences leave one participant, so GoToAuction goes straight to the final text offering
    /// that participant the contract.
    /// </summary>
    [Fact]
    public void OneParticipantLeftEndsTheAuctionWithTheContract()
    {
        SignIn();
        string final = App.Do("click StartAuction", "click Button", "click Button", "click Attended#3", "click Attended#4", "click GoToAuction");
        Assert.Contains("не состоялся. / Заключить договор с единственным участником ИП Петров П. П.", final);
    }

    /// <summary>
    /// Online history lists two organisers, disables lots with no admitted or no attended
    /// applicants, and offers a back button but no clear button. The email field is prefilled with
    /// the user's address, and the sent mail carries the lot description. With APP_PATH switched,
    /// both organisers are still listed.
    /// </summary>
    [Fact]
    public void OnlineHistoryListsOrganisersLotsAndEmailsToTheUser()
    {
        SignIn();
        string organisers = App.Do("click History");
        Assert.Equal(2, organisers.Split("AuctionInfo:").Length - 1);
        string lots = App.Do("click Button#2");
        Assert.Contains("<НЕТ НИ ОДНОГО ДОПУЩЕНОГО ПРЕТЕНДЕНТА НА ЛОТ> (disabled)", lots);
        Assert.Contains("<НЕ ЯВИЛСЯ НИ ОДИН ПРЕТЕНДЕНТ НА ЛОТ> (disabled)", lots);
        Assert.Contains("Cancel: <К ОРГАНИЗАТОРАМ>", lots);
        Assert.DoesNotContain("DeleteData", lots);
        lots = App.Do("click Cancel", "click Button");
        Assert.Contains("<1 ПРЕТЕНДЕНТ НА ЛОТ, АУКЦИОН НЕ СОСТОЯЛСЯ> (disabled)", lots);
        string lot = App.Do("click Button#2", "click Email");
        Assert.Contains("ApplicantName: №1 (ООО \"Василек\")", lot);
        Assert.Contains("Email: [organizer@example.com]", lot);
        Assert.Contains("Данные успешно отправлены на organizer@example.com", App.Do("click Ok"));
        Assert.Contains("Склад, ул. Мира, 5", File.ReadAllText(Directory.GetFiles(server.Outbox).Single()));
        UserLogin.APP_PATH = App.ClosedUrl();
        Assert.Equal(2, App.Do("key Escape", "key Escape", "key Escape", "click History").Split("AuctionInfo:").Length - 1);
    }
}
