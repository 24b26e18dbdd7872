/*
 * Keeps one ads object alive across scenes: the first instance survives scene loads, and any later
 * copy destroys itself. On start, if an age answer is already stored, it initialises the ad SDK
 * and shows the banner unless Is_Pro is set; otherwise it opens the age panel of the GDPR dialog.
 * SaveRegionPrefs stores the dialog's answers in PlayerPrefs. A finished rewarded ad calls
 * Rewarded, which hands the reward on according to the active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Advertisment : MonoBehaviour
{
	public static Advertisment AD;

	[System.NonSerialized] public bool Is_Pro = false;
	public bool noadv = false;
	public bool Is_Chinese = false;
	public bool For_Distribution = false;
	[System.NonSerialized] public bool first_start = true;
	[System.NonSerialized] public int age_value;
	[System.NonSerialized] public int europe_value;

	private string age = "Age";
	private string non_personalized = "Non_Personalized_Ads";

	void Awake()
	{
		if (AD != null && AD != this)
		{
			// back in the menu: the first Adv stays, so the start screens are not shown again
			AD.first_start = false;
			Destroy(gameObject);
			return;
		}
		AD = this;
		DontDestroyOnLoad(gameObject);
		// PlayerPrefs.GetInt returns 0 when the key is missing, so age_value is 0 on a first run.
		age_value = PlayerPrefs.GetInt(age);
		europe_value = AdsSdk.Ads.InGdprRegion() ? 1 : 0;
	}

	void Start()
	{
		if (AD != this) return;
		// The stored age key shows that the dialog was answered before, so it is not opened again.
		if (PlayerPrefs.HasKey(age))
		{
			Init_Ads();
		}
		else
		{
			GameObject.Find("Canvas").transform.Find("Panel_Dialog_GDPR").gameObject.SetActive(true);
			GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_Age").gameObject.SetActive(true);
			GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_GDPR").gameObject.SetActive(false);
		}
	}

	public void SaveRegionPrefs(int _age, bool _non_personalized)
	{
		age_value = _age;
		PlayerPrefs.SetInt(age, age_value);
		PlayerPrefs.SetInt(non_personalized, _non_personalized ? 1 : 0);
		PlayerPrefs.Save();
	}

	public void Init_Ads()
	{
		if (noadv) return;
		// The non-personalized flag is stored as 1 or 0. A missing key reads as 0, which means
		// personalized ads.
		AdsSdk.Ads.Initialize(PlayerPrefs.GetInt(non_personalized) == 1);
		if (!Is_Pro)
		{
			AdsSdk.Ads.ShowBanner();
		}
	}

	public void HideBanner()
	{
		AdsSdk.Ads.HideBanner();
	}

	public bool RewardedAdIsLoaded()
	{
		return !noadv && AdsSdk.Ads.RewardedReady();
	}

	public void ShowRewardedAd()
	{
		AdsSdk.Ads.ShowRewarded(Rewarded);
	}

	// the reward goes back to whoever asked for the ad: mission skip, free-play unlocks, or the level's added train
	private void Rewarded()
	{
		if (SceneManager.GetActiveScene().name == "main_menu")
		{
			// GameObject.Find sees only active objects, so an open mission menu gets the skip and
			// any other case goes to free play.
			if (GameObject.Find("Panel_Mission_Menu"))
			{
				GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().skip_mission();
			}
			else
			{
				GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().unlock_reward();
			}
		}
		else
		{
			controls.CTRL.AddTrainByAdsSuccess();
		}
	}
}
