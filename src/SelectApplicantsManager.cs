/*
 * Lets the user mark which applicants for one auction lot are present, numbers those both present
 * and admitted, and saves the result before opening the auction scene. Start loads the organizer
 * and lot from the local database and builds one panel per applicant under Canvas, named
 * "Type-Id". The click handler and both numbering passes use that name to find the applicant again
 * in the applicants list. Presence clicks flip the button label, renumber the panels and set the
 * static needUpdate flag. GoToAuctionClick reads the numbers back from the panels; if anything
 * changed, it writes them locally and posts them to the server before loading the auction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class SelectApplicantsManager : MonoBehaviour
{
	public GameObject AddApplicantPanel;
	public GameObject Canvas;
	public Text H1;
	public Scrollbar scroll;
	public GameObject preLoader;
	public GameObject _canvas;
	public Button goToAuctionBtn;
	private Organizer67 organizer;
	private Building lot;
	/// <summary>
	/// Sorted by ApplicantNumInLot in Start. Every later edit removes an applicant and adds it
	/// back, which moves it to the end, so the list ends up in edit order and is posted to the
	/// server in that order.
	/// </summary>
	private List<Organizer67Applicant> applicants;
	/// <summary>
	/// Running count of applicants both attended and allowed, raised as Start adds panels. It is
	/// shown as the number of any such panel whose stored ApplicantNumInLot is 0.
	/// </summary>
	private int aNum;
	/// <summary>
	/// Static, so changes stored locally by a save whose request failed are still sent after the
	/// scene reloads; only a successful send clears it.
	/// </summary>
	static bool needUpdate;
	/// <summary>
	/// Canvas width divided by height as of the last frame. It starts at 0, so the first Update
	/// always lays out the stretched items.
	/// </summary>
	float windowRatio;
	float appWidth;
	float appHeight;

	// Use this for initialization
	void Start()
	{
		this.organizer = new DataService(MainMenuManager.dbName).GetOrganizer(SelectAuctionManager.selectedOrg.Id);
		this.lot = this.organizer.Buildings.Where(z => z.BuildingId == SelectLot.selectedLot).SingleOrDefault();
		this.applicants = this.lot.Applicants.OrderBy(z => z.ApplicantNumInLot).ToList();
		foreach (var a in this.applicants)
		{
			// Any stored number of 0 marks the data as needing a save, even with no clicks. This
			// includes absent applicants, whose number is cleared to 0.
			if (a.ApplicantNumInLot == 0) needUpdate = true;
			this.AddApplicants(a);
		}
		this.H1.text = "ПРЕТЕНДЕНТЫ НА ЛОТ №" + this.lot.LotNum + ":";
		CheckApplicantsCount();
	}

	void Update()
	{
		// While any toggle in Canvas is on, every other toggle is disabled and its first child
		// Image drawn at half alpha. When none is on, all are enabled at full alpha. This runs
		// every frame, so toggles created later pick up the state too.
		var toggles = this.Canvas.GetComponentsInChildren<Toggle>().ToList();
		if (toggles.Where(z => z.isOn == true).Count() > 0)
		{
			foreach (var t in toggles)
			{
				if (!t.isOn)
				{
					t.enabled = false;
					var image = t.GetComponentInChildren<Image>();
					image.color = new Color(image.color.r, image.color.g, image.color.b, 0.5f);
				}
			}
		}
		else
		{
			foreach (var t in toggles)
			{
				t.enabled = true;
				var image = t.GetComponentInChildren<Image>();
				image.color = new Color(image.color.r, image.color.g, image.color.b, 1f);
			}
		}
		// если изменились пропорции экрана, перерисовать и перерастянуть префабы
		appWidth = this.Canvas.GetComponent<RectTransform>().rect.width;
		appHeight = this.Canvas.GetComponent<RectTransform>().rect.height;
		var currentRatio = appWidth / appHeight;
		if (windowRatio != currentRatio)
		{
			var stretchedItems = GameObject.FindGameObjectsWithTag("Stretched");
			this.stretchItems(stretchedItems);
		}
		this.windowRatio = currentRatio;
	}

	/// <summary>
	/// Lays out each named child across the canvas width by percentage, measured from the canvas's
	/// left edge. ApplicantNum starts at 1.5% and is 7% wide; ApplicantDescription starts at 9% and
	/// is 69.5% wide. RightHolder starts at 79% and keeps its own width; Attended starts at 83.5%
	/// and is 16.5% wide, so it ends at the right edge.
	/// </summary>
	private void stretchItems(GameObject[] items)
	{
		foreach (var prefabInstance in items)
		{
			var rTransforms = prefabInstance.GetComponentsInChildren<RectTransform>();
			var canvasWidth = this.Canvas.GetComponent<RectTransform>().rect.width;
			foreach (var rTr in rTransforms)
			{
				if (rTr.name == "ApplicantNum")
				{
					var newWidth = canvasWidth / 100f * 7f; // 7%
					rTr.sizeDelta = new Vector2(newWidth, rTr.rect.height);
					// The left edge is canvas x minus half the width; adding half the new width
					// centers the child. Example: width 1000 and canvas x 0 give width 70 and x =
					// 15 - 500 + 35 = -450.
					rTr.localPosition = new Vector2(canvasWidth / 100f * 1.5f + (this.Canvas.GetComponent<RectTransform>().localPosition.x - canvasWidth / 2) + newWidth / 2, rTr.localPosition.y);
				}
				if (rTr.name == "ApplicantDescription")
				{
					var newWidth = canvasWidth / 100f * 69.5f; // 69.5%
					rTr.sizeDelta = new Vector2(newWidth, rTr.rect.height);
					rTr.localPosition = new Vector2(canvasWidth / 100f * 9f + (this.Canvas.GetComponent<RectTransform>().localPosition.x - canvasWidth / 2 + newWidth / 2), rTr.localPosition.y);
				}
				if (rTr.name == "RightHolder")
				{
					var width = rTr.rect.width;
					rTr.localPosition = new Vector2(canvasWidth / 100f * 79f + (this.Canvas.GetComponent<RectTransform>().localPosition.x - canvasWidth / 2 + width / 2), rTr.localPosition.y);
				}
				if (rTr.name == "Attended")
				{
					var newWidth = canvasWidth / 100f * 16.5f;
					rTr.sizeDelta = new Vector2(newWidth, rTr.rect.height);
					rTr.localPosition = new Vector2(canvasWidth / 100f * 83.5f + (this.Canvas.GetComponent<RectTransform>().localPosition.x - canvasWidth / 2 + newWidth / 2), rTr.localPosition.y);
				}
			}
		}
	}

	public void AddApplicants(Organizer67Applicant applicant)
	{
		if (applicant.Attended == true && applicant.Allowed == true)
		{
			this.aNum++;
		}
		Debug.Log(applicant.ApplicantNumInLot + ", " + this.aNum);
		var panelInstance = GameObject.Instantiate(this.AddApplicantPanel, new Vector3(0, 0, 0), Quaternion.identity);
		// This name is the only link from a panel back to its applicant; Ids repeat across types,
		// so the type is part of it.
		panelInstance.name = applicant.ApplicantType + "-" + applicant.Id.ToString();
		panelInstance.transform.SetParent(this.Canvas.transform, false);
		var prefabArray = new GameObject[] { panelInstance };
		stretchItems(prefabArray);
		InputField[] infields = panelInstance.GetComponentsInChildren<InputField>();
		foreach (InputField infield in infields)
		{
			if (infield.name == "ApplicantNum" && applicant.Attended == true && applicant.Allowed == true)
			{
				// Only present, admitted applicants get a number: the stored one, or the running
				// count when none is stored.
				infield.text = applicant.ApplicantNumInLot != 0 ? applicant.ApplicantNumInLot.ToString() : this.aNum.ToString();
			}
			if (infield.name == "ApplicantDescription")
			{
				infield.text = applicant.Name;
			}
		}
		// Attended defaults to the prefab's look; only absent applicants are restyled red with the
		// absent label.
		if (applicant.Attended == false)
		{
			Button toggleBtn = panelInstance.GetComponentInChildren<Button>();
			toggleBtn.GetComponent<Image>().color = new Color32(157, 33, 33, 255);
			toggleBtn.GetComponentInChildren<Text>().text = "ОТСУТСТВУЕТ";
		}
		// For admitted applicants the AllowedPanel is hidden by scaling it to zero.
		if (applicant.Allowed == true)
		{
			Transform[] components = panelInstance.GetComponentsInChildren<Transform>();
			foreach (var comp in components)
			{
				if (comp.name == "AllowedPanel")
				{
					comp.transform.localScale = Vector3.zero;
				}
			}
		}
		// Takes the first Button in the panel; the same button is treated as the presence toggle
		// in PresenceClick.
		Button button = panelInstance.GetComponentInChildren<Button>();
		AddListener(button, panelInstance.name);
		// After a short wait, the scrollbar value is set to 0; this runs once per added panel.
		StartCoroutine(ScrollDown());
	}

	IEnumerator ScrollDown()
	{

		yield return new WaitForSeconds(0.02f);
		this.scroll.value = 0;
	}

	void AddListener(Button b, string panelName)
	{
		// The lambda captures only the panel name; the applicant is looked up again from it on
		// each click.
		b.onClick.AddListener(() => PresenceClick(panelName));
	}

	/// <summary>
	/// Flips the applicant's presence. The button label is the state: "ПРИСУТСТВУЕТ" means present,
	/// any other text counts as absent.
	/// </summary>
	private void PresenceClick(string panelName)
	{
		// Text after the last hyphen is the Id, so "ApplicantIndivid-12" gives "12".
		var appId = panelName.Substring(panelName.LastIndexOf('-') + 1);
		var panel = GameObject.Find(panelName);
		Button toggleBtn = panel.GetComponentInChildren<Button>();
		if (toggleBtn.GetComponentInChildren<Text>().text == "ПРИСУТСТВУЕТ")
		{
			toggleBtn.GetComponent<Image>().color = new Color32(157, 33, 33, 255);
			toggleBtn.GetComponentInChildren<Text>().text = "ОТСУТСТВУЕТ";
			// Ids are unique only within a type, so the type in the panel name is matched too.
			var tmp = applicants.Where(z => z.Id == int.Parse(appId) && panelName.StartsWith(z.ApplicantType + "-")).SingleOrDefault();
			// Removing and re-adding moves the applicant to the end of the list; only Attended
			// changes.
			applicants.Remove(tmp);
			tmp.Attended = false;
			applicants.Add(tmp);
		}
		else
		{
			toggleBtn.GetComponent<Image>().color = new Color32(21, 143, 8, 255);
			toggleBtn.GetComponentInChildren<Text>().text = "ПРИСУТСТВУЕТ";
			var tmp = applicants.Where(z => z.Id == int.Parse(appId) && panelName.StartsWith(z.ApplicantType + "-")).SingleOrDefault();
			applicants.Remove(tmp);
			tmp.Attended = true;
			applicants.Add(tmp);
		}
		// Renumbering follows at once, so the numbers on screen always match the current presence.
		this.UpdateApplNums();
		needUpdate = true;
	}

	/// <summary>
	/// Numbers panels in the order they are enumerated from the dictionary, which is filled type by
	/// type. Example: Applicant-5 present, Applicant-7 absent and ApplicantIndivid-2 present give
	/// 1, blank, 2. The absent applicant's ApplicantNumInLot becomes 0.
	/// </summary>
	void UpdateApplNums()
	{
		var transforms = Canvas.GetComponentsInChildren<Transform>();
		// The prefix before the first hyphen must equal the type name exactly, and a hyphen is
		// required. Children such as ApplicantNum therefore never match.
		var aP = transforms.Where(z => z.name.Split('-')[0] == "Applicant").Where(x => x.name.Contains('-')).ToList();
		var aI = transforms.Where(z => z.name.Split('-')[0] == "ApplicantIndivid").Where(x => x.name.Contains('-')).ToList();
		var aIF = transforms.Where(z => z.name.Split('-')[0] == "ApplicantIndividFirm").Where(x => x.name.Contains('-')).ToList();
		var alles = new Dictionary<Transform, int>();
		foreach (var pP in aP)
		{
			alles.Add(pP, (int)ApplicantType.Applicant);
		}
		foreach (var appI in aI)
		{
			alles.Add(appI, (int)ApplicantType.ApplicantIndivid);
		}
		foreach (var appIF in aIF)
		{
			alles.Add(appIF, (int)ApplicantType.ApplicantIndividFirm);
		}
		var cnt = 0;
		foreach (var ie in alles)
		{
			var appIdString = ie.Key.name.Substring(ie.Key.name.LastIndexOf('-') + 1);
			var appId = int.Parse(appIdString);
			var appType = (ApplicantType)ie.Value;
			var app = applicants.Where(z => z.Id == appId && z.ApplicantType == appType).SingleOrDefault();
			if (app.Allowed && app.Attended)
			{
				cnt++;
			}
			InputField[] infields = ie.Key.GetComponentsInChildren<InputField>();
			foreach (InputField infield in infields)
			{
				if (infield.name == "ApplicantNum")
				{
					if (app.Allowed && app.Attended)
					{
						infield.text = cnt.ToString();
						applicants.Remove(app);
						app.ApplicantNumInLot = cnt;
						applicants.Add(app);
					}
					else
					{
						infield.text = string.Empty;
						applicants.Remove(app);
						app.ApplicantNumInLot = 0;
						applicants.Add(app);
					}
				}
			}
		}
		// Presence may have changed, so the button label is refreshed.
		this.CheckApplicantsCount();
	}

	/// <summary>
	/// Only the label changes with the count of present, admitted applicants, and 2 is the
	/// threshold. Nothing here changes what the button does.
	/// </summary>
	private void CheckApplicantsCount()
	{
		if (this.applicants.Count(z => z.Allowed == true && z.Attended == true) < 2)
		{
			this.goToAuctionBtn.GetComponentInChildren<Text>().text = "СОХРАНИТЬ ДАННЫЕ";
		}
		else
		{
			this.goToAuctionBtn.GetComponentInChildren<Text>().text = "НАЧАТЬ АУКЦИОН";
		}
	}

	public void GoToAuctionClick()
	{
		// The preloader stays until UpdateData succeeds and destroys Loader-tagged objects, or
		// until a scene load replaces it.
		var preLoaderInstance = GameObject.Instantiate(this.preLoader, new Vector3(0, 0, 0), Quaternion.identity);
		preLoaderInstance.transform.SetParent(this._canvas.transform, false);
		var transforms = Canvas.GetComponentsInChildren<Transform>();
		var aP = transforms.Where(z => z.name.Split('-')[0] == "Applicant").Where(x => x.name.Contains('-')).ToList();
		var aI = transforms.Where(z => z.name.Split('-')[0] == "ApplicantIndivid").Where(x => x.name.Contains('-')).ToList();
		var aIF = transforms.Where(z => z.name.Split('-')[0] == "ApplicantIndividFirm").Where(x => x.name.Contains('-')).ToList();
		var alles = new Dictionary<Transform, int>();
		foreach (var pP in aP)
		{
			alles.Add(pP, (int)ApplicantType.Applicant);
		}
		foreach (var appI in aI)
		{
			alles.Add(appI, (int)ApplicantType.ApplicantIndivid);
		}
		foreach (var appIF in aIF)
		{
			alles.Add(appIF, (int)ApplicantType.ApplicantIndividFirm);
		}
		var cnt = 0;
		foreach (var ie in alles)
		{
			var appIdString = ie.Key.name.Substring(ie.Key.name.LastIndexOf('-') + 1);
			var appId = int.Parse(appIdString);
			var appType = (ApplicantType)ie.Value;
			var app = applicants.Where(z => z.Id == appId && z.ApplicantType == appType).SingleOrDefault();
			if (app.Allowed && app.Attended)
			{
				cnt++;
			}
			InputField[] infields = ie.Key.GetComponentsInChildren<InputField>();
			foreach (InputField infield in infields)
			{
				if (infield.name == "ApplicantNum")
				{
					// The field text, not the list, decides the saved number. An empty field saves
					// 0, and any difference sets needUpdate.
					if (!string.IsNullOrEmpty(infield.text))
					{
						if (int.Parse(infield.text) != app.ApplicantNumInLot)
						{
							applicants.Remove(app);
							app.ApplicantNumInLot = int.Parse(infield.text);
							applicants.Add(app);
							needUpdate = true;
						}
					}
					else
					{
						applicants.Remove(app);
						app.ApplicantNumInLot = 0;
						applicants.Add(app);
						needUpdate = true;
					}
				}
			}
		}
		// If nothing changed and no earlier save is pending, the auction opens with no write and
		// no request.
		if (needUpdate)
		{
			var ds = new DataService(MainMenuManager.dbName);
			// The local database is written before the request, so the changes survive even if the
			// post fails.
			ds.UpdateApplicants(this.applicants, this.lot.BuildingId);
			this.StartCoroutine(UpdateData());
		}
		else
		{
			SceneManager.LoadScene("Auction");
		}
	}

	/// <summary>
	/// Builds the JSON body by string concatenation and posts it. Booleans are written through
	/// ToString and every value is quoted. The Id's key depends on the applicant type; an unlisted
	/// type gets no Id key.
	/// </summary>
	private IEnumerator UpdateData()
	{
		var headers = UserLogin.client();
		string stepsJson = string.Empty;
		var cntt = 0;
		foreach (var st in this.applicants)
		{
			var who = string.Empty;
			switch (st.ApplicantType)
			{
				case ApplicantType.Applicant:
					who = "\"ApplicantId\":\"" + st.Id.ToString() + "\",";
					break;
				case ApplicantType.ApplicantIndivid:
					who = "\"ApplicantIndividId\":\"" + st.Id.ToString() + "\",";
					break;
				case ApplicantType.ApplicantIndividFirm:
					who = "\"ApplicantIndividFirmId\":\"" + st.Id.ToString() + "\",";
					break;
				default:
					break;
			}
			// Example: an admitted, present Applicant with Id 5 and number 1 gives
			// {"ApplicantId":"5","Allowed":"True","ApplicantNumInLot":"1","Attended":"True"}.
			// Every entry after the first is preceded by a comma.
			stepsJson += (cntt == 0 ? "" : ",") + @"{" + who + @"""Allowed"":""" + st.Allowed + @""",""ApplicantNumInLot"":""" + st.ApplicantNumInLot + @""",""Attended"":""" + st.Attended + @"""}";
			cntt++;
		}
		// The array is wrapped with the lot's BuildingId and the organizer's Id.
		string JsonArraystring = @"{ ""BuildingId"":""" + this.lot.BuildingId + @""", ""OrganizerId"":""" + this.organizer.Id + @""", ""Organizer67ApplicantPresenceDTO"":[" + stepsJson + @"]}";
		headers.Add("accept", "text/json");
		headers.Add("content-type", "application/json");

		var raw = System.Text.Encoding.UTF8.GetBytes(JsonArraystring);
		// Passing a body makes WWW send a POST; the coroutine resumes when the response arrives.
		var www = new WWW(UserLogin.APP_PATH + "api/Organizer67/PutApplicantsPresence", raw, headers);
		yield return www;

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log(www.text);
			print(www.error);
			// On error the current scene reloads, and needUpdate stays true, so the next click
			// sends again.
			SceneManager.LoadScene(Application.loadedLevel);
		}
		else
		{
			// Clearing the flag only after a successful response is what lets failed sends be
			// retried.
			needUpdate = false;
			var loaderPanel = GameObject.FindGameObjectsWithTag("Loader");
			foreach (var lP in loaderPanel)
			{
				Destroy(lP);
			}
			SceneManager.LoadScene("Auction");
		}
	}


	public void GoBackClick()
	{
		// Leaves without saving; only needUpdate carries over, because it is static.
		SceneManager.LoadScene("SelectLot");
	}

}
