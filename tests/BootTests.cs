using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootRunsTheLoadingStepsInOrderAndClosesToTheLobbyAfterTheConnectOffer()
	{
		Play.NewRun();
		AppLoadingWindow loading = AppLoadingWindow.instance;
		// The bar's fill starts at its progress and only rises.
		UnityEngine.UI.Image fill = loading.progressBar.fill;
		float last = 0f;
		bool rising = fill.fillAmount == 0f;
		Play.Until(() => { rising &= fill.fillAmount >= last; last = fill.fillAmount; return loading.numActions > 0 && loading.currentStepId >= loading.numActions; }, "the loading steps");
		Assert.True(rising);

		Assert.Equal(8, loading.numActions);
		Assert.Equal(1f, loading.progressBar.progress);
		Assert.Equal(Scene.ConfigPort(), ComManager.main.serverData.port);
		Assert.True(UTNotifications.Manager.Instance.initialized);
		Assert.Equal(DeltaDNA.DDNA.Instance.UserID, AppsFlyer.customerUserID);
		Assert.True(Facebook.Unity.FB.IsInitialized);
		Assert.True(AccountManager.main.isLoggedIn);
		Assert.True(IAPManager.IsInitialized());
		Assert.True(LobbyWindow.instance.isReady);

		// Not logged in to Facebook and the connect grant has coins: the offer shows instead of the lobby.
		Assert.True(loading.facebookConnectPopup.activeSelf);
		Assert.False(LobbyWindow.instance.isOpen);
		loading.ConnectToFacebook();
		Play.Until(() => LobbyWindow.instance.isOpen, "the lobby");
		Assert.Equal("facebook_connect_canceled", AppsFlyer.trackedEvents.Last().Key);
		Assert.False(loading.isOpen);
	}
}
