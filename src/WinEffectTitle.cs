using UnityEngine;

/// <summary>
/// Win title of the special win window: scales in on Play; Skip jumps to the end.
/// </summary>
public class WinEffectTitle : MonoBehaviour
{
	public float playTime = 0.5f;

	private bool _isFinished = false;

	public bool isFinished
	{
		get
		{
			return _isFinished;
		}
	}

	public void Play()
	{
		_isFinished = false;
		LeanTween.cancel(gameObject);
		transform.localScale = Vector3.zero;
		LeanTween.scale(gameObject, Vector3.one, playTime)
			.setEase(LeanTweenType.easeOutBack)
			.setOnComplete(Finish);
	}

	public void Skip()
	{
		LeanTween.cancel(gameObject);
		transform.localScale = Vector3.one;
		Finish();
	}

	private void Finish()
	{
		_isFinished = true;
	}
}
