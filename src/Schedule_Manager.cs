/*
 * Fetches the schedule for the user's type and shows it grouped by day. The reply is stored in
 * json, and ParseDates turns each item's startDate, endDate and description into entries grouped
 * by the calendar day of the start. PopulateButtons then rebuilds one button per day. Clicking a
 * button fills pooled rows with that day's time ranges and descriptions.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using System.Globalization;

using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Schedule_Manager : MonoBehaviour 
{

	public GameObject datePrefab;
	public Transform dateParent;
	public ObjectPool schedulePool;
	public Transform scrollParent;
	public string json;

	public List<Button> buttons = new List<Button>();

	public User_Info user_info;

	private CultureInfo cultureInfo;

	[Serializable]
	public class ScheduleDate 
	{
		public DateTime date;
		public List<ScheduleEntry> contents = new List<ScheduleEntry>();
	}

	[Serializable]
	public class ScheduleEntry 
	{
		public string time;
		public string description;
	}

	[SerializeField]
	private List<ScheduleDate> entries = new List<ScheduleDate>();

	private void Awake() {
		user_info = FindObjectOfType<User_Info>();

		//Setting our texts to brazillian portuguese.
		cultureInfo = CultureInfo.CreateSpecificCulture("pt-BR");
        // This changes the culture for the whole main thread, so ToShortTimeString here and any
        // other culture-dependent formatting on that thread follow pt-BR.
        Thread.CurrentThread.CurrentCulture = cultureInfo;


	}

    private void OnEnable() 
    {
        GetSchedule();
    }

    public void GetSchedule ()
    {
        WWWForm form = new WWWForm();
        form.AddField("code", user_info.userType);
        
        StartCoroutine(PelveTro.API.Sender.getJsonRoutine(GetScheduleCallback, PelveTro.API.Enviroment.param_Schedules, form, false));
    }

    public void GetScheduleCallback (string jsonCallback)
    {
        try
        {
            // Any exception from parsing is caught here. It is logged only in debug mode, and the
            // old buttons then remain.
            json = jsonCallback;
            ParseDates();
        }
        catch(Exception exc)
        {
            if(PelveTro.API.Sender.DebugMode == true)
            {
                Debug.Log(exc.Message);
            }
        }
    }

	public void ParseDates()
	{	
		entries.Clear();

        JsonData j_datas = JsonMapper.ToObject(json);
        foreach(JsonData j_data in j_datas)
		{
			DateTime tempStartDate;
			DateTime tempEndDate;
			try
			{
                // One unparseable date ends the whole parse. The buttons are then made for the days
                // read so far.
                if(!DateTime.TryParse((string) j_data["startDate"], cultureInfo, DateTimeStyles.None, out tempStartDate) || !DateTime.TryParse((string) j_data["endDate"], cultureInfo, DateTimeStyles.None, out tempEndDate))
                {
                    throw new System.Exception("Failed to parse date! Check the format.");
                }
			}
			catch(Exception exc)
			{
				Debug.Log(exc.Message);
                break;
			}
            
			// Items whose start falls on the same calendar day share one ScheduleDate, in JSON
			// order. For example, 14:00 and 16:00 on one day give one button with two rows.
			bool dateExists = false;
			for (int i = 0; i < entries.Count; i++)
			{
				if(entries[i].date.Date == tempStartDate.Date)
				{
					ScheduleEntry tempEntry = new ScheduleEntry();
					// Gives a range such as start and end times joined by two spaces and a dash,
					// in pt-BR short time format. The end's date is ignored.
					tempEntry.time = tempStartDate.ToShortTimeString() + "  - " + tempEndDate.ToShortTimeString();
					tempEntry.description = (string) j_data["description"];
					entries[i].contents.Add(tempEntry);
					dateExists = true;
					break;
				}
			}
			if(!dateExists)
			{
				ScheduleDate tempDate = new ScheduleDate();
				// The full start value is kept, but only its Day and Month are used for the button
				// label.
				tempDate.date = tempStartDate;
				ScheduleEntry tempEntry = new ScheduleEntry();
				tempEntry.time = tempStartDate.ToShortTimeString() + "  - " + tempEndDate.ToShortTimeString();
				tempEntry.description = (string) j_data["description"];
				tempDate.contents.Add(tempEntry);
				entries.Add(tempDate);
			}
		}
		PopulateButtons();
	}

	private void PopulateButtons()
	{
		// Old day buttons are destroyed on every parse, so repeated OnEnable calls do not pile
		// them up.
		foreach (var _button in buttons)
		{
			Destroy(_button.gameObject);
		}
		buttons.Clear();
		for (int i = 0; i < entries.Count; i++)
		{
			var button = GameObject.Instantiate(datePrefab, dateParent).GetComponent<Button>();
			// The lambda captures this per-iteration copy. Capturing i itself would give every
			// button the final loop value, entries.Count.
			int temp = i;
			button.onClick.AddListener(() => {
				PopulateSchedule(temp);
			});
		   // The label is day/month without zero padding, for example 5/3.
		   button.GetComponentInChildren<TextMeshProUGUI>().text = entries[i].date.Day + "/" + entries[i].date.Month;
		   buttons.Add(button);
		}
	}

	private void PopulateSchedule(int buttonId)
	{
		
		// All rows go back to the pool first, so only the chosen day's entries are shown.
		schedulePool.ReturnAllObjectsToPool();
		
		for (int i = 0; i < entries[buttonId].contents.Count; i++)
		{
			var content = schedulePool.GetPooledObject().GetComponent<Schedule_Content>();
			content.Time.text = entries[buttonId].contents[i].time;
			content.Title.text = entries[buttonId].contents[i].description;
			// Passing false keeps local layout values under the scroll parent, and the scale is
			// reset after reparenting.
			content.transform.SetParent(scrollParent, false);
			content.transform.localScale = Vector3.one;
		}
	}

}
