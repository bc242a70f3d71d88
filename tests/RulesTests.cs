/*
 * Tests the layers under the scenes. DataService stores and reads organisers, lots, applicants and
 * steps, AuctionSettings keeps the step rate, and RuDateAndMoneyConverter writes amounts in
 * Russian words. The constructor, which xUnit runs per test, points Application.persistentDataPath
 * at a new temp directory, so databases and settings start empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Docs.Common.NumToTxt;
using UnityEngine;
using Xunit;

public class RulesTests
{
    public RulesTests()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory("auction-db-").FullName;
    }

    /// <summary>
    /// The lot gets one applicant per ApplicantType value, numbered type + 1, with Allowed false
    /// only for ApplicantType.Applicant. After CreateDB the tree reads back intact, including the
    /// organiser without lots. A lot with a step reads back as Finished and the lot without steps
    /// does not.
    /// </summary>
    [Fact]
    public void CreateDbGivesTheSameTreeBack()
    {
        Building lot = new Building { BuildingId = 7, LotNum = 3, Description = "Склад", Price = 1500.5m, Space = 20 };
        foreach (ApplicantType type in Enum.GetValues<ApplicantType>())
        {
            lot.Applicants.Add(new Organizer67Applicant { Id = 1, ApplicantType = type, ApplicantNumInLot = (int)type + 1, Name = type.ToString(), Attended = true, Allowed = type != ApplicantType.Applicant });
        }
        lot.AuctionSteps.Add(new Organizer67AuctionStep { StepNum = 1, Price = 1515.5m, StartPrice = 1500.5m, StepPerc = 1, StepPrice = 15, ApplicantId = 1, ApplicantType = 2, Time = new DateTime(2026, 5, 4, 10, 0, 0) });
        Organizer67 organizer = new Organizer67 { Id = 5, Name = "Организатор", AuctionDateTime = new DateTime(2026, 6, 1) };
        organizer.Buildings.Add(lot);
        organizer.Buildings.Add(new Building { BuildingId = 8, LotNum = 4, Price = 10 });
        DataService ds = new DataService(MainMenuManager.dbName);

        ds.CreateDB(new List<Organizer67> { organizer, new Organizer67 { Id = 6, Name = "Без лотов" } });

        Assert.Equal(new[] { 5, 6 }, ds.GetOrganizers().Select(o => o.Id));
        Organizer67 back = ds.GetOrganizer(5);
        Assert.Equal(("Организатор", new DateTime(2026, 6, 1)), (back.Name, back.AuctionDateTime.Value));
        Building backLot = back.Buildings.Single(b => b.BuildingId == 7);
        Assert.True(backLot.Finished);
        Assert.False(back.Buildings.Single(b => b.BuildingId == 8).Finished);
        Assert.Equal((3, "Склад", 1500.5m), (backLot.LotNum, backLot.Description, backLot.Price.Value));
        Assert.Equal(lot.Applicants.Select(a => (a.ApplicantType, a.ApplicantNumInLot, a.Name, a.Allowed)), backLot.Applicants.Select(a => (a.ApplicantType, a.ApplicantNumInLot, a.Name, a.Allowed)));
        Organizer67AuctionStep step = backLot.AuctionSteps.Single();
        Assert.Equal((1515.5m, 2, 1, new DateTime(2026, 5, 4, 10, 0, 0)), (step.Price, step.ApplicantType.Value, step.ApplicantId.Value, step.Time));
    }

    /// <summary>
    /// UpdateBuildingsAI replaces the lot set. Lot 1, missing from the second call, is removed with
    /// its applicants; lot 2 is updated and keeps its applicant; lot 3 is added. Adding lot 1 back
    /// restores none of its old applicants.
    /// </summary>
    [Fact]
    public void UpdateBuildingsAiInsertsUpdatesAndDeletesWithApplicants()
    {
        DataService ds = new DataService(MainMenuManager.dbName);
        ds.CreateDB();
        ds.UpdateBuildingsAI(new List<Building> { new Building { BuildingId = 1, LotNum = 1, Price = 100 }, new Building { BuildingId = 2, LotNum = 2, Price = 200 } });
        ds.UpdateApplicantsAI(new Building { BuildingId = 1, Applicants = new List<Organizer67Applicant> { new Organizer67Applicant { Id = 1, Name = "А" } } });
        ds.UpdateApplicantsAI(new Building { BuildingId = 2, Applicants = new List<Organizer67Applicant> { new Organizer67Applicant { Id = 1, Name = "Б" } } });

        ds.UpdateBuildingsAI(new List<Building> { new Building { BuildingId = 2, LotNum = 5, Price = 250 }, new Building { BuildingId = 3, LotNum = 3, Price = 300 } });

        List<Building> lots = ds.GetBuildingsAI();
        Assert.Equal(new[] { (2, 5, 250m), (3, 3, 300m) }, lots.Select(b => (b.BuildingId, b.LotNum, b.Price.Value)).OrderBy(b => b.BuildingId));
        Assert.Equal("Б", lots.Single(b => b.BuildingId == 2).Applicants.Single().Name);
        ds.UpdateBuildingsAI(new List<Building> { new Building { BuildingId = 1, LotNum = 1, Price = 100 } });
        Assert.Empty(ds.GetBuildingsAI().Single().Applicants);
    }

    /// <summary>
    /// Writing a step for lot 1 replaces its two stored steps with the one new step, and lot 2's
    /// step is untouched.
    /// </summary>
    [Fact]
    public void InsertStepsAuctionReplacesOneLotsStepsOnly()
    {
        App.Seed((1000, new[] { "А", "Б" }), (2000, new[] { "В", "Г" }));
        DataService ds = App.Db;
        ds.InsertStepsAuction(new List<AuctionStep> { App.Step(1, 1, 1010, 1), App.Step(1, 2, 1020, 2) });
        ds.InsertStepsAuction(new List<AuctionStep> { App.Step(2, 1, 2020, 1) });

        ds.InsertStepsAuction(new List<AuctionStep> { App.Step(1, 1, 1010, 2) });

        List<Building> lots = ds.GetBuildingsAI();
        Assert.Equal(new[] { 2 }, lots[0].AuctionSteps.Select(s => s.ApplicantId.Value));
        Assert.Equal(new[] { 2020m }, lots[1].AuctionSteps.Select(s => s.Price));
    }

    /// <summary>
    /// A stored rate of 0 loads as 1, while 2.5 loads unchanged.
    /// </summary>
    [Fact]
    public void LoadSettingsTurnsAStoredZeroIntoOne()
    {
        new AuctionSettings().SaveSettings(0);
        Assert.Equal(1, new AuctionSettings().LoadSettings());
        new AuctionSettings().SaveSettings(2.5m);
        Assert.Equal(2.5m, new AuctionSettings().LoadSettings());
    }

    /// <summary>
    /// CurrencyToTxt writes kopecks as two digits and CurrencyToTxtFull writes them in words, and
    /// the bool capitalises the first letter. Nouns agree with the number (рубль, рубля, рублей;
    /// тысяча, тысячи, тысяч). 9.999 rounds to ten roubles with 00 kopecks.
    /// </summary>
    [Fact]
    public void MoneyIsWrittenInWordsWithRussianAgreement()
    {
        Assert.Equal("Одна тысяча двести тридцать четыре рубля 56 копеек", RuDateAndMoneyConverter.CurrencyToTxt(1234.56, true));
        Assert.Equal("одна тысяча двести тридцать четыре рубля пятьдесят шесть копеек", RuDateAndMoneyConverter.CurrencyToTxtFull(1234.56, false));
        Assert.Equal("Один рубль 00 копеек", RuDateAndMoneyConverter.CurrencyToTxt(1, true));
        Assert.Equal("Два рубля ноль копеек", RuDateAndMoneyConverter.CurrencyToTxtFull(2, true));
        Assert.Equal("пять рублей 01 копейка", RuDateAndMoneyConverter.CurrencyToTxt(5.01, false));
        Assert.Equal("одиннадцать рублей двенадцать копеек", RuDateAndMoneyConverter.CurrencyToTxtFull(11.12, false));
        Assert.Equal("двадцать один рубль двадцать две копейки", RuDateAndMoneyConverter.CurrencyToTxtFull(21.22, false));
        Assert.Equal("одна тысяча рублей 00 копеек", RuDateAndMoneyConverter.CurrencyToTxt(1000, false));
        Assert.Equal("две тысячи рублей 00 копеек", RuDateAndMoneyConverter.CurrencyToTxt(2000, false));
        Assert.Equal("одиннадцать тысяч четырнадцать рублей 00 копеек", RuDateAndMoneyConverter.CurrencyToTxt(11014, false));
        Assert.Equal("два миллиона рублей 00 копеек", RuDateAndMoneyConverter.CurrencyToTxt(2000000, false));
        Assert.Equal("Ноль рублей 00 копеек", RuDateAndMoneyConverter.CurrencyToTxt(0, true));
        Assert.Equal("Десять рублей 00 копеек", RuDateAndMoneyConverter.CurrencyToTxt(9.999, true));
    }
}
