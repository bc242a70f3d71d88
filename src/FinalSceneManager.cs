/*
 * Shows the outcome of the auction for the lot in SelectLot.selectedLot and lets the user leave
 * with or without saving. Start takes its buildings from the organizer owning the lot when logged
 * in, otherwise from all local buildings. It then reads the static step list in Auction: the last
 * step with an applicant names the winner and price, and no such step means the auction failed.
 * Saving deletes the building's temporary auction rows, stores the steps locally and, when logged
 * in, uploads them as JSON before returning to lot selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using Docs.Common.NumToTxt;
using System.Text;
using UnityEngine.SceneManagement;

public class FinalSceneManager : MonoBehaviour {
    public Text FinalText;
    public GameObject preLoader;
    public GameObject canvas;
    public GameObject GoToLotsAndSaveData;
    public GameObject ili;
    Building build;
    private DataService ds;

    // Use this for initialization
    void Start () {
        ds = new DataService(MainMenuManager.dbName);
        // Starts as an empty organizer so the not-logged-in branch can fill its Buildings
        // directly.
        Organizer67 org = new Organizer67();
        if (UserLogin.autorized)
        {
            List<Organizer67> orgs = new DataService(MainMenuManager.dbName).GetOrganizers();
            // Scans every organizer; if more than one lists the lot, the last one found is kept.
            foreach (var o in orgs)
            {
                foreach (var b in o.Buildings)
                {
                    if (b.BuildingId == SelectLot.selectedLot)
                    {
                        org = o;
                    }
                }
            }
        }
        else
        {
            org.Buildings = new DataService(MainMenuManager.dbName).GetBuildingsAI();
        }

        // Null when no building matches the selected lot; neither branch then writes any text.
        build = org.Buildings.Where(z => z.BuildingId == SelectLot.selectedLot).SingleOrDefault();
        // Steps without an ApplicantId are skipped, so the last remaining step is the final bid.
        AuctionStep lastStep = Auction.auctionSteps.Where(z => z.ApplicantId != null).LastOrDefault();
        if (lastStep != null)
        {
            // The applicant must match both the id and the type recorded on the step.
            var applicant = build?.Applicants.Where(z => z.Id == lastStep.ApplicantId && (int)z.ApplicantType == lastStep.ApplicantType).SingleOrDefault();
            if (org != null && build != null)
            {
                // The price appears twice, as the number and spelled out in words by
                // CurrencyToTxt.
                FinalText.text = "Аукцион по лоту " + build.LotNum.ToString() + " завершен" + "\n" + "Последнее предложение о цене договора:" + "\n" + "Карточка №" + applicant.ApplicantNumInLot + "\n" + "Победитель - " + applicant.Name + "\n" + "Цена договора: " + lastStep.Price + " (" + RuDateAndMoneyConverter.CurrencyToTxt((double)lastStep.Price, true) + ")";
            }
        }
        else if (build != null)
        {
            FinalText.text = "Аукцион по лоту №" + build.LotNum + " не состоялся.";
            // Exactly one admitted and present applicant means a contract with that applicant. The
            // save button and ili are then removed, leaving only the exit paths.
            if (build.Applicants.Where(z => z.Allowed && z.Attended).Count() == 1)
            {
                var alone = build.Applicants.Where(z => z.Allowed && z.Attended).SingleOrDefault();
                FinalText.text += "\nЗаключить договор с единственным участником " + alone.Name;
                Destroy(GoToLotsAndSaveData);
                Destroy(ili);
            }
        }


    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene("MainMenu");
        }
    }

    public void GoToMainBttnClick()
    {
        if (build != null)
        {
            // Leaving for the main menu discards the temporary rows without writing the steps.
            ds.DeleteAuctionTempByBuilding(build.BuildingId);
        }
        SceneManager.LoadScene("MainMenu");
    }

    public void GoToLotsAndSaveClick()
    {
        var _load = Instantiate(preLoader, new Vector3(0, 0, 0), Quaternion.identity);
        _load.transform.SetParent(canvas.transform, false);
        // Temporary rows are deleted before the steps are inserted. The preloader stays until
        // Putresults destroys the loaders or a scene loads.
        if (build != null)
        {
            ds.DeleteAuctionTempByBuilding(build.BuildingId);
        }
        ds.InsertStepsAuction(Auction.auctionSteps);
        if (UserLogin.autorized)
        {
            StartCoroutine(Putresults());
        }
        else
        {
            SceneManager.LoadScene("SelectLot");
        }
    }

    public void GoToLotsAndCancelClick()
    {
        SceneManager.LoadScene("SelectLot");
    }

    /// <summary>
    /// Builds the request body by hand as a JSON array, writing every value as a quoted string; two
    /// steps give [{...},{...}], with a comma added before each object after the first.
    /// </summary>
    IEnumerator Putresults()
    {
        var headers = UserLogin.client();
        string stepsJson = string.Empty;
        int i = 0;
        foreach (var item in Auction.auctionSteps)
        {
            string applicantIdString = string.Empty;
            // ApplicantType chooses the key for the applicant id, mapping 0, 1 and 2 to three
            // different fields; any other value, or no type, leaves the id out.
            if (item.ApplicantType.HasValue)
            {
                switch (item.ApplicantType)
                {
                    case 0:
                        applicantIdString = ",\"ApplicantId\":\"" + item.ApplicantId.ToString() + "\"";
                        break;
                    case 1:
                        applicantIdString = ",\"ApplicantIndividId\":\"" + item.ApplicantId.ToString() + "\"";
                        break;
                    case 2:
                        applicantIdString = ",\"ApplicantIndividFirmId\":\"" + item.ApplicantId.ToString() + "\"";
                        break;
                }

            }
            stepsJson += (i == 0 ? string.Empty : ",") + "{\"BuildingId\":\"" + item.BuildingId.ToString() + "\"," +
                            "\"AuctionStepId\":\"" + item.AuctionStepId.ToString() + "\"," +
                            "\"StepNum\":\"" + item.StepNum.ToString() + "\"," +
                            "\"StartPrice\":\"" + item.StartPrice.ToString() + "\"," +
                            "\"StepPerc\":\"" + item.StepPerc.ToString() + "\"," +
                            "\"StepPrice\":\"" + item.StepPrice.ToString() + "\"," +
                            "\"Price\":\"" + item.Price.ToString() + "\"," +
                            "\"Time\":\"" + item.Time.ToString() + "\"" + applicantIdString + "}";
            i++;
        }

        string JsonArraystring = "[" + stepsJson + "]";
        headers.Add("accept", "text/json");
        headers.Add("content-type", "application/json");
        byte[] rawData = System.Text.Encoding.UTF8.GetBytes(JsonArraystring);
        WWW www = new WWW(UserLogin.APP_PATH + "api/Organizer67/PutResults", rawData, headers);
        yield return www;

        // On a request error the current level is reloaded; on success the loaders are destroyed
        // and lot selection is loaded.
        if (!string.IsNullOrEmpty(www.error))
        {
            print(www.error);
            SceneManager.LoadScene(Application.loadedLevel);
        }
        else
        {
            var _load = GameObject.FindGameObjectsWithTag("Loader");
            foreach (var l in _load)
            {
                Destroy(l);
            }

            SceneManager.LoadScene("SelectLot");
        }
    }
}
