/*
 * Checks the settings window: the version text, the three link buttons, language switching through
 * the languages list, and whether the sound setting survives a reboot that keeps the device
 * folder.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
	[Fact]
	public void SoundIsKeptLanguagesRelocaliseAndTheButtonsOpenTheirAddresses()
	{
		Play.Boot();
		SettingsWindow settings = Object.FindObjectOfType<SettingsWindow>();
		Assert.Equal(" Version 1.0.0", settings.versionText.text);
		settings.OnRateUsClicked();
		Assert.Equal("market://details?id=com.taldelin.slotsville", Application.lastOpenedURL);
		settings.OnLikeUsClicked();
		Assert.Equal("fb://facewebmodal/f?href=https://www.facebook.com/examplegamepage/", Application.lastOpenedURL);
		settings.OnContactUsClicked();
		// Only the prefix is compared; the rest of the subject line is not fixed.
		Assert.StartsWith("mailto:support@taldelin.com?subject=slotsville%201.0.0%20", Application.lastOpenedURL);

		SettingsWindowLanguagesWindow languages = Object.FindObjectOfType<SettingsWindowLanguagesWindow>();
		languages.Open("Settings");
		LanguagesWindowLanguageButton[] buttons = languages.scrollViewContentContainer.GetComponentsInChildren<LanguagesWindowLanguageButton>(false);
		Assert.Equal(new[] { "English", "Español" }, buttons.Select(b => b.languageText.text));
		// The row's onClick: its own handler, then the window's close.
		buttons[1].SetLanguage();
		buttons[1].GetComponent<Button>().onClick.Invoke();
		Assert.False(languages.isOpen);
		// Text in a different window changes too, so switching languages relocalises globally.
		Assert.Equal("Completa las 3 misiones", Object.FindObjectOfType<DailyMissionsWindow>().completeTasksText.text);
		// The language change reaches the device report asynchronously, so the test waits for it.
		Play.Until(() => DeltaDNA.DDNA.Instance.recordedEvents.Any(e => e.Key == "clientDevice" && (string)e.Value["userLanguage"] == "es"), "the device language report");

		settings.soundToggle.isOn = false;
		settings.OnSoundToggled(settings.soundToggle);
		Assert.Equal(0f, AudioListener.volume);
		// Volume is set back to 1 so that the value after the reboot can only come from the saved
		// setting.
		AudioListener.volume = 1f;
		Play.Boot(p_keepDevice: true);
		Assert.Equal(0f, AudioListener.volume);
		Assert.False(Object.FindObjectOfType<SettingsWindow>().soundToggle.isOn);
	}
}
