/*
 * Defines string codes for costume parts and face elements, plus shared lists that group required,
 * makeup and ordered face parts. Other code matches part names against these codes, as in the face
 * checks against fc. A small generic Pair class holding two public fields is defined alongside.
 */
using System.Collections.Generic;

public static class Part
{
    public const string eyebrow = "eyebrow";
    public const string mascara = "mascara";
    public const string eyelid = "eyelid";
    public const string eyeballsh = "eyeballsh";
    public const string eyeballhl = "eyeballhl";
    public const string eyeball = "eyeball";
    public const string eyeliner = "eyeliner";
    public const string eyeshadow = "eyeshadow";
    public const string lip = "lip";
    public const string nose = "nose";

    public const string hr = "hr";
    public const string ho = "ho";
    public const string fc = "fc";
    public const string hn = "hn";
    public const string ub = "ub";
    public const string lb = "lb";
    public const string ft = "ft";
    public const string bp = "bp";
    public const string nk = "nk";
    public const string mf = "mf";
    public const string er = "er";
    public const string br = "br";
    public const string rn = "rn";
    public const string hnc = "hnc";
    public const string hnr = "hnr";
    public const string hnl = "hnl";

    public const string sb = "sb";
    public const string sc = "sc";


    public const string defaultBriefs = "brf";
    /// <summary>
    /// Readable aliases that reuse the short codes; UPPER_BODY_AND_LOWER_BODY is the only alias
    /// with its own new value, "lbub", and BRIEFS equals "brf".
    /// </summary>
    public const string FACE = fc, UPPER_BODY = ub, LOWER_BODY = lb, UPPER_BODY_AND_LOWER_BODY = "lbub", BRIEFS = defaultBriefs, HAND_NAIL_LEFT = hnl, HAND_NAIL_RIGHT = hnr, EYELID = eyelid, EYEBALL = eyeball, EYEBROW = eyebrow, NOSE = nose, LIP = lip;

    /// <summary>
    /// Appended to a part code to name its tattoo layer, e.g. "ub" becomes "ub_forTattoo".
    /// </summary>
    public const string postFixForTattooPart = "_forTattoo";

    /// <summary>
    /// These lists are static and not readonly, so any change to one is seen by every caller.
    /// </summary>
    public static List<string> requiredBodyParts = new List<string>() { hr, fc, hn, ub, lb, ft };
    public static List<string> requiredFaceParts = new List<string>() { eyebrow, eyelid, eyeball, lip, nose };
    public static List<string> makeupParts = new List<string>() { mascara, eyeliner, eyeshadow };

    public static List<string> facePartsOrderForFace = new List<string>() { nose, lip, eyeshadow, eyeliner, eyelid, mascara, eyebrow };
    public static List<string> facePartSeperateElements = new List<string>() { eyeball, eyeballsh, eyeballhl };
}

/// <summary>
/// Mutable holder with two public fields, set by the constructor and writable afterward.
/// </summary>
public class Pair<F, S>
{
    public F First;
    public S Second;

    public Pair(F f, S s)
    {
        this.First = f;
        this.Second = s;
    }
}
