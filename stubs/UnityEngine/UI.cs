// Part of a plain stand-in for the Unity engine, written for this project: the UI graphics (Graphic,
// Image, Text), Canvas and CanvasScaler. They keep what is set on them and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;

		internal override void OnAddedToGameObject() => UI.Graphic.EnsureRectTransform(gameObject);
	}

}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;

		public RectTransform rectTransform => transform as RectTransform;

		internal override void OnAddedToGameObject() => EnsureRectTransform(gameObject);

		// A UI graphic lives on a RectTransform, as Unity's RequireComponent makes sure.
		internal static void EnsureRectTransform(GameObject go)
		{
			if (!(go.transform is RectTransform)) go.AddComponent(typeof(RectTransform));
		}
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}

	public class Text : MaskableGraphic
	{
		string textValue = "";
		public int fontSize = 14;
		public FontStyle fontStyle = FontStyle.Normal;

		public virtual string text
		{
			get => textValue;
			set => textValue = value ?? "";
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800, 600);
	}
}
