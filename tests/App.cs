using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as the Player does, each time with a new data folder and the scripts' static
/// state as at a new start; the engine stand-in is static, so tests run one at a time.
/// </summary>
static class App
{
    public static string Data;

    public static string Start(string server = null, string scene = "Login", string data = null, params (decimal price, string[] applicants)[] lots)
    {
        UserLogin.Token = null;
        UserLogin.UserName = null;
        UserLogin.ExpirationDate = default;
        UserLogin.autorized = false;
        Settings.StepRate = 1;
        SelectLot.selectedLot = EnterSelectLot.selectedLot = HistoryAuctionLots.selectedLot = 0;
        SelectAuctionManager.selectedOrg = null;
        HistoryAuctions.selectedOrg = null;
        Data = data ?? Path.Combine(Path.GetTempPath(), "auction-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Data);
        Application.persistentDataPath = Data;
        Seed(lots);
        Player.Start(Data, server ?? ClosedUrl(), scene);
        return Player.Screen();
    }

    /// <summary>
    /// Types the commands as a user does, each one taken, and returns the screen after the last.
    /// </summary>
    public static string Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.Equal("", Player.Do(command));
        }
        return Player.Screen();
    }

    /// <summary>
    /// Types the commands as Do does and returns what the program wrote to standard output and error.
    /// </summary>
    public static string Printed(params string[] commands)
    {
        StringWriter printed = new StringWriter();
        TextWriter output = Console.Out, error = Console.Error;
        Console.SetOut(printed);
        Console.SetError(printed);
        try
        {
            Do(commands);
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }
        return printed.ToString();
    }

    /// <summary>
    /// Runs the action as on a machine set to Russian, where the decimal separator is a comma.
    /// </summary>
    public static void InRussian(Action action)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        try
        {
            action();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// A loopback address where nothing listens.
    /// </summary>
    public static string ClosedUrl()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    public static Server Serve(out string url, string version = "0.4")
    {
        url = ClosedUrl();
        string dataFile = Path.Combine(Path.GetTempPath(), "auction-data-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(dataFile, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")).Replace("\"version\": \"0.4\"", "\"version\": \"" + version + "\""));
        Server server = new Server(dataFile, dataFile + ".outbox");
        server.Start(url);
        return server;
    }

    public static DataService Db => new DataService(MainMenuManager.dbName);

    public static (decimal price, string[] applicants)[] Lots(params (decimal price, string[] applicants)[] lots)
    {
        return lots;
    }

    /// <summary>
    /// Stores offline lots as the entry screens do: each with its price and applicant names. Without
    /// lots the data folder stays as new, with no tables.
    /// </summary>
    public static void Seed(params (decimal price, string[] applicants)[] lots)
    {
        if (lots.Length == 0)
        {
            return;
        }
        DataService ds = Db;
        ds.CreateDB();
        List<Building> buildings = lots.Select((lot, i) => new Building { BuildingId = i + 1, LotNum = i + 1, Description = "Лот " + (i + 1), Price = lot.price }).ToList();
        ds.UpdateBuildingsAI(buildings);
        for (int i = 0; i < lots.Length; i++)
        {
            buildings[i].Applicants = lots[i].applicants.Select((name, j) => new Organizer67Applicant { Id = j + 1, ApplicantNumInLot = j + 1, Name = name }).ToList();
            ds.UpdateApplicantsAI(buildings[i]);
        }
    }

    public static AuctionStep Step(int buildingId, int stepNum, decimal price, int? applicantId)
    {
        return new AuctionStep { BuildingId = buildingId, StepNum = stepNum, StartPrice = 1000, StepPerc = 1, StepPrice = 10, Price = price, Time = DateTime.Now, ApplicantId = applicantId, ApplicantType = applicantId == null ? null : 0 };
    }
}
