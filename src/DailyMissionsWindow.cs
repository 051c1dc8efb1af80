/*
 * Lists the daily missions and their overall progress. Whenever DailyMissionsData changes,
 * OnDataChanged destroys every row in the container and builds one row per mission from a hidden
 * template prefab. It then sets the progress sprite, the task count and the coin reward texts.
 * Language changes re-raise the data event, so the same path re-renders every text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DailyMissionsWindow : GenericWindow 
{
	public Text completeTasksText;
	public Text coinsText;

	public Image progressImage;
	public List<Sprite> progressImages = new List<Sprite>();

	public RectTransform contentContainer;
	public GameObject missionProgressPrefab;

	public DailyMissionsWindow() : base() {}

	public override void Awake() 
	{
		base.Awake();

		// The template itself stays inactive; each clone is activated on its own.
		missionProgressPrefab.SetActive(false);

		ComDataManager.main.ListenTo<DailyMissionsData>("dailyMissions").dataChangedEvent += OnDataChanged;

		Tools.safeLocalizeDelegates.Add(OnLocalize);
	}

	private void OnLocalize()
	{
		ComDataManager.main.GetDataObject<DailyMissionsData>().RaiseDataChangedEvent();
	}

	public void OnDataChanged(DailyMissionsData p_data) 
	{
		while(contentContainer.childCount > 0)
		{
			// DestroyImmediate is needed because a plain Destroy would leave the child in place
			// until the frame ends, and this loop would never see childCount drop.
			GameObject.DestroyImmediate(contentContainer.GetChild(0).gameObject);
		}

		foreach(DailyMissionData missionData in p_data.missions)
		{
			GameObject missionGameObject = GameObject.Instantiate(missionProgressPrefab) as GameObject;
			missionGameObject.SetActive(true);

			RectTransform missionRectTransform = missionGameObject.GetComponent<RectTransform>();
			missionRectTransform.SetParent(contentContainer);
			missionRectTransform.localScale = Vector3.one;
			missionRectTransform.localPosition = Vector3.zero;

			missionGameObject.GetComponent<DailyMissionsWindowMission>().Init(missionData);
		}

		// progress indexes the sprite list directly, so the list needs an entry for every progress
		// value the data can hold.
		progressImage.sprite = progressImages[p_data.progress];
		completeTasksText.text = I2.Loc.LocalizationManager.GetTermTranslation("DailyMissionsWindow_CompleteTasksText").Replace("{NUM}", ComDataManager.main.GetDataObject<DailyMissionsData>().missions.Length.ToString());
		coinsText.text = I2.Loc.LocalizationManager.GetTermTranslation("DailyMissionsWindow_CoinsText").Replace("{COINS}", Tools.FormatCurrency(ComDataManager.main.GetDataObject<DailyMissionsData>().grant.coins, true));
	}
}
