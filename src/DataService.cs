/*
 * Stores the app's data in one SQLite file under Unity's persistent data path, through a single
 * connection that every method uses. The profile, tutorial flag and settings tables each hold one
 * row that is overwritten on every save; reads fall back to a new object when the table is empty.
 * Organizer data comes in as a nested tree. CreateDB flattens it into organizer, lot, applicant
 * and step rows linked by OrganizerId and BuildingId, and GetOrganizer and GetOrganizers rebuild
 * the tree from those rows. Lots and applicants typed offline live in separate AI tables, kept in
 * step with in-memory lists, but they share the AuctionStep table with online lots, so step writes
 * and ClearAIHistoryDB affect both. The table-creation methods must run before the reads and
 * writes that touch those tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.UI;

public class DataService
{
    /// <summary>
    /// Opened once in the constructor and used by every method; nothing in this class closes it.
    /// </summary>
    private SQLite4Unity3d.SQLiteConnection _connection;

    /// <summary>
    /// Builds the path as persistentDataPath/DatabaseName and opens that file for reading and
    /// writing.
    /// </summary>
    public DataService(string DatabaseName)
    {
        // Get path to persistent data
        var dbPath = string.Format(@"{0}/{1}", Application.persistentDataPath, DatabaseName);

        // If db doesn't exist on persistentDataPath destination
        if (!File.Exists(dbPath))
        {
            // This branch only writes log lines; the Create flag in the open call below is what
            // makes SQLite create the missing file, which then has no tables until the Create
            // methods run.
            Debug.Log("Database not in Persistent path");

            Debug.Log("Database written");
        }


        _connection = new SQLite4Unity3d.SQLiteConnection(dbPath, SQLite4Unity3d.SQLiteOpenFlags.ReadWrite | SQLite4Unity3d.SQLiteOpenFlags.Create, false);

    }

    /// <summary>
    /// Creates the UserData table; it must exist before UpdateUserData, GetUserData or
    /// DeleteUserData touch it.
    /// </summary>
    public void CreateUserTable()
    {

        _connection.CreateTable<UserData>();

    }

    public void CreateTutorialTable()
    {
        _connection.CreateTable<UserTutorial>();
    }

    public void CreateAuctionSettingsTable()
    {
        _connection.CreateTable<UserSettings>();
    }

    /// <summary>
    /// Keeps the table to a single row: any stored rows are deleted before the new one is inserted.
    /// Both branches end with only userData stored; for example, with two old rows present, both
    /// are removed and one remains.
    /// </summary>
    public void UpdateUserData(UserData userData)
    {
        var users = _connection.Table<UserData>();


        if (users != null && users.Count() > 0)
        {
            _connection.DeleteAll<UserData>();
            _connection.Insert(userData);
        }

        else
        {
            _connection.Insert(userData);
        }


    }

    /// <summary>
    /// Same overwrite pattern as UpdateUserData, applied to the tutorial row.
    /// </summary>
    public void UpdateUserTutorial(UserTutorial data)
    {
        var tutorials = _connection.Table<UserTutorial>();

        if (tutorials != null && tutorials.Count() > 0)
        {
            _connection.DeleteAll<UserTutorial>();
            _connection.Insert(data);
        }
        else
        {
            _connection.Insert(data);
        }
    }

    /// <summary>
    /// Same overwrite pattern as UpdateUserData, applied to the auction settings row.
    /// </summary>
    public void UpdateUserAuctionSettings(UserSettings data)
    {
        var settings = _connection.Table<UserSettings>();

        if (settings != null && settings.Count() > 0)
        {
            _connection.DeleteAll<UserSettings>();
            _connection.Insert(data);
        }
        else
        {
            _connection.Insert(data);
        }
    }



    /// <summary>
    /// Empties the table, so the next GetUserData call returns a freshly constructed UserData.
    /// </summary>
    public void DeleteUserData()
    {
        _connection.DeleteAll<UserData>();
    }

    public void DeleteUserAuctionSettings()
    {
        _connection.DeleteAll<UserSettings>();
    }

    /// <summary>
    /// Returns the last stored row, or a new UserData when the table is empty, so this method never
    /// hands back null.
    /// </summary>
    public UserData GetUserData()
    {
        UserData userData = new UserData();
        var user = _connection.Table<UserData>();
        if (user != null && user.Count() > 0)
        {
            userData = user.LastOrDefault();
        }



        return userData;

    }

    public UserTutorial GetUserDataTutorial()
    {
        UserTutorial tutorial = new UserTutorial();
        // When nothing is stored, the caller gets Tutorial set to true rather than the type's
        // default value.
        tutorial.Tutorial = true;
        var tutorials = _connection.Table<UserTutorial>();
        if (tutorials != null && tutorials.Count() > 0)
        {
            tutorial = tutorials.LastOrDefault();
        }



        return tutorial;
    }

    /// <summary>
    /// Returns the last stored settings row, or a new UserSettings with default values when none
    /// exists.
    /// </summary>
    public UserSettings GetUserAuctionSettings()
    {
        UserSettings settings = new UserSettings();

        var rows = _connection.Table<UserSettings>();
        if (rows != null && rows.Count() > 0)
        {
            settings = rows.LastOrDefault();
        }

        return settings;
    }

    /// <summary>
    /// Creates the AI lot, AI applicant, step and temp tables when they are missing and keeps their
    /// existing rows, unlike the overload below, which drops tables first.
    /// </summary>
    public void CreateDB()
    {
        _connection.CreateTable<BuildingLotAI>();
        _connection.CreateTable<ApplicantAI>();
        _connection.CreateTable<AuctionStep>();
        _connection.CreateTable<AuctionTemp>();

    }

    /// <summary>
    /// Replaces all stored organizer data with the given tree. Each organizer becomes one row, each
    /// of its buildings a lot row, and each applicant and step of a building one row tied to that
    /// lot.
    /// </summary>
    public void CreateDB(List<Organizer67> organizers)
    {
        // Drop-then-create empties each table, so previous organizers, lots, applicants and every
        // auction step, including steps stored for AI lots, are replaced by the incoming data.
        _connection.DropTable<Organizer>();
        _connection.CreateTable<Organizer>();

        _connection.DropTable<BuildingLot>();
        _connection.CreateTable<BuildingLot>();

        _connection.DropTable<Applicant>();
        _connection.CreateTable<Applicant>();

        _connection.DropTable<AuctionStep>();
        _connection.CreateTable<AuctionStep>();

        // AuctionTemp is only created and never dropped here, so temporary auction state survives
        // a reload.
        _connection.CreateTable<AuctionTemp>();




        // Rows are collected first and inserted table by table at the end, parents before
        // children.
        List<Organizer> organizerList = new List<Organizer>();
        List<BuildingLot> buildings = new List<BuildingLot>();
        List<Applicant> applicants = new List<Applicant>();
        List<AuctionStep> auctionSteps = new List<AuctionStep>();


        foreach (Organizer67 organizer in organizers)
        {
            Organizer newOrganizer = new Organizer();
            newOrganizer.Id = organizer.Id;
            newOrganizer.AuctionDateTime = organizer.AuctionDateTime;
            newOrganizer.Name = organizer.Name;

            organizerList.Add(newOrganizer);



            foreach (Building building in organizer.Buildings)
            {
                BuildingLot buildingLot = new BuildingLot();
                buildingLot.BuildingId = building.BuildingId;
                buildingLot.Description = building.Description;
                buildingLot.LotNum = building.LotNum;
                buildingLot.Price = building.Price;
                buildingLot.Space = building.Space;
                // Children take their parent's key here: lots get OrganizerId, and applicants and
                // steps get the lot's BuildingId.
                buildingLot.OrganizerId = newOrganizer.Id;

                buildings.Add(buildingLot);


                foreach (Organizer67Applicant applicant in building.Applicants)
                {
                    Applicant applicant1 = new Applicant();
                    applicant1.ApplicantId = applicant.Id;
                    applicant1.ApplicantNumInLot = applicant.ApplicantNumInLot;
                    applicant1.Attended = applicant.Attended;
                    applicant1.Allowed = applicant.Allowed;

                    // Stores the enum as its int value; a value outside these three cases leaves
                    // ApplicantType at its initial value.
                    switch (applicant.ApplicantType)
                    {
                        case (ApplicantType.Applicant):
                            applicant1.ApplicantType = (int)ApplicantType.Applicant;
                            break;

                        case (ApplicantType.ApplicantIndivid):
                            applicant1.ApplicantType = (int)ApplicantType.ApplicantIndivid;
                            break;

                        case (ApplicantType.ApplicantIndividFirm):
                            applicant1.ApplicantType = (int)ApplicantType.ApplicantIndividFirm;
                            break;

                        default:
                            break;
                    }


                    applicant1.BuildingId = buildingLot.BuildingId;
                    applicant1.Name = applicant.Name;
                    applicants.Add(applicant1);
                }


                foreach (Organizer67AuctionStep step in building.AuctionSteps)
                {
                    AuctionStep auctionStep = new AuctionStep();
                    auctionStep.ApplicantId = step.ApplicantId;
                    auctionStep.ApplicantType = step.ApplicantType;
                    auctionStep.AuctionStepId = step.AuctionStepId;
                    // BuildingId comes from the enclosing lot rather than from the incoming step,
                    // so each step is filed under the lot that listed it.
                    auctionStep.BuildingId = buildingLot.BuildingId;
                    auctionStep.Price = step.Price;
                    auctionStep.StartPrice = step.StartPrice;
                    auctionStep.StepNum = step.StepNum;
                    auctionStep.StepPerc = step.StepPerc;
                    auctionStep.StepPrice = step.StepPrice;
                    auctionStep.Time = step.Time;
                    auctionSteps.Add(auctionStep);
                }
            }
        }

        // Four bulk inserts, one per table, in the same parent-to-child order the rows were
        // collected.
        _connection.InsertAll(organizerList);
        _connection.InsertAll(buildings);
        _connection.InsertAll(applicants);
        _connection.InsertAll(auctionSteps);
    }

    /// <summary>
    /// Drops the four organizer tables without recreating them; they stay absent until
    /// CreateDB(organizers) builds them again.
    /// </summary>
    public void ClearDB()
    {
        _connection.DropTable<Organizer>();
        _connection.DropTable<BuildingLot>();
        _connection.DropTable<Applicant>();
        _connection.DropTable<AuctionStep>();
    }

    /// <summary>
    /// Drop-then-create leaves both AI tables present but empty, unlike ClearDB.
    /// </summary>
    public void ClearAIDB()
    {
        _connection.DropTable<BuildingLotAI>();
        _connection.CreateTable<BuildingLotAI>();
        _connection.DropTable<ApplicantAI>();
        _connection.CreateTable<ApplicantAI>();
    }

    /// <summary>
    /// Empties the whole AuctionStep table, which holds steps for online lots as well as AI lots.
    /// </summary>
    public void ClearAIHistoryDB()
    {
        _connection.DropTable<AuctionStep>();
        _connection.CreateTable<AuctionStep>();
    }

    /// <summary>
    /// Rebuilds one organizer's tree: it reads the organizer row, then its lots, then each lot's
    /// applicants and steps, and maps every row back to the nested types that CreateDB takes in.
    /// </summary>
    public Organizer67 GetOrganizer(int id)
    {

        // FirstOrDefault yields null for an unknown id, and reading organizer's fields further
        // down then throws NullReferenceException, so the id must exist.
        var organizer = _connection.Table<Organizer>().Where(x => x.Id == id).FirstOrDefault();

        Organizer67 organizer67 = new Organizer67();

        var buildingLotsConnect = GetBuildings(id);
        List<Building> buildings = new List<Building>();

        foreach (BuildingLot buildingLot in buildingLotsConnect)
        {
            var applicants = GetApplicants(buildingLot.BuildingId);
            var steps = GetAuctionSteps(buildingLot.BuildingId);
            List<Organizer67Applicant> org67Applicants = new List<Organizer67Applicant>();
            foreach (Applicant applicant in applicants)
            {
                Organizer67Applicant organizer67Applicant = new Organizer67Applicant();
                organizer67Applicant.Id = applicant.ApplicantId;
                organizer67Applicant.ApplicantNumInLot = applicant.ApplicantNumInLot;
                organizer67Applicant.Attended = applicant.Attended;
                organizer67Applicant.Allowed = applicant.Allowed;
                // Reverses the int mapping from CreateDB; an int that matches none of the cases
                // leaves the enum at its default.
                switch (applicant.ApplicantType)
                {
                    case (int)ApplicantType.Applicant:
                        organizer67Applicant.ApplicantType = ApplicantType.Applicant;
                        break;

                    case (int)ApplicantType.ApplicantIndivid:
                        organizer67Applicant.ApplicantType = ApplicantType.ApplicantIndivid;
                        break;

                    case (int)ApplicantType.ApplicantIndividFirm:
                        organizer67Applicant.ApplicantType = ApplicantType.ApplicantIndividFirm;
                        break;

                    default:
                        break;
                }

                organizer67Applicant.Name = applicant.Name;
                org67Applicants.Add(organizer67Applicant);
            }

            Building building = new Building();
            building.BuildingId = buildingLot.BuildingId;
            building.Description = buildingLot.Description;
            // A lot counts as finished as soon as any step is stored for it: three stored steps
            // give true, none gives false.
            building.Finished = steps.Count() > 0;
            building.LotNum = buildingLot.LotNum;
            building.Price = buildingLot.Price;
            building.Space = buildingLot.Space;
            building.Applicants = org67Applicants;

            //auction steps
            foreach (var step in steps)
            {
                Organizer67AuctionStep organizer67AuctionStep = new Organizer67AuctionStep();
                organizer67AuctionStep.ApplicantId = step.ApplicantId;
                organizer67AuctionStep.ApplicantType = step.ApplicantType;
                organizer67AuctionStep.AuctionStepId = step.AuctionStepId;
                organizer67AuctionStep.Price = step.Price;
                organizer67AuctionStep.StartPrice = step.StartPrice;
                organizer67AuctionStep.StepNum = step.StepNum;
                organizer67AuctionStep.StepPerc = step.StepPerc;
                organizer67AuctionStep.StepPrice = step.StepPrice;
                organizer67AuctionStep.Time = step.Time;
                building.AuctionSteps.Add(organizer67AuctionStep);
            }

            buildings.Add(building);
        }


        organizer67.AuctionDateTime = organizer.AuctionDateTime;
        organizer67.Id = organizer.Id;
        organizer67.Name = organizer.Name;
        organizer67.Buildings = buildings;




        return organizer67;
    }



    /// <summary>
    /// Builds the same tree as GetOrganizer for every stored organizer. It issues one table read,
    /// one lot query per organizer and two queries per lot; two organizers with three lots each
    /// take 1 + 2 + 12 = 15 queries.
    /// </summary>
    public List<Organizer67> GetOrganizers()
    {
        var Organizers = _connection.Table<Organizer>();

        List<Organizer67> organizer67s = new List<Organizer67>();

        foreach (Organizer item in Organizers)
        {
            var buildingLots = GetBuildings(item.Id);
            List<Building> buildings = new List<Building>();

            Organizer67 organizer67 = new Organizer67();
            organizer67.AuctionDateTime = item.AuctionDateTime;
            organizer67.Id = item.Id;
            organizer67.Name = item.Name;

            foreach (BuildingLot buildingLot in buildingLots)
            {
                var applicants = GetApplicants(buildingLot.BuildingId);
                var steps = GetAuctionSteps(buildingLot.BuildingId);
                List<Organizer67Applicant> org67Applicants = new List<Organizer67Applicant>();
                foreach (Applicant applicant in applicants)
                {
                    Organizer67Applicant organizer67Applicant = new Organizer67Applicant();
                    organizer67Applicant.Id = applicant.ApplicantId;
                    organizer67Applicant.ApplicantNumInLot = applicant.ApplicantNumInLot;
                    organizer67Applicant.Attended = applicant.Attended;
                    organizer67Applicant.Allowed = applicant.Allowed;
                    switch (applicant.ApplicantType)
                    {
                        case (int)ApplicantType.Applicant:
                            organizer67Applicant.ApplicantType = ApplicantType.Applicant;
                            break;

                        case (int)ApplicantType.ApplicantIndivid:
                            organizer67Applicant.ApplicantType = ApplicantType.ApplicantIndivid;
                            break;

                        case (int)ApplicantType.ApplicantIndividFirm:
                            organizer67Applicant.ApplicantType = ApplicantType.ApplicantIndividFirm;
                            break;

                        default:
                            break;
                    }

                    organizer67Applicant.Name = applicant.Name;
                    org67Applicants.Add(organizer67Applicant);
                }

                Building building = new Building();
                building.BuildingId = buildingLot.BuildingId;
                building.Description = buildingLot.Description;
                // Same rule as in GetOrganizer: any stored step marks the lot finished.
                building.Finished = steps.Count() > 0;
                building.LotNum = buildingLot.LotNum;
                building.Price = buildingLot.Price;
                building.Space = buildingLot.Space;
                building.Applicants = org67Applicants;

                //auction steps
                foreach (var step in steps)
                {
                    Organizer67AuctionStep organizer67AuctionStep = new Organizer67AuctionStep();
                    organizer67AuctionStep.ApplicantId = step.ApplicantId;
                    organizer67AuctionStep.ApplicantType = step.ApplicantType;
                    organizer67AuctionStep.AuctionStepId = step.AuctionStepId;
                    organizer67AuctionStep.Price = step.Price;
                    organizer67AuctionStep.StartPrice = step.StartPrice;
                    organizer67AuctionStep.StepNum = step.StepNum;
                    organizer67AuctionStep.StepPerc = step.StepPerc;
                    organizer67AuctionStep.StepPrice = step.StepPrice;
                    organizer67AuctionStep.Time = step.Time;
                    building.AuctionSteps.Add(organizer67AuctionStep);
                }

                buildings.Add(building);
            }

            organizer67.Buildings = buildings;
            organizer67s.Add(organizer67);

        }


        return organizer67s;
    }

    #region BuildingAI
    /// <summary>
    /// Builds the offline lots from BuildingLotAI rows together with their ApplicantAI rows and
    /// their steps.
    /// </summary>
    public List<Building> GetBuildingsAI()
    {
        var buildingsLotsAI = _connection.Table<BuildingLotAI>();

        List<Building> buildings = new List<Building>();

        foreach (BuildingLotAI item in buildingsLotsAI)
        {
            var applicantsAI = GetApplicantsAI(item.BuildingId);
            // Steps are read from the same AuctionStep table that online lots use, matched only by
            // BuildingId.
            var stepsAI = GetAuctionSteps(item.BuildingId);


            Building building = new Building();
            building.BuildingId = item.BuildingId;

            foreach (ApplicantAI applicantAI in applicantsAI)
            {
                Organizer67Applicant organizer67Applicant = new Organizer67Applicant();
                organizer67Applicant.Id = applicantAI.Id;
                organizer67Applicant.ApplicantNumInLot = applicantAI.ApplicantNumInLot;
                organizer67Applicant.Name = applicantAI.Name;
                // Offline applicants are always marked allowed and attended; their ApplicantType is
                // not set here.
                organizer67Applicant.Allowed = true;
                organizer67Applicant.Attended = true;

                building.Applicants.Add(organizer67Applicant);
            }

            foreach (AuctionStep step in stepsAI)
            {
                Organizer67AuctionStep organizer67AuctionStep = new Organizer67AuctionStep();
                organizer67AuctionStep.ApplicantId = step.ApplicantId;
                organizer67AuctionStep.ApplicantType = step.ApplicantType;
                organizer67AuctionStep.AuctionStepId = step.AuctionStepId;
                organizer67AuctionStep.Price = step.Price;
                organizer67AuctionStep.StartPrice = step.StartPrice;
                organizer67AuctionStep.StepNum = step.StepNum;
                organizer67AuctionStep.StepPerc = step.StepPerc;
                organizer67AuctionStep.StepPrice = step.StepPrice;
                organizer67AuctionStep.Time = step.Time;
                building.AuctionSteps.Add(organizer67AuctionStep);
            }


            // Space is not copied for offline lots, so it keeps the value a new Building starts
            // with.
            building.Finished = stepsAI.Count() > 0;
            building.Description = item.Description;
            building.LotNum = item.LotNum;
            building.Price = item.Price;
            buildings.Add(building);
        }

        return buildings;
    }

    /// <summary>
    /// Makes the BuildingLotAI table match the given list. Lots already stored are updated, new
    /// lots are inserted, and stored lots missing from the list are deleted along with their
    /// offline applicants. Example: stored {1, 2, 3} and input {2, 4} give 2 updated, 4 inserted,
    /// and 1 and 3 removed.
    /// </summary>
    public void UpdateBuildingsAI(List<Building> buildings)
    {
        // Snapshot taken once before any writes; both passes compare against this state, not
        // against rows written during the first pass.
        var buildingsAI = GetBuildingsAI();
        foreach (var item in buildings)
        {
            var build = new BuildingLotAI();
            build.BuildingId = item.BuildingId;
            build.Description = item.Description;
            build.LotNum = item.LotNum;
            build.Price = item.Price;

            // SingleOrDefault throws if the snapshot holds two lots with the same BuildingId.
            var existBuild = buildingsAI.Where(z => z.BuildingId == build.BuildingId).SingleOrDefault();

            if (existBuild != null)
            {
                _connection.Update(build);
            }
            else
            {
                _connection.Insert(build);
            }

        }


        // Removal pass: every stored lot whose BuildingId is absent from the input list.
        foreach (var item in buildingsAI)
        {

            if (!buildings.Any(z => z.BuildingId == item.BuildingId))
            {
                var build = _connection.Table<BuildingLotAI>().Where(x => x.BuildingId == item.BuildingId).FirstOrDefault();

                if (build != null)
                {
                    // Applicants are deleted before the lot itself; steps stored under this
                    // BuildingId are left as they are.
                    _connection.Query<ApplicantAI>("DELETE FROM ApplicantAI WHERE BuildingId = ?", item.BuildingId);
                    _connection.Delete(build);
                }

            }
        }


    }

    /// <summary>
    /// Same sync as UpdateBuildingsAI, for one lot's offline applicants, matched by Id: existing
    /// applicants are updated, new ones inserted, and missing ones deleted.
    /// </summary>
    public void UpdateApplicantsAI(Building building)
    {
        var applicantsAI = GetApplicantsAI(building.BuildingId);

        foreach (var item in building.Applicants)
        {

            var applicantAI = new ApplicantAI();
            applicantAI.ApplicantNumInLot = item.ApplicantNumInLot;
            applicantAI.BuildingId = building.BuildingId;
            applicantAI.Id = item.Id;
            applicantAI.Name = item.Name;


            var existApp = applicantsAI.Where(z => z.Id == item.Id).SingleOrDefault();
            if (existApp != null)
            {
                _connection.Update(applicantAI);
            }
            else
            {
                _connection.Insert(applicantAI);
            }

        }


        foreach (var item in applicantsAI)
        {
            if (!building.Applicants.Any(z => z.Id == item.Id))
            {
                // This lookup searches the whole ApplicantAI table by Id, not only this lot, and
                // SingleOrDefault throws if that Id appears in more than one row.
                var app = _connection.Table<ApplicantAI>().Where(z => z.Id == item.Id).SingleOrDefault();
                if (app != null)
                {
                    _connection.Delete(app);
                }

            }

        }

    }

    #endregion
    //##############################################################################################################################################
    private IEnumerable<BuildingLot> GetBuildings(int organizerId)
    {

        // The organizer id is bound to the ? placeholder rather than written into the SQL text;
        // the helpers below work the same way.
        return _connection.Query<BuildingLot>("select * from BuildingLot where OrganizerId = ?", organizerId);

    }

    private IEnumerable<Applicant> GetApplicants(int buildingId)
    {

        return _connection.Query<Applicant>("select * from Applicant where BuildingId = ?", buildingId);

    }

    private IEnumerable<BuildingLotAI> GetBuildingsAI(int organizerId)
    {

        return _connection.Query<BuildingLotAI>("select * from BuildingLotAI where OrganizerId = ?", organizerId);

    }

    private IEnumerable<ApplicantAI> GetApplicantsAI(int buildingId)
    {

        return _connection.Query<ApplicantAI>("select * from ApplicantAI where BuildingId = ?", buildingId);

    }

    private IEnumerable<AuctionStep> GetAuctionSteps(int buildingId)
    {

        // Steps are keyed only by BuildingId, so this returns online-lot and AI-lot steps alike.
        return _connection.Query<AuctionStep>("select * from AuctionStep where BuildingId = ?", buildingId);

    }

    private IEnumerable<AuctionStep> GetAuctionStepsByApplicant(int applicantId)
    {

        return _connection.Query<AuctionStep>("select * from AuctionStep where ApplicantId = ?", applicantId);

    }

    /// <summary>
    /// Rewrites the given applicants of one lot: it converts them to rows, deletes the stored row
    /// with the same lot and applicant id, then inserts the new rows. Applicants of the lot that
    /// are not in the list are left untouched.
    /// </summary>
    public void UpdateApplicants(List<Organizer67Applicant> applicants, int buildingId)
    {
        List<Applicant> appls = new List<Applicant>();
        foreach (Organizer67Applicant item in applicants)
        {

            Applicant app = new Applicant();
            app.Allowed = item.Allowed;
            app.ApplicantId = item.Id;
            app.ApplicantNumInLot = item.ApplicantNumInLot;

            // Enum-to-int mapping, the same as in CreateDB.
            switch (item.ApplicantType)
            {
                case (ApplicantType.Applicant):
                    app.ApplicantType = (int)ApplicantType.Applicant;
                    break;

                case (ApplicantType.ApplicantIndivid):
                    app.ApplicantType = (int)ApplicantType.ApplicantIndivid;
                    break;

                case (ApplicantType.ApplicantIndividFirm):
                    app.ApplicantType = (int)ApplicantType.ApplicantIndividFirm;
                    break;

                default:
                    break;
            }

            app.Attended = item.Attended;
            app.BuildingId = buildingId;
            app.Name = item.Name;

            appls.Add(app);
        }

        foreach (var item in appls)
        {
            // Matches on both BuildingId and ApplicantId, so an applicant with the same id in
            // another lot keeps its row.
            var app = _connection.Table<Applicant>().Where(x => x.BuildingId == item.BuildingId).Where(x => x.ApplicantId == item.ApplicantId).FirstOrDefault();

            // An applicant not yet stored for this lot has no row to delete and is only inserted.
            if (app != null)
            {
                _connection.Delete(app);
            }

        }



        // All rows go in with one bulk insert after the deletes, so each listed applicant ends up
        // with exactly one row.
        _connection.InsertAll(appls);
    }

    /// <summary>
    /// Replaces every stored step of one lot with the given list. The lot is taken from the first
    /// element, so the list must be non-empty and every step in it should carry that same
    /// BuildingId.
    /// </summary>
    public void InsertStepsAuction(List<AuctionStep> auctionSteps)
    {
        var buildId = auctionSteps.FirstOrDefault().BuildingId;
        // Query is used here only to run the DELETE; its returned rows are ignored.
        _connection.Query<AuctionStep>("DELETE FROM AuctionStep WHERE BuildingId = ?", buildId);
        _connection.InsertAll(auctionSteps);
    }

    public void DeleteAuctionStepsByBuilding(int buildingId)
    {
        _connection.Query<AuctionStep>("DELETE FROM AuctionStep WHERE BuildingId = ?", buildingId);
    }

    /// <summary>
    /// Clears the temporary auction state of one lot only.
    /// </summary>
    public void DeleteAuctionTempByBuilding(int buildingId)
    {
        _connection.Query<AuctionTemp>("DELETE FROM AuctionTemp WHERE BuildingId = ?", buildingId);
    }

    /// <summary>
    /// Same replace pattern as InsertStepsAuction, for temporary state: the list must be non-empty,
    /// and the lot comes from its first element.
    /// </summary>
    public void InsertAuctionTemp(List<AuctionTemp> auctionTemp)
    {
        var buildId = auctionTemp.FirstOrDefault().BuildingId;
        _connection.Query<AuctionTemp>("DELETE FROM AuctionTemp WHERE BuildingId = ?", buildId);
        _connection.InsertAll(auctionTemp);
    }

    public IEnumerable<AuctionTemp> GetAuctionTemp(int buildingId)
    {
        return _connection.Query<AuctionTemp>("select * from AuctionTemp where BuildingId = ?", buildingId);
    }

    public IEnumerable<AuctionTemp> GetAllAuctionTemp()
    {
        return _connection.Query<AuctionTemp>("select * from AuctionTemp");
    }

    /// <summary>
    /// Returns true when at least one temporary row is stored for the lot, and false for zero rows.
    /// </summary>
    public bool IsAuctionTempExist(int buildingId)
    {
        var auctionTemps = _connection.Query<AuctionTemp>("select * from AuctionTemp where BuildingId = ?", buildingId);

        if (auctionTemps != null && auctionTemps.Count() > 0)
        {
            return true;
        }

        return false;
    }

}
