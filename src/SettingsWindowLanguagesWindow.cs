/*
 * Fills a scroll list with one button per available language when the window starts, stacking them
 * downwards by the template's height; clicking any button also closes this window.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;

public class SettingsWindowLanguagesWindow : GenericWindow
{

    public GameObject languageButtonTemplate;
    public RectTransform scrollViewContentContainer;

    private List<string> languages;

    public override void Start()
    {
        base.Start();


        languages = LocalizationManager.GetAllLanguages();

        int count = 0;

        foreach (var language in languages)
        {
            GameObject languageButtonGameObject = Instantiate(languageButtonTemplate);
            languageButtonGameObject.SetActive(true);
            languageButtonGameObject.transform.parent = scrollViewContentContainer;
            // Each button sits one template height below the previous one: with a height of 80,
            // the third button (count 2) lands at y = -160.
            languageButtonGameObject.transform.localPosition = new Vector2 {y = -languageButtonTemplate.GetComponent<RectTransform>().sizeDelta.y * count};
            // Reparenting keeps the world scale, so the local scale is reset to one.
            languageButtonGameObject.transform.localScale = Vector3.one;
            languageButtonGameObject.GetComponent<LanguagesWindowLanguageButton>().language = language;


            languageButtonGameObject.GetComponent<Button>().onClick.AddListener(Close);


            count++;
        }


    }

}
