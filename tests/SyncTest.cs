/*
 * Checks account login through SyncServer and the transfer of progress both ways. A login with
 * empty fields is refused with a status text; a successful one stores a token, shows the logout
 * panel, and a later unlock of a train colour is saved on the server under that token. Logging in
 * brings progress saved from another device into PlayerPrefs, and logging out clears the token so
 * later unlocks are not sent.
 */
using SyncSdk;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SyncTest : GameTest
{
	static bool Shown(string path) => Find(path).activeInHierarchy;

	void LogIn(string email, string password)
	{
		Click("Button_Login_Logout");
		Get<InputField>("InputField_Email").text = email;
		Get<InputField>("InputField_Password").text = password;
		Click("Button_Login");
	}

	/// <summary>
	/// Unlocks colour 3 of train_passenger_1 through the purchase dialog's second button.
	/// </summary>
	void UnlockColourByAd()
	{
		Click("Button_FreePlay");
		Click("Button_Prev_Task");
		Click("Button_Color_3");
		Click("Button_Buy_Train");
		Click("Panel_Dialog/Image_DIALOG/Button_2");
	}

	[Fact]
	public void LoginThenAnUnlockSendsTheProgress()
	{
		Load("main_menu");
		Get<InputField>("InputField_Age").text = "30";
		Click("Button_1_Age");
		LogIn("", "");
		Assert.Equal("Wrong e-mail or password", Get<Text>("Text_Login_Status").text);
		Assert.True(Shown("Panel_Login"));
		LogIn("a@b.c", "pw");
		Assert.True(Shown("Panel_Logout"));
		Assert.Equal("a@b.c", Get<Text>("Text_Account").text);
		string token = PlayerPrefs.GetString("Token");
		Assert.NotEqual("", token);
		Escape();
		Assert.False(Shown("Panel_Login_Register"));
		Assert.True(Shown("Panel_Menu"));
		UnlockColourByAd();
		// The progress JSON keeps unlocked colours in a trains string of train:colour pairs.
		Assert.Contains("\"trains\":\"train_passenger_1:3\"", SyncServer.Load(token));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LoginJoinsTheAccountsProgressAndLogoutStopsSending()
	{
		string token = SyncServer.Login("a@b.c", "pw"); // progress sent from another device
		SyncServer.Save(token, "{\"available_points\":7000,\"mission_complete\":3,\"trains\":\"train_passenger_1:4\"}");
		Load("main_menu");
		LogIn("a@b.c", "pw");
		Assert.Equal(7000, PlayerPrefs.GetInt("Available_Points"));
		Assert.Equal(3, PlayerPrefs.GetInt("MissionComplete"));
		// The entry train_passenger_1:4 becomes the key train_passenger_1_4 set to 1.
		Assert.Equal(1, PlayerPrefs.GetInt("train_passenger_1_4"));
		Click("Button_Logout");
		Assert.Equal("", PlayerPrefs.GetString("Token"));
		Assert.True(Shown("Panel_Login"));
		Click("Button_Close_Login");
		UnlockColourByAd();
		// The saved token still names the account on the server, so this shows the new unlock
		// never arrived there.
		Assert.DoesNotContain("train_passenger_1:3", SyncServer.Load(token));
		Assert.Empty(Engine.errors);
	}
}
