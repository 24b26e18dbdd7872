/*
 * Awake wires the login window's buttons. Login goes through SyncServer and keeps the email and
 * returned token in MenuPlayerPrefs, where an empty token means logged out. After a login the
 * server progress is merged into the local values and then uploaded. SaveToServerRun can be called
 * at other times and does nothing while logged out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SyncSdk;

// Keeps the player's progress on the account sync server once logged in (Panel_Login_Register).
public class WebSyncManager : MonoBehaviour
{
	public static WebSyncManager WSM;

	/// <summary>
	/// The JSON body sent to and read from the server. trains holds space-separated entries, each a
	/// name followed by colon-separated colors.
	/// </summary>
	[Serializable]
	public class Progress
	{
		public int available_points;
		public int mission_complete;
		public string trains;
	}

	private MenuPlayerPrefs prefs;
	private Transform window;

	void Awake()
	{
		WSM = this;
		prefs = GetComponent<MenuPlayerPrefs>();
		window = transform.Find("Panel_Login_Register");
		window.Find("Panel_Login/Button_Login").GetComponent<Button>().onClick.AddListener(Login);
		window.Find("Panel_Logout/Button_Logout").GetComponent<Button>().onClick.AddListener(Logout);
		window.Find("Button_Close_Login").GetComponent<Button>().onClick.AddListener(Escape);
	}

	public void OnWindowOpen()
	{
		bool logged_in = prefs.token_value != "";
		window.Find("Panel_Login").gameObject.SetActive(!logged_in);
		window.Find("Panel_Logout").gameObject.SetActive(logged_in);
		window.Find("Panel_Logout/Text_Account").GetComponent<Text>().text = prefs.email_value;
		window.Find("Text_Login_Status").GetComponent<Text>().text = "";
	}

	public void Escape()
	{
		window.gameObject.SetActive(false);
	}

	public void SaveToServerRun()
	{
		if (prefs.token_value == "") return;
		Progress progress = new Progress();
		progress.available_points = prefs.available_points_value;
		progress.mission_complete = prefs.mission_complete_value;
		progress.trains = transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().GetOpenTrainsString();
		SyncServer.Save(prefs.token_value, JsonUtility.ToJson(progress));
	}

	private void Login()
	{
		string email = window.Find("Panel_Login/InputField_Email").GetComponent<InputField>().text;
		string token = SyncServer.Login(email, window.Find("Panel_Login/InputField_Password").GetComponent<InputField>().text);
		// A null token means the login failed: the status line shows the message and the stored
		// prefs stay unchanged.
		if (token == null)
		{
			window.Find("Text_Login_Status").GetComponent<Text>().text = LocalDictionary.dictionary["login_failed"];
			return;
		}
		prefs.SaveLoginPrefs(email, token);
		// Loading comes before saving, so the upload carries the merged values instead of
		// replacing the account with this device's alone.
		LoadFromServer();
		SaveToServerRun();
		OnWindowOpen();
	}

	private void Logout()
	{
		prefs.SaveLoginPrefs("", "");
		OnWindowOpen();
	}

	// what the account already has on the server is joined to what this device has
	private void LoadFromServer()
	{
		string data = SyncServer.Load(prefs.token_value);
		if (data == null) return;
		Progress progress = JsonUtility.FromJson<Progress>(data);
		// Each count keeps the larger side. A local value of 40 and a server value of 65 give 65,
		// so a sync never lowers them.
		prefs.available_points_value = Mathf.Max(prefs.available_points_value, progress.available_points);
		prefs.mission_complete_value = Mathf.Max(prefs.mission_complete_value, progress.mission_complete);
		foreach (string train in progress.trains.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] colors = train.Split(':');
			for (int i = 1; i < colors.Length; i++)
			{
				// An entry "A:x:y" sets the keys A_x and A_y to 1. An entry with no colon sets
				// nothing.
				PlayerPrefs.SetInt(colors[0] + "_" + colors[i], 1);
			}
		}
		prefs.SaveSync();
	}
}
