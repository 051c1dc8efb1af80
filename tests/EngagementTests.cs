/*
 * Feeds scripted DeltaDNA engagement answers to the app and checks what each action does. An offer
 * answer opens a filled purchase window. A store answer opens the store, and the inactivity point
 * is asked again a minute later. Notification answers schedule local notification groups, which
 * are offset by readiness, replaced on the next run and stored across runs.
 */
using System.Collections.Generic;
using System.Linq;
using DeltaDNA;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class EngagementTests
{
	/// <summary>
	/// These are the three decision points whose answers the tests script.
	/// </summary>
	const string inactivity = "Client_Configuration_InactivityNotification", bonus = "Client_Configuration_PeriodicBonus", missions = "Client_Configuration_DailyMission";

	/// <summary>
	/// Wraps an action in the parameters key of an engagement response.
	/// </summary>
	static Dictionary<string, object> Answer(object p_parameters)
	{
		return new Dictionary<string, object> { { "parameters", p_parameters } };
	}

	/// <summary>
	/// Builds a notification action with one notification per delta, so each alert text differs by
	/// its delta.
	/// </summary>
	static object Notify(params int[] p_deltas)
	{
		return new { action = "notification", notifications = p_deltas.Select(d => new { deltaSeconds = d, title = "T", alert = "A" + d }) };
	}

	static int[] Scheduled()
	{
		// Returns the trigger times of every scheduled local notification, sorted so that
		// comparisons do not depend on scheduling order.
		return UTNotifications.Manager.Instance.scheduled.Select(n => n.triggerInSeconds).OrderBy(t => t).ToArray();
	}

	[Fact]
	public void OfferAnswerOpensTheFilledOfferAndStoreAnswerOpensTheStoreOnTheInactivityRepeatAndTheBannerFallsBackToEnglish()
	{
		Play.NewRun();
		DDNA.Instance.SetEngagementResponse("Client_App_Load_Complete", Answer(new { action = "offer", id = "offer_1" }));
		PurchaseOfferWindow offer = Object.FindObjectOfType<PurchaseOfferWindow>();
		Play.Until(() => offer.isOpen, "the offer");
		IAPProductsData.IAPProduct product = ComDataManager.main.GetDataObject<IAPProductsData>().products["offer_1"];
		Assert.Equal(Tools.FormatCurrency(product.coinValue, false, false), offer.purchaseButtons[0].coinsValueText.text);
		Assert.Equal(product.localizedPrice, offer.purchaseButtons[0].priceText.text);
		// The offer is expected to count as one ad shown in the session.
		Assert.Equal(1, DeltaDNAAdAction.totalAdsShownInSession);

		DDNA.Instance.SetEngagementResponse(inactivity, Answer(new { action = "store" }));
		int asked = DDNA.Instance.requestedEngagements.Count(e => e.DecisionPoint == inactivity);
		Play.Until(() => StoreWindow.instance.isOpen, "the store");
		// Opening the store comes with exactly one more inactivity request.
		Assert.Equal(asked + 1, DDNA.Instance.requestedEngagements.Count(e => e.DecisionPoint == inactivity));
		float start = Time.time;
		Play.Until(() => DDNA.Instance.requestedEngagements.Count(e => e.DecisionPoint == inactivity) == asked + 2, "the next inactivity request");
		// The next inactivity request follows about 60 s of game time later, within 0.1 s.
		Assert.InRange(Time.time - start, 59.9f, 60.1f);

		// The banner of the start language came, and the device language was told; there is no Spanish banner.
		Assert.NotNull(offer.backgroundImage.sprite);
		Assert.Contains(DDNA.Instance.recordedEvents, e => e.Key == "clientDevice" && (string)e.Value["userLanguage"] == "en");
		Sprite english = offer.backgroundImage.sprite;
		I2.Loc.LocalizationManager.CurrentLanguage = "Spanish";
		Play.Until(() => offer.backgroundImage.sprite != english, "the English banner in place of the Spanish one");
	}

	[Fact]
	public void NotificationGroupsAreOffsetByReadinessReplacedAndKeptAcrossRuns()
	{
		// The login reply brings the bonus's and the missions' readiness: each point is asked then.
		Play.NewRun();
		DDNA.Instance.SetEngagementResponse(bonus, Answer(Notify(10, 20)));
		DDNA.Instance.SetEngagementResponse(missions, Answer(Notify(5)));
		Play.Until(() => Scheduled().Length == 3, "the bonus and missions notifications");
		// Each delta is offset by its feature's readiness. Deltas 10 and 20 become 3610 and 3620,
		// so the bonus was 3600 s away; delta 5 becomes 86405, so the missions were 86400 s away.
		Assert.Equal(new[] { 3610, 3620, 86405 }, Scheduled());
		int missionsId = UTNotifications.Manager.Instance.scheduled.Single(n => n.triggerInSeconds == 86405).id;

		// The next run replaces the bonus group and keeps the missions group, which gets no answer.
		Play.NewRun(p_keepDevice: true);
		DDNA.Instance.SetEngagementResponse(bonus, Answer(Notify(30)));
		Play.Until(() => Scheduled().SequenceEqual(new[] { 3630 }), "the new bonus notification");
		// The groups are stored in PlayerPrefs as JSON that maps each decision point to its
		// notification ids.
		JObject groups = JObject.Parse(PlayerPrefs.GetString("DeltaDNALocalNotificationAction.notificationGroups"));
		Assert.Equal(new[] { UTNotifications.Manager.Instance.scheduled.Single().id }, groups[bonus].ToObject<int[]>());
		Assert.Equal(new[] { missionsId }, groups[missions].ToObject<int[]>());

		// Nothing to offset from: the old group stays.
		ComDataManager.main.GetDataObject<PeriodicBonusData>().secondsUntilReady = 0;
		Object.FindObjectOfType<DeltaDNALocalNotificationAction>().HandleResponse(bonus, JObject.FromObject(Notify(40)));
		// With secondsUntilReady at 0, the 3630 notification stays and nothing new is scheduled.
		Assert.Equal(new[] { 3630 }, Scheduled());
	}
}
