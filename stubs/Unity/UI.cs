// Stands in for the UI widgets (Unity engine, UnityEngine.UI): images, texts, buttons and scrollbars keeping what is set on them.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1;

		protected internal override string HostDescribe()
		{
			var size = sprite != null ? " sprite " + (sprite.name.Length > 0 ? "'" + sprite.name + "' " : "") + sprite.rect.width + "x" + sprite.rect.height : " no sprite";
			return "Image" + size + " " + MediaText.Color(color) + " fill " + MediaText.Num(fillAmount) + MediaText.Enabled(enabled);
		}
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";

		protected internal override string HostDescribe() => "Text '" + text + "' " + MediaText.Color(color) + MediaText.Enabled(enabled);
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		/// <summary>
		/// Nothing here raises onClick on its own; in Unity the button raises it when clicked while
		/// interactable.
		/// </summary>
		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

		protected internal override string HostDescribe() => "Button" + (interactable ? " interactable" : " not interactable") + MediaText.Enabled(enabled);
	}

	/// <summary>value is clamped to 0..1; a change raises onValueChanged.</summary>
	public class Scrollbar : Selectable
	{
		public class ScrollEvent : UnityEvent<float>
		{
		}

		float _value;

		public ScrollEvent onValueChanged { get; } = new ScrollEvent();

		public float value
		{
			get { return _value; }
			set
			{
				var v = Mathf.Clamp01(value);
				if (v != _value)
				{
					_value = v;
					onValueChanged.Invoke(v);
				}
			}
		}

		protected internal override string HostDescribe() => "Scrollbar " + MediaText.Num(_value) + MediaText.Enabled(enabled);
	}
}
