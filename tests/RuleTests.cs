using System.IO;
using UnityEngine;
using Xunit;

// The rules the jobs rest on, through the scripts' own static code.
public class RuleTests
{
	[Theory]
	[InlineData(0f, 0.7071f, -0.7071f, 45f, 0f)]
	[InlineData(0.7071f, 0.7071f, 0f, 45f, 270f)]
	[InlineData(-0.5f, 0.8660f, 0f, 30f, 90f)]
	[InlineData(0f, -0.7071f, 0.7071f, 45f, 0f)]
	public void DipAndDipDirectionComeFromTheNormal(float x, float y, float z, float dip, float dipDirection)
	{
		Vector2 d = PlaneData.CalculateDipDipDirection(new Vector3(x, y, z));
		Assert.Equal(dip, d.x, 1);
		Assert.Equal(dipDirection, d.y, 1);
	}

	[Theory]
	[InlineData(0f, -1f, -1f, 45f, 0f)]
	[InlineData(1f, -1f, 0f, 45f, 270f)]
	[InlineData(0f, 1f, -1f, 45f, 180f)]
	public void PlungeAndTrendComeFromTheDownwardEnd(float x, float y, float z, float plunge, float trend)
	{
		Vector2 p = PlaneData.CalculatePlungeTrend(new Vector3(x, y, z));
		Assert.Equal(plunge, p.x, 1);
		Assert.Equal(trend, p.y, 1);
	}

	[Fact]
	public void RelativePathLeadsBackToTheModel()
	{
		string s = Path.DirectorySeparatorChar.ToString();
		string model = s + "data" + s + "site" + s + "m.kmz";
		string project = s + "data" + s + "proj" + s + "p.gvx";

		Assert.True(LoadSaveController.MakeRelativePath(model, project, false, out string rel));
		Assert.Equal(".." + s + ".." + s + "site" + s + "m.kmz", rel);
		Assert.Equal(model, LoadSaveController.ConstructAbsPath(project, rel));
	}

	[Fact]
	public void TemporarySavesAndUnrelatedPathsKeepTheAbsolutePath()
	{
		string s = Path.DirectorySeparatorChar.ToString();
		string model = s + "data" + s + "m.kmz";

		Assert.False(LoadSaveController.MakeRelativePath(model, s + "data" + s + "temp.gvx", true, out string temp));
		Assert.Equal(model, temp);
		Assert.False(LoadSaveController.MakeRelativePath("a" + s + "m.kmz", "b" + s + "p.gvx", false, out string other));
		Assert.Equal("a" + s + "m.kmz", other);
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
		Assert.Equal("Plane", ProbeUtil.ToString(Probe.BESTFITPLANE));
	}
}
