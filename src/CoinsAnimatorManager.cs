using UnityEngine;

/// <summary>
/// Coin effects: coins that fly to the top bar's balance, and coins sprinkled around a point.
/// Without a coin prefab nothing is shown.
/// </summary>
public class CoinsAnimatorManager : MonoBehaviour
{
	private static CoinsAnimatorManager _instance;

	public GameObject coinPrefab;
	public float flyTime = 1f;
	public float delayBetweenCoins = 0.05f;

	public CoinsAnimatorManager()
	{
		_instance = this;
	}

	public static CoinsAnimatorManager instance
	{
		get
		{
			return _instance;
		}
	}

	public void Awake()
	{
		// The prefab is a template: only its copies are shown.
		if(coinPrefab != null)
		{
			coinPrefab.SetActive(false);
		}
	}

	/// <summary>
	/// p_count coins leave p_from one after another and are destroyed on reaching the balance.
	/// </summary>
	public void AnimateCoins(Vector3 p_from, int p_count)
	{
		Vector3 target = p_from;
		if(TopBarWindow.instance != null && TopBarWindow.instance.balanceText != null)
		{
			target = TopBarWindow.instance.balanceText.transform.position;
		}

		for(int i = 0; i < p_count; i++)
		{
			GameObject coin = SpawnCoin(p_from);
			if(coin == null)
			{
				return;
			}

			LeanTween.move(coin, target, flyTime)
				.setDelay(i * delayBetweenCoins)
				.setEase(LeanTweenType.easeInOutSine)
				.setOnComplete(() => { Destroy(coin); });
		}
	}

	/// <summary>
	/// p_count coins burst from p_at to random points up to p_spread away, shrink and are destroyed.
	/// </summary>
	public void SprinkleCoins(Vector3 p_at, int p_count, float p_spread)
	{
		for(int i = 0; i < p_count; i++)
		{
			GameObject coin = SpawnCoin(p_at);
			if(coin == null)
			{
				return;
			}

			Vector3 to = p_at + new Vector3(Random.Range(-p_spread, p_spread), Random.Range(-p_spread, p_spread), 0f);
			LeanTween.move(coin, to, flyTime).setEase(LeanTweenType.easeOutSine);
			LeanTween.scale(coin, Vector3.zero, flyTime)
				.setEase(LeanTweenType.easeInSine)
				.setOnComplete(() => { Destroy(coin); });
		}
	}

	private GameObject SpawnCoin(Vector3 p_position)
	{
		if(coinPrefab == null)
		{
			return null;
		}

		GameObject coin = Instantiate(coinPrefab);
		coin.transform.parent = transform;
		coin.transform.position = p_position;
		coin.SetActive(true);
		return coin;
	}
}
