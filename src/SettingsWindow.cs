/*
 * Drives the settings window: a sound toggle persisted in PlayerPrefs, a social-login button with
 * its bonus coins, the version label, and actions for rating, liking, logging in and support mail.
 * The connect button starts hidden, is shown when the connect data reports a bonus above zero, and
 * is hidden again on login.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : GenericWindow
{
    public Toggle soundToggle;
    public Button connectToFacebookButton;
    public Text facebookBonusCoinsText;
    public Text versionText;


    private void OnFacebookLoggedIn()
    {
        connectToFacebookButton.gameObject.SetActive(false);
    }

    public void OnSoundToggled(Toggle p_toggle)
    {
        // Sound is all or nothing: the toggle sets the volume to 1 or 0 and saves that value under
        // the same key Awake reads.
        PlayerPrefs.SetFloat("SettingsWindow.GlobalVolume", AudioListener.volume = p_toggle.isOn ? 1 : 0);
    }

    public override void Awake()
    {
        base.Awake();

        // A missing key reads as 1, so sound starts on by default; the stored volume is applied to
        // the listener before the toggle mirrors it.
        float globalVolume = AudioListener.volume = PlayerPrefs.GetFloat("SettingsWindow.GlobalVolume", 1);
        if (globalVolume == 0)
        {
            soundToggle.isOn = false;
        } else
        {
            soundToggle.isOn = true;
        }

        FacebookManager.loggedInEvent +=OnFacebookLoggedIn;
        connectToFacebookButton.gameObject.SetActive(false);
        ComDataManager.main.GetDataObject<ConnectToFacebookData>().dataChangedEvent += OnFacebookConnectDataChanged;

        facebookBonusCoinsText.text = Tools.FormatCurrency(ComDataManager.main.GetDataObject<ConnectToFacebookData>().grant.coins, true, false);

        versionText.text = (GlobalFlags.isDebug ? "DEBUG: " : string.Empty) + " Version " +  Application.version;
    }

    private void OnFacebookConnectDataChanged(ConnectToFacebookData p_data)
    {
        if (p_data.grant.coins > 0)
        {
            connectToFacebookButton.gameObject.SetActive(true);
        }

        facebookBonusCoinsText.text = Tools.FormatCurrency(p_data.grant.coins, true, false);

    }

    #region Buttons

    public void OnRateUsClicked()
    {
        Tools.OpenGameInMarket();
    }

    public void OnLikeUsClicked()
    {
        Application.OpenURL("fb://facewebmodal/f?href=https://www.facebook.com/examplegamepage/");
    }

    public void OnConnectToFacebookClicked()
    {
        FacebookManager.LoginToFacebook(null);
    }

    public void OnContactUsClicked()
    {
        Tools.OpenSupportEMail();
    }

    #endregion
}
