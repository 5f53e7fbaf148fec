// Stand-in for Unity's UI (UnityEngine.UI) and events (UnityEngine.Events): plain data components.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		List<UnityAction> mListeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { mListeners.Add(call); }
		public void Invoke() { foreach (UnityAction a in mListeners.ToArray()) a(); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public Material material;
	}
	public class Text : Graphic { public string text = ""; }
	public class Image : Graphic
	{
		public Sprite sprite;
		float mFill = 1;
		public float fillAmount { get { return mFill; } set { mFill = Mathf.Clamp01(value); } }
	}
	public class RawImage : Graphic { public Texture texture; }
	/// <summary>
	/// Unlike Unity's Button, nothing here invokes onClick on a pointer click; only a direct Invoke
	/// fires it.
	/// </summary>
	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent : Events.UnityEvent {}
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
}
