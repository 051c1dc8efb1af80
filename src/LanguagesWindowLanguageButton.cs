/*
 * Labels one language in its own tongue and switches the game to it. Assigning language refreshes
 * the label from the "Language as native" term at that language's index in the first source.
 * SetLanguage changes the current language only when that language is known.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class LanguagesWindowLanguageButton : MonoBehaviour
{
    public Text languageText;

    private string _language;
    public string language
    {
        get
        {
            return _language;
        }

        set
        {
            _language = value;
            SetLanguageText();
        }
    }

    public void SetLanguage()
    {
        if (LocalizationManager.HasLanguage(language, true, true))
        {
            LocalizationManager.CurrentLanguage = language;
        }
    }

    public void SetLanguageText()
    {
        int code = LocalizationManager.Sources[0].GetLanguageIndex(language, true);

        TermData term = LocalizationManager.GetTermData("Language as native");
        this.languageText.text = term.GetTranslation(code);

    }
}
