// Stand-in for Unity's UnityEngine.UI (uGUI): Graphic, Image, Text, Selectable, Button, Slider, Toggle, InputField, Dropdown, CanvasScaler.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = new Color(1f, 1f, 1f, 1f);
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Image : Graphic
	{
		float _fillAmount = 1f;
		public Sprite sprite;
		public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
		public float lineSpacing = 1f;
		// width of the longest line, half an em a character
		public float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in (text ?? "").Split('\n')) longest = Math.Max(longest, line.Length);
				return longest * fontSize * 0.5f;
			}
		}
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		// like Unity: a CanvasGroup above with interactable off blocks it too
		public bool IsInteractable()
		{
			if (!interactable) return false;
			// The walk never stops early here, while Unity stops at a CanvasGroup whose
			// ignoreParentGroups is set, so groups above that one still block this stub.
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>()) if (!g.interactable) return false;
			return true;
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		float _value;
		public float minValue = 0f, maxValue = 1f;
		public SliderEvent onValueChanged = new SliderEvent();
		public float value
		{
			get => _value;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == _value) return;
				_value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		bool _isOn = true;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public bool isOn
		{
			get => _isOn;
			set
			{
				if (value == _isOn) return;
				_isOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class InputField : Selectable
	{
		public string text = "";
	}

	public class Dropdown : Selectable
	{
		public class OptionData { public string text; public OptionData() { } public OptionData(string text) { this.text = text; } }
		public class DropdownEvent : UnityEvent<int> { }
		int _value;
		public List<OptionData> options = new List<OptionData>();
		public DropdownEvent onValueChanged = new DropdownEvent();
		// clamped to the options when the scene gives any
		public int value
		{
			get => _value;
			set
			{
				// With no options this stub stores the raw value and fires onValueChanged, whereas
				// Unity's Dropdown, while playing, ignores the assignment.
				int v = options.Count > 0 ? Math.Clamp(value, 0, options.Count - 1) : value;
				if (v == _value) return;
				_value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class CanvasScaler : MonoBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800f, 600f);
		public float matchWidthOrHeight;
		// Unity's Scale With Screen Size, match mode MatchWidthOrHeight
		internal float ScaleFactor()
		{
			float w = (float)Math.Log(Screen.width / referenceResolution.x, 2), h = (float)Math.Log(Screen.height / referenceResolution.y, 2);
			return (float)Math.Pow(2, w + (h - w) * matchWidthOrHeight);
		}
	}
}
