// The kinds of feature a sample can be recorded as. Written for this project from the scripts that use it.
// The order fixes the numbers, S0 = 0 to BESTFITCIRCLE = 20.
public enum FeatureType { S0, S1, SQUESTION, FAULT, JOINT, VEIN, FOLDAXIALPLANE, OTHER, INTERSECTION, FOLDAXIS, STRETCHING, L1, L2, L3, MINERAL, SLICKENLINE, SLICKENFIBRE, MULTILINE, TEXTLABEL, HOTSPOT, BESTFITCIRCLE }
