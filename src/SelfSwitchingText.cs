using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Shows each of its texts in turn, switchTime seconds apart, on the object's TextMeshPro, Text or
/// TextMesh.
/// </summary>
public class SelfSwitchingText : MonoBehaviour
{
	public float switchTime = 3f;

	private List<string> texts = new List<string>();
	private int _currentIndex = 0;
	private float elapsed = 0f;

	public int currentIndex
	{
		get
		{
			return _currentIndex;
		}
	}

	public void Init(List<string> p_texts)
	{
		texts = p_texts != null ? p_texts : new List<string>();
		_currentIndex = 0;
		elapsed = 0f;
		Show();
	}

	// Timed in Update rather than a coroutine, as the object may still be inactive at Init.
	public void Update()
	{
		if(texts.Count < 2)
		{
			return;
		}

		elapsed += Time.deltaTime;
		if(elapsed >= switchTime)
		{
			elapsed -= switchTime;
			_currentIndex = (_currentIndex + 1) % texts.Count;
			Show();
		}
	}

	private void Show()
	{
		if(texts.Count == 0)
		{
			return;
		}

		string text = texts[_currentIndex];

		TMPro.TextMeshPro textMeshPro = GetComponent<TMPro.TextMeshPro>();
		if(textMeshPro != null)
		{
			textMeshPro.text = text;
			return;
		}

		Text uiText = GetComponent<Text>();
		if(uiText != null)
		{
			uiText.text = text;
			return;
		}

		TextMesh textMesh = GetComponent<TextMesh>();
		if(textMesh != null)
		{
			textMesh.text = text;
		}
	}
}
