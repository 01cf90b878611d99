/*
 * Converts between FeatureType values and their display names, in both directions. For each value
 * listed in both switches, ToString gives the exact text that ToFeatureType matches, so a round
 * trip keeps the value; for example, "Fold axial plane" and FOLDAXIALPLANE map to each other.
 * Input that isn't recognised, in either direction, falls back to Other.
 */
using UnityEngine;

/*
* Utility helper class to assist with FeatureType conversions
*/
public class FeatureTypeUtil {

    /*
     * Converts a string to a FeatureType enum object
     */
    public static FeatureType ToFeatureType(string s)
    {
        // Matching is exact and case-sensitive, so "fault" or "Fault " with a trailing space hits
        // no case.
        switch (s)
        {
          
            case "S0":
                return FeatureType.S0;
            case "S1":
                return FeatureType.S1;
            case "S?":
                // The text here has a question mark, which the enum name spells out, so this name
                // can't be built from the enum name.
                return FeatureType.SQUESTION;
            case "Fault":
                return FeatureType.FAULT;
            case "Joint":
                return FeatureType.JOINT;
            case "Vein":
                return FeatureType.VEIN;
            case "Fold axial plane":
                return FeatureType.FOLDAXIALPLANE;
            case "Other":
                return FeatureType.OTHER;
            case "Intersection":
                return FeatureType.INTERSECTION;
            case "Fold axis":
                return FeatureType.FOLDAXIS;
            case "Stretching":
                return FeatureType.STRETCHING;
            case "L1":
                return FeatureType.L1;
            case "L2":
                return FeatureType.L2;
            case "L3":
                return FeatureType.L3;
            case "Mineral":
                return FeatureType.MINERAL;
            case "Slickenline":
                return FeatureType.SLICKENLINE;
            case "Slickenfibre":
                return FeatureType.SLICKENFIBRE;
            case "Multi-line":
                return FeatureType.MULTILINE;
            case "Text label":
                return FeatureType.TEXTLABEL;
            case "Hotspot":
                return FeatureType.HOTSPOT;
            case "Best fit circle":
                return FeatureType.BESTFITCIRCLE;
            
            // Null, empty and unknown strings all land here. Because they give OTHER, a bad name
            // can't be told apart from a real "Other" entry afterwards.
            default:
                return FeatureType.OTHER;
        }
    }

    /*
     * Converts a FeatureType object to their string equivalent
     */
    public static string ToString(FeatureType f)
    {
        // Each string returned here must stay identical to its case in ToFeatureType, or saved
        // names will no longer read back.
        switch (f)
        {
            case FeatureType.S0:
                return "S0";
            case FeatureType.S1:
                return "S1";
            case FeatureType.SQUESTION:
                return "S?";
            case FeatureType.FAULT:
                return "Fault";
            case FeatureType.JOINT:
                return "Joint";
            case FeatureType.VEIN:
                return "Vein";
            case FeatureType.FOLDAXIALPLANE:
                return "Fold axial plane";
            case FeatureType.OTHER:
                return "Other";
            case FeatureType.INTERSECTION:
                return "Intersection";
            case FeatureType.FOLDAXIS:
                return "Fold axis";
            case FeatureType.STRETCHING:
                return "Stretching";
            case FeatureType.L1:
                return "L1";
            case FeatureType.L2:
                return "L2";
            case FeatureType.L3:
                return "L3";
            case FeatureType.MINERAL:
                return "Mineral";
            case FeatureType.SLICKENLINE:
                return "Slickenline";
            case FeatureType.SLICKENFIBRE:
                return "Slickenfibre";
            case FeatureType.MULTILINE:
                return "Multi-line";
            case FeatureType.TEXTLABEL:
                return "Text label";
            case FeatureType.HOTSPOT:
                return "Hotspot";
            case FeatureType.BESTFITCIRCLE:
                return "Best fit circle";
            
            // Enum values not listed above, such as an integer cast to FeatureType, become "Other"
            // and read back as OTHER. Such a value changes on a round trip.
            default:
                return "Other";
        }
    }

}
