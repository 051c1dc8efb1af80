using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Progress bar whose fill image starts at the progress and tweens to each new value over tweenTime.
/// </summary>
public class GenericProgressBar : MonoBehaviour
{
	public Image fill;
	public float tweenTime = 0.5f;

	private float _progress = 0f;

	public float progress
	{
		get
		{
			return _progress;
		}
	}

	public void Awake()
	{
		if(fill != null)
		{
			fill.fillAmount = _progress;
		}
	}

	/// <summary>
	/// p_progress is clamped to 0..1; a running tween on this object is replaced, and the new one
	/// starts from the fill's current amount.
	/// </summary>
	public void SetProgress(float p_progress)
	{
		_progress = Mathf.Clamp01(p_progress);

		if(fill == null)
		{
			return;
		}

		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, fill.fillAmount, _progress, tweenTime)
			.setOnUpdate((float p_value) => { fill.fillAmount = p_value; });
	}
}
