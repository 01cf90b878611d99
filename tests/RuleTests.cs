using UnityEngine;
using Xunit;

// The rules the measurements rest on, through the scripts' own static code.
public class RuleTests
{
	// A downward normal is flipped up, an upward line down: either face or end gives the same reading.
	[Fact]
	public void FlippedNormalsAndLinesReadAsTheirOtherSide()
	{
		Vector2 d = PlaneData.CalculateDipDipDirection(new Vector3(0f, -0.7071f, 0.7071f));
		Assert.Equal((45f, 0f), (Mathf.Round(d.x), Mathf.Round(d.y)));
		Vector2 p = PlaneData.CalculatePlungeTrend(new Vector3(0f, 1f, -1f));
		Assert.Equal((45f, 180f), (Mathf.Round(p.x), Mathf.Round(p.y)));
	}

	[Fact]
	public void EveryFeatureAndProbeNameReadsBackAsItself()
	{
		foreach (FeatureType f in System.Enum.GetValues(typeof(FeatureType)))
			Assert.Equal(f, FeatureTypeUtil.ToFeatureType(FeatureTypeUtil.ToString(f)));
		foreach (Probe p in System.Enum.GetValues(typeof(Probe)))
			Assert.Equal(p, ProbeUtil.ToProbe(p.ToString()));
		Assert.Equal(FeatureType.OTHER, FeatureTypeUtil.ToFeatureType("fault"));
		Assert.Equal(Probe.POINT, ProbeUtil.ToProbe("Point"));
	}
}
