/*
 * Maps a sample's probe type and feature type to positions in one flat list of sibling rows. In
 * that list a marker Transform starts each group in a fixed order: PlanarFeatures, S0 through
 * OtherPlanar, LinearFeatures, Intersection through OtherLineation, then MultiLine, TextLabel,
 * Ruler, Hotspot and BFC. GetSiblingSlotIndex gives the slot where a new entry joins its group,
 * the two GetSiblingIndex overloads give the group's own marker, and CheckHeading hides headings
 * when a group is down to its last entry. Positions are read live from GetSiblingIndex, so
 * comparisons between markers assume they share one parent and depend on the current row order.
 */
using UnityEngine;

/* THIS IF THE CODE THAT CHANGES WHERE THE SLOT GETS PUT IN THE SAMPLELIST HEIRARCHY */

public class SampleButtonIndexChooser : MonoBehaviour
{
    /// <summary>
    /// Singleton reference assigned in Awake; it stays null until that runs, and if more than one
    /// instance wakes, the last one to do so is kept.
    /// </summary>
    public static SampleButtonIndexChooser Instance;

    /// <summary>
    /// Marker rows for each group. Their relative order in the shared parent is what every method
    /// here reads: the planar markers come first, then the linear ones, then the single-group probe
    /// types ending with BFC.
    /// </summary>
    public     Transform PlanarFeatures;
    public     Transform S0;
    public     Transform S1;
    public     Transform SQuestion;
    public     Transform Fault;
    public     Transform Joint;
    public     Transform Vein;
    public     Transform FoldAxialPlane;
    public     Transform OtherPlanar;

    public     Transform LinearFeatures;
    public     Transform Intersection;
    public     Transform FoldAxis;
    public     Transform Stretching;
    public     Transform L1;
    public     Transform L2;
    public     Transform L3;
    public     Transform Mineral;
    public     Transform Slickenline;
    public     Transform Slickenfibre;
    public     Transform OtherLineation;

    public     Transform MultiLine;

    public     Transform TextLabel;

    public     Transform Ruler;
    public     Transform Hotspot;
    public     Transform BFC;

    /// <summary>
    /// Heading objects shown or hidden per group. Showing goes through
    /// SampleHeadingToggleController.StartItUp before SetActive(true), so each heading needs that
    /// component; CheckHeading only ever hides them.
    /// </summary>
    public GameObject PlanarFeaturesHeading;
    public GameObject S0Heading;
    public GameObject S1Heading;
    public GameObject SQuestionHeading;
    public GameObject FaultHeading;
    public GameObject JointHeading;
    public GameObject VeinHeading;
    public GameObject FoldAxialPlaneHeading;
    public GameObject OtherPlanarHeading;

    public GameObject LinearFeaturesHeading;
    public GameObject IntersectionHeading;
    public GameObject FoldAxisHeading;
    public GameObject StretchingHeading;
    public GameObject L1Heading;
    public GameObject L2Heading;
    public GameObject L3Heading;
    public GameObject MineralHeading;
    public GameObject SlickenlineHeading;
    public GameObject SlickenfibreHeading;
    public GameObject OtherLineationHeading;

    public GameObject MultiLineHeading;

    public GameObject TextLabelHeading;

    public GameObject RulerHeading;
    public GameObject HotspotHeading;
    public GameObject BFCHeading;

    void Awake()
    {
        // Awake runs before Start, so objects loaded in the same scene that read Instance from
        // Start see it set.
        Instance = this;
    }

    /// <summary>
    /// Returns the sibling index a new entry for pd should take to sit at the end of its group: the
    /// index of the next group's marker, which the entry pushes one row down if placed there with
    /// SetSiblingIndex. When activateHeading is true it also shows the group heading and, for
    /// planar and lineation features, the section heading above it. Feature types with no case
    /// return 0, the top of the list.
    /// </summary>
    public int GetSiblingSlotIndex(PlaneData pd, bool activateHeading)
    {
        switch (pd.GetProbeType())
        {
            // BFC is the last group and has no next marker to stop before; the slot is the row
            // just after the BFC marker, which puts the entry at the front of the BFC group rather
            // than at its end.
            case Probe.BESTFITCIRCLE:

                if (activateHeading) {
                    // StartItUp runs before SetActive; its work is guarded by isInitialised, so
                    // repeated activations do not add listeners or event subscriptions twice.
                    BFCHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    BFCHeading.SetActive(true);
                }
                return BFC.GetSiblingIndex() + 1;

            case Probe.HOTSPOT:

                if (activateHeading) {
                    HotspotHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    HotspotHeading.SetActive(true);
                }
                // Hotspot entries stop before the BFC marker because BFC follows Hotspot in the
                // list.
                return BFC.GetSiblingIndex();

            case Probe.RULER:
                
                if (activateHeading) {
                    RulerHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    RulerHeading.SetActive(true);
                }
                // Ruler entries end before the Hotspot marker; each single-group probe type stops
                // at the marker that follows it in the list.
                return Hotspot.GetSiblingIndex();

            case Probe.TEXTLABEL:
                
                if (activateHeading) {
                    TextLabelHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    TextLabelHeading.SetActive(true);
                }
                return Ruler.GetSiblingIndex();

            case Probe.MULTILINE:
                
                if (activateHeading) {
                    MultiLineHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    MultiLineHeading.SetActive(true);
                }
                return TextLabel.GetSiblingIndex();

            // Lineations first show the LinearFeatures section heading and then pick the subgroup,
            // so the section heading is shown even when the feature type matches no case and 0 is
            // returned.
            case Probe.LINEATION:
                
                if (activateHeading) {
                    LinearFeaturesHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    LinearFeaturesHeading.SetActive(true);
                }
                switch (pd.GetFeatureType())
                {
                    case FeatureType.INTERSECTION:

                        if (activateHeading) {
                            IntersectionHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            IntersectionHeading.SetActive(true);
                        }
                        // Intersection is the first linear subgroup, so its entries go just before
                        // FoldAxis; each later case follows the same next-marker chain down to
                        // OtherLineation, which stops at MultiLine.
                        return FoldAxis.GetSiblingIndex();

                    case FeatureType.FOLDAXIS:

                        if (activateHeading) {
                            FoldAxisHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            FoldAxisHeading.SetActive(true);
                        }
                        return Stretching.GetSiblingIndex();

                    case FeatureType.STRETCHING:

                        if (activateHeading) {
                            StretchingHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            StretchingHeading.SetActive(true);
                        }
                        return L1.GetSiblingIndex();

                    case FeatureType.L1:
                        
                        if (activateHeading) {
                            L1Heading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            L1Heading.SetActive(true);
                        }
                        return L2.GetSiblingIndex();

                    case FeatureType.L2:
                        
                        if (activateHeading) {
                            L2Heading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            L2Heading.SetActive(true);
                        }
                        return L3.GetSiblingIndex();

                    case FeatureType.L3:
                        
                        if (activateHeading) {
                            L3Heading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            L3Heading.SetActive(true);
                        }
                        return Mineral.GetSiblingIndex();

                    case FeatureType.MINERAL:
                        
                        if (activateHeading) {
                            MineralHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            MineralHeading.SetActive(true);
                        }
                        return Slickenline.GetSiblingIndex();

                    case FeatureType.SLICKENLINE:
                        
                        if (activateHeading) {
                            SlickenlineHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            SlickenlineHeading.SetActive(true);
                        }
                        return Slickenfibre.GetSiblingIndex();

                    case FeatureType.SLICKENFIBRE:
                        
                        if (activateHeading) {
                            SlickenfibreHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            SlickenfibreHeading.SetActive(true);
                        }
                        return OtherLineation.GetSiblingIndex();

                    case FeatureType.OTHER:
                        
                        if (activateHeading) {
                            OtherLineationHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            OtherLineationHeading.SetActive(true);
                        }
                        return MultiLine.GetSiblingIndex();

                }
                // Reached only for a lineation whose feature type has no case above.
                return 0;
        }
        // Every probe type without its own case above is treated as a planar feature and lands
        // here, and the PlanarFeatures section heading is shown before the subgroup is known.
        if (activateHeading) {
            PlanarFeaturesHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
            PlanarFeaturesHeading.SetActive(true);
        }
        // Planar subgroups chain S0, S1, SQuestion, Fault, Joint, Vein, FoldAxialPlane,
        // OtherPlanar, and each returns the marker of the one after it.
        switch (pd.GetFeatureType())
        {
            case FeatureType.S0:
                
                if (activateHeading) {
                    S0Heading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    S0Heading.SetActive(true);
                }
                // With S0 at 1 and S1 at 3, one S0 entry already sits at 2, so the new entry gets
                // 3 and the S1 marker shifts to 4.
                return S1.GetSiblingIndex();

            case FeatureType.S1:
                
                if (activateHeading) {
                    S1Heading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    S1Heading.SetActive(true);
                }
                return SQuestion.GetSiblingIndex();

            case FeatureType.SQUESTION:
                
                if (activateHeading) {
                    SQuestionHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    SQuestionHeading.SetActive(true);
                }
                return Fault.GetSiblingIndex();
            
            case FeatureType.FAULT:
                
                if (activateHeading) {
                    FaultHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    FaultHeading.SetActive(true);
                }
                return Joint.GetSiblingIndex();

            case FeatureType.JOINT:
                
                if (activateHeading) {
                    JointHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    JointHeading.SetActive(true);
                }
                return Vein.GetSiblingIndex();

            case FeatureType.VEIN:
                
                if (activateHeading) {
                    VeinHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    VeinHeading.SetActive(true);
                }
                return FoldAxialPlane.GetSiblingIndex();

            case FeatureType.FOLDAXIALPLANE:
                
                if (activateHeading) {
                    FoldAxialPlaneHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    FoldAxialPlaneHeading.SetActive(true);
                }
                return OtherPlanar.GetSiblingIndex();

            case FeatureType.OTHER:
                
                if (activateHeading) {
                    OtherPlanarHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    OtherPlanarHeading.SetActive(true);
                }
                // OtherPlanar is the last planar subgroup, so its slot is the LinearFeatures
                // section marker; with PlanarFeatures at 0 and no entries anywhere, that is index
                // 9.
                return LinearFeatures.GetSiblingIndex();

        }
        // Any feature type not listed in the planar switch gets 0.
        return 0;
    }

    /// <summary>
    /// Returns the sibling index of the marker row for pd's own group, without touching any
    /// heading. It dispatches like GetSiblingSlotIndex: named probe types first, then lineation
    /// subgroups, then every other probe type as planar; unmatched feature types give 0.
    /// </summary>
    public int GetSiblingIndex(PlaneData pd)
    {
        switch (pd.GetProbeType())
        {
            case Probe.BESTFITCIRCLE:
                // Unlike the slot lookup, BFC here returns the marker itself, not the row after
                // it.
                return BFC.GetSiblingIndex();

            case Probe.HOTSPOT:
                return Hotspot.GetSiblingIndex();

            case Probe.RULER:
                return Ruler.GetSiblingIndex();

            case Probe.TEXTLABEL:
                return TextLabel.GetSiblingIndex();

            case Probe.MULTILINE:
                
                return MultiLine.GetSiblingIndex();

            case Probe.LINEATION:
                

                switch (pd.GetFeatureType())
                {
                    case FeatureType.INTERSECTION:
                        return Intersection.GetSiblingIndex();

                    case FeatureType.FOLDAXIS:
                        return FoldAxis.GetSiblingIndex();

                    case FeatureType.STRETCHING:
                        return Stretching.GetSiblingIndex();

                    case FeatureType.L1:
                        return L1.GetSiblingIndex();

                    case FeatureType.L2:
                        return L2.GetSiblingIndex();

                    case FeatureType.L3:
                        return L3.GetSiblingIndex();

                    case FeatureType.MINERAL:
                        return Mineral.GetSiblingIndex();

                    case FeatureType.SLICKENLINE:
                        return Slickenline.GetSiblingIndex();

                    case FeatureType.SLICKENFIBRE:
                        return Slickenfibre.GetSiblingIndex();

                    case FeatureType.OTHER:
                        return OtherLineation.GetSiblingIndex();
                }
                return 0;
        }
        // Every probe type without a case above reaches the planar switch.
        switch (pd.GetFeatureType())
        {
            case FeatureType.S0:
                return S0.GetSiblingIndex();

            case FeatureType.S1:
                return S1.GetSiblingIndex();

            case FeatureType.SQUESTION:
                return SQuestion.GetSiblingIndex();
            
            case FeatureType.FAULT:
                return Fault.GetSiblingIndex();

            case FeatureType.JOINT:
                return Joint.GetSiblingIndex();

            case FeatureType.VEIN:
                return Vein.GetSiblingIndex();

            case FeatureType.FOLDAXIALPLANE:
                return FoldAxialPlane.GetSiblingIndex();

            case FeatureType.OTHER:
                return OtherPlanar.GetSiblingIndex();
        }
        return 0;
    }

    /// <summary>
    /// Same lookup as the single-argument overload, but when activateHeading is true it also starts
    /// and shows the group's heading. Unlike GetSiblingSlotIndex, it shows only the subgroup
    /// heading and never the LinearFeatures or PlanarFeatures section heading.
    /// </summary>
    public int GetSiblingIndex(PlaneData pd, bool activateHeading)
    {
        switch (pd.GetProbeType())
        {
            case Probe.BESTFITCIRCLE:

                if (activateHeading) {
                    BFCHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    BFCHeading.SetActive(true);
                }
                return BFC.GetSiblingIndex();

            case Probe.HOTSPOT:

                if (activateHeading) {
                    HotspotHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    HotspotHeading.SetActive(true);
                }
                return Hotspot.GetSiblingIndex();

            case Probe.RULER:
                
                if (activateHeading) {
                    RulerHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    RulerHeading.SetActive(true);
                }
                return Ruler.GetSiblingIndex();

            case Probe.TEXTLABEL:
                
                if (activateHeading) {
                    TextLabelHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    TextLabelHeading.SetActive(true);
                }
                return TextLabel.GetSiblingIndex();

            case Probe.MULTILINE:
                
                if (activateHeading) {
                    MultiLineHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    MultiLineHeading.SetActive(true);
                }
                return MultiLine.GetSiblingIndex();

            case Probe.LINEATION:
                // Only the matched subgroup's heading is activated here; the LinearFeatures
                // section heading is left as it is.
                switch (pd.GetFeatureType())
                {
                    case FeatureType.INTERSECTION:

                        if (activateHeading) {
                            IntersectionHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            IntersectionHeading.SetActive(true);
                        }
                        return Intersection.GetSiblingIndex();

                    case FeatureType.FOLDAXIS:

                        if (activateHeading) {
                            FoldAxisHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            FoldAxisHeading.SetActive(true);
                        }
                        return FoldAxis.GetSiblingIndex();

                    case FeatureType.STRETCHING:

                        if (activateHeading) {
                            StretchingHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            StretchingHeading.SetActive(true);
                        }
                        return Stretching.GetSiblingIndex();

                    case FeatureType.L1:
                        
                        if (activateHeading) {
                            L1Heading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            L1Heading.SetActive(true);
                        }
                        return L1.GetSiblingIndex();

                    case FeatureType.L2:
                        
                        if (activateHeading) {
                            L2Heading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            L2Heading.SetActive(true);
                        }
                        return L2.GetSiblingIndex();

                    case FeatureType.L3:
                        
                        if (activateHeading) {
                            L3Heading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            L3Heading.SetActive(true);
                        }
                        return L3.GetSiblingIndex();

                    case FeatureType.MINERAL:
                        
                        if (activateHeading) {
                            MineralHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            MineralHeading.SetActive(true);
                        }
                        return Mineral.GetSiblingIndex();

                    case FeatureType.SLICKENLINE:
                        
                        if (activateHeading) {
                            SlickenlineHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            SlickenlineHeading.SetActive(true);
                        }
                        return Slickenline.GetSiblingIndex();

                    case FeatureType.SLICKENFIBRE:
                        
                        if (activateHeading) {
                            SlickenfibreHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            SlickenfibreHeading.SetActive(true);
                        }
                        return Slickenfibre.GetSiblingIndex();

                    case FeatureType.OTHER:
                        
                        if (activateHeading) {
                            OtherLineationHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                            OtherLineationHeading.SetActive(true);
                        }
                        return OtherLineation.GetSiblingIndex();

                }
                // An unmatched lineation feature type returns 0 and shows no heading.
                return 0;
        }
        // Planar dispatch, again reached by every probe type without its own case.
        switch (pd.GetFeatureType())
        {
            case FeatureType.S0:
                
                if (activateHeading) {
                    S0Heading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    S0Heading.SetActive(true);
                }
                return S0.GetSiblingIndex();

            case FeatureType.S1:
                
                if (activateHeading) {
                    S1Heading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    S1Heading.SetActive(true);
                }
                return S1.GetSiblingIndex();

            case FeatureType.SQUESTION:
                
                if (activateHeading) {
                    SQuestionHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    SQuestionHeading.SetActive(true);
                }
                return SQuestion.GetSiblingIndex();
            
            case FeatureType.FAULT:
                
                if (activateHeading) {
                    FaultHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    FaultHeading.SetActive(true);
                }
                return Fault.GetSiblingIndex();

            case FeatureType.JOINT:
                
                if (activateHeading) {
                    JointHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    JointHeading.SetActive(true);
                }
                return Joint.GetSiblingIndex();

            case FeatureType.VEIN:
                
                if (activateHeading) {
                    VeinHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    VeinHeading.SetActive(true);
                }
                return Vein.GetSiblingIndex();

            case FeatureType.FOLDAXIALPLANE:
                
                if (activateHeading) {
                    FoldAxialPlaneHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    FoldAxialPlaneHeading.SetActive(true);
                }
                return FoldAxialPlane.GetSiblingIndex();

            case FeatureType.OTHER:
                
                if (activateHeading) {
                    OtherPlanarHeading.GetComponent<SampleHeadingToggleController>().StartItUp();
                    OtherPlanarHeading.SetActive(true);
                }
                return OtherPlanar.GetSiblingIndex();

        }
        return 0;
    }

    /// <summary>
    /// Hides headings for a group that is about to empty. It must be called while the entry being
    /// removed is still in the hierarchy. A group with one entry left has its marker at k, the
    /// entry at k+1 and the next marker at k+2. Returns false when the sample's own group still has
    /// other entries.
    /// </summary>
    public bool CheckHeading(PlaneData pd)
    {
        // Each case compares its marker with the next group's marker: a gap of exactly 2 means one
        // row between them. With Ruler at 30 and Hotspot at 32, the only row is the entry being
        // removed, so RulerHeading is hidden and the method goes on to return true; with Hotspot
        // at 33 it returns false.
        switch (pd.GetProbeType())
        {
            case Probe.BESTFITCIRCLE:
                // BFC has no later marker, so the parent's child count stands in for it: BFC at 40
                // with 42 children means row 41 is the last entry.
                if (BFC.parent.childCount == BFC.GetSiblingIndex() + 2) {
                    BFCHeading.SetActive(false);
                }
                else return false;
                break;

            case Probe.HOTSPOT:
                if (Hotspot.GetSiblingIndex() + 2 == BFC.GetSiblingIndex()) {
                    HotspotHeading.SetActive(false);
                }
                else return false;
                break;

            case Probe.RULER:
                if (Ruler.GetSiblingIndex() + 2 == Hotspot.GetSiblingIndex()) {
                    RulerHeading.SetActive(false);
                }
                else return false;
                break;

            case Probe.TEXTLABEL:
                if (TextLabel.GetSiblingIndex() + 2 == Ruler.GetSiblingIndex()) {
                    TextLabelHeading.SetActive(false);
                }
                else return false;
                break;

            case Probe.MULTILINE:
                // MultiLine precedes TextLabel, so TextLabel is the marker that bounds it.
                if (MultiLine.GetSiblingIndex() + 2 == TextLabel.GetSiblingIndex()) {
                    MultiLineHeading.SetActive(false);
                }
                else return false;
                break;

            case Probe.LINEATION:
                // The linear section holds ten subgroup markers, so a gap of 12 to MultiLine means
                // exactly one entry across all of them: LinearFeatures at k, markers at k+1 to
                // k+10, the entry at k+11, MultiLine at k+12. This check never returns false, so
                // the subgroup check below runs either way.
                if (LinearFeatures.GetSiblingIndex() + 12 == MultiLine.GetSiblingIndex()) {
                    LinearFeaturesHeading.SetActive(false);
                }
                switch (pd.GetFeatureType())
                {
                    case FeatureType.INTERSECTION:
                        // Each lineation subgroup is bounded by the next one in the chain; a false
                        // here is returned after the section check above has already run.
                        if (Intersection.GetSiblingIndex() + 2 == FoldAxis.GetSiblingIndex()) {
                            IntersectionHeading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.FOLDAXIS:
                        if (FoldAxis.GetSiblingIndex() + 2 == Stretching.GetSiblingIndex()) {
                            FoldAxisHeading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.STRETCHING:
                        if (Stretching.GetSiblingIndex() + 2 == L1.GetSiblingIndex()) {
                            StretchingHeading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.L1:
                        if (L1.GetSiblingIndex() + 2 == L2.GetSiblingIndex()) {
                            L1Heading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.L2:
                        if (L2.GetSiblingIndex() + 2 == L3.GetSiblingIndex()) {
                            L2Heading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.L3:
                        if (L3.GetSiblingIndex() + 2 == Mineral.GetSiblingIndex()) {
                            L3Heading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.MINERAL:
                        if (Mineral.GetSiblingIndex() + 2 == Slickenline.GetSiblingIndex()) {
                            MineralHeading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.SLICKENLINE:
                        if (Slickenline.GetSiblingIndex() + 2 == Slickenfibre.GetSiblingIndex()) {
                            SlickenlineHeading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.SLICKENFIBRE:
                        if (Slickenfibre.GetSiblingIndex() + 2 == OtherLineation.GetSiblingIndex()) {
                            SlickenfibreHeading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.OTHER:
                        // OtherLineation is bounded by MultiLine, the first group after the linear
                        // section.
                        if (OtherLineation.GetSiblingIndex() + 2 == MultiLine.GetSiblingIndex()) {
                            OtherLineationHeading.SetActive(false);
                        }
                        else return false;
                        break;
                }
                break;
            // Any probe type not named above is handled as planar, as in the lookups.
            default:
                // Eight planar subgroup markers sit between PlanarFeatures and LinearFeatures, so
                // a gap of 10 leaves room for one entry: PlanarFeatures at k, S0 to OtherPlanar at
                // k+1 to k+8, the entry at k+9.
                if (PlanarFeatures.GetSiblingIndex() + 10 == LinearFeatures.GetSiblingIndex()) {
                    PlanarFeaturesHeading.SetActive(false);
                }
                switch (pd.GetFeatureType())
                {
                    case FeatureType.S0:
                        if (S0.GetSiblingIndex() + 2 == S1.GetSiblingIndex()) {
                            S0Heading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.S1:
                        if (S1.GetSiblingIndex() + 2 == SQuestion.GetSiblingIndex()) {
                            S1Heading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.SQUESTION:
                        if (SQuestion.GetSiblingIndex() + 2 == Fault.GetSiblingIndex()) {
                            SQuestionHeading.SetActive(false);
                        }
                        else return false;
                        break;
                    
                    case FeatureType.FAULT:
                        if (Fault.GetSiblingIndex() + 2 == Joint.GetSiblingIndex()) {
                            FaultHeading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.JOINT:
                        if (Joint.GetSiblingIndex() + 2 == Vein.GetSiblingIndex()) {
                            JointHeading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.VEIN:
                        if (Vein.GetSiblingIndex() + 2 == FoldAxialPlane.GetSiblingIndex()) {
                            VeinHeading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.FOLDAXIALPLANE:
                        if (FoldAxialPlane.GetSiblingIndex() + 2 == OtherPlanar.GetSiblingIndex()) {
                            FoldAxialPlaneHeading.SetActive(false);
                        }
                        else return false;
                        break;

                    case FeatureType.OTHER:
                        // OtherPlanar's bounding marker is the LinearFeatures section row rather
                        // than another subgroup.
                        if (OtherPlanar.GetSiblingIndex() + 2 == LinearFeatures.GetSiblingIndex()) {
                            OtherPlanarHeading.SetActive(false);
                        }
                        else return false;
                        break;

                }
                break;
        }
        // Reached after a subgroup heading was hidden, or when the feature type matched no
        // subgroup case and nothing in the subgroup was checked.
        return true;

    }
}
