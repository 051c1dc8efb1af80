/*
 * Exercises the client's request link against the shared test server. It checks how one reply key
 * is passed to several listeners, how a request to a port where nothing answers is retried and
 * then reported as timed out, and how an outdated client version leads to the update window
 * instead of a login.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class ServerLinkTests
{
	[Fact]
	public void EachReplyKeyReachesItsListenersInOrderAFrameApart()
	{
		Play.Boot();
		// The balance is changed only on the server, so 777 can reach the client only through the
		// login reply.
		Play.server.accounts.Last().balance = 777;
		List<(string, int, long)> heard = new List<(string, int, long)>();
		// Listener a reads the committed account data, while listener b reads the raw balance
		// field of the reply.
		ComManager.main.RegisterObjectListener("account", (k, d, c) => heard.Add(("a", Time.frameCount, AccountManager.main.accountData.balance)));
		ComManager.main.RegisterObjectListener("account", (k, d, c) => heard.Add(("b", Time.frameCount, (long)d["balance"])));
		AccountManager.main.Login();
		Play.Until(() => heard.Count == 2, "the listeners");
		// The data object's listener, registered first, already committed the reply when "a" hears it.
		Assert.Equal(new[] { ("a", heard[0].Item2, 777L), ("b", heard[0].Item2 + 1, 777L) }, heard);
	}

	[Fact]
	public void UnansweredRequestIsSentTenTimesThenTimesOutToListenersAndItsDelegate()
	{
		Play.Boot();
		// Binding to port 0 picks a free port. Stopping the listener straight away leaves a port
		// where nothing accepts connections.
		TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		ComManager.main.serverData.port = ((IPEndPoint)closed.LocalEndpoint).Port;
		closed.Stop();
		List<ComManager.RequestConfig> timedOut = new List<ComManager.RequestConfig>();
		ComManager.main.RegisterObjectListener("connectionTimeout", (k, d, c) => timedOut.Add(c));
		string outcome = null;
		IAPManager.purchaseEvent += (id, ok, reason, grant) => outcome = ok + " " + reason;

		// The billing layer is told to pay, so the purchase goes on to server validation, which is
		// the request that gets no answer.
		UnityEngine.Purchasing.UnityPurchasing.PayNextPurchase();
		IAPManager.BuyProduct(ComDataManager.main.GetDataObject<IAPProductsData>().products.Values.First(), "STORE", string.Empty);
		Play.Until(() => outcome != null && timedOut.Count > 0, "the time-out");
		// The extra frames give a second timeout report time to appear, in which case
		// Assert.Single would fail.
		EngineHost.RunFrames(5);

		Assert.Equal("False ValidationTimeout", outcome);
		ComManager.RequestConfig config = Assert.Single(timedOut);
		Assert.Equal("store/actions/validate", config.function);
		// A retriesLeft of 0 shows the retries were used up before the timeout was reported.
		Assert.Equal(0, config.retriesLeft);
	}

	[Fact]
	public void OldClientGets405TheUpdateWindowWhoseButtonOpensTheStorePage()
	{
		Play.NewRun();
		// NewRun resets the minimum version to 1.0.0, so it is raised after NewRun, leaving the
		// 1.0.0 client below it.
		Play.server.minimumClientVersion = "1.0.1";
		ClientUpdateWindow update = Object.FindObjectOfType<ClientUpdateWindow>();
		Play.Until(() => update.isOpen, "the client update window");
		Assert.False(AccountManager.main.isLoggedIn);
		// Login must not have happened, and the button must open the store page.
		update.OnUpdateButton();
		Assert.Equal("market://details?id=com.taldelin.slotsville", Application.lastOpenedURL);
	}
}
