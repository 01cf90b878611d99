// Replacement for the outside HSBColor helper used by PlaneData.cs, PlaneOfBestFit.cs,
// CreateSampleBehaviour.cs and CreateSamplePanelBehaviour.cs; written for this project.
// Hue, saturation, brightness and alpha, each from 0 to 1, with the conversions to and from Color.
using UnityEngine;

public struct HSBColor
{
	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(float h, float s, float b, float a)
	{
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	/// <summary>
	/// Brightness is the largest channel and saturation the spread over it. Hue is the position
	/// on the colour wheel: red 0, yellow 1/6, green 1/3, cyan 1/2, blue 2/3, magenta 5/6. Greys
	/// get hue 0 and saturation 0.
	/// </summary>
	public static HSBColor FromColor(Color color)
	{
		float r = color.r;
		float g = color.g;
		float bl = color.b;
		float max = Mathf.Max(r, Mathf.Max(g, bl));
		float min = Mathf.Min(r, Mathf.Min(g, bl));
		float delta = max - min;

		float hue = 0f;
		if (delta > 0f) {
			if (max == r) {
				hue = (g - bl) / delta;
				if (hue < 0f) {
					hue += 6f;
				}
			} else if (max == g) {
				hue = 2f + (bl - r) / delta;
			} else {
				hue = 4f + (r - g) / delta;
			}
			hue /= 6f;
		}
		float sat = max > 0f ? delta / max : 0f;
		return new HSBColor(hue, sat, max, color.a);
	}

	/// <summary>
	/// The wheel is cut into six sectors; in each, one channel is at brightness, one at
	/// brightness·(1−s), and the third moves between them. Hue wraps, so 1 is red again. Values
	/// outside 0..1 for s and b are clamped.
	/// </summary>
	public Color ToColor()
	{
		float sat = Mathf.Clamp01(s);
		float bri = Mathf.Clamp01(b);
		if (sat <= 0f) {
			return new Color(bri, bri, bri, a);
		}
		float hue = h - Mathf.Floor(h);
		float sector = hue * 6f;
		int i = (int)Mathf.Floor(sector);
		float f = sector - i;
		float p = bri * (1f - sat);
		float q = bri * (1f - sat * f);
		float t = bri * (1f - sat * (1f - f));
		switch (i) {
			case 0: return new Color(bri, t, p, a);
			case 1: return new Color(q, bri, p, a);
			case 2: return new Color(p, bri, t, a);
			case 3: return new Color(p, q, bri, a);
			case 4: return new Color(t, p, bri, a);
			default: return new Color(bri, p, q, a);
		}
	}
}
