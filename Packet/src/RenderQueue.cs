/*
 * Computes a draw-order offset for each named body part from its position relative to the camera
 * plane. Callers register part names, set the camera plane, feed each part's bounding box center,
 * call RecalcOrdering, and then read offsets with OffsetForPart. Parts listed in
 * BodyPartPrecedeConditions are left out of depth sorting and placed one step after the part they
 * reference.
 */
using System.Collections.Generic;
using UnityEngine;

public class RenderQueue
{
    // Render queue values
    public const int Background = 1000; // this render queue is rendered before others
    public const int Geometry = 2000;   // this is used for most objects
    public const int AlphaTest = 2450;  // alpha-tested geometry uses this queue
    public const int Transparent = 3000;// this render queue is rendered after Geometry and AlphaTest, in back-to-front order
    public const int Overlay = 4000;    // this render queue is meant for overlay effects
    /// <summary>
    /// Plane through the camera position with the camera's forward direction as its normal;
    /// UpdateCameraInfo must run before centers are fed.
    /// </summary>
    private Plane plane = new Plane();
    private Dictionary<string, float> bodyPartCalcedLengthMap = new Dictionary<string, float>();
    private List<KeyValuePair<string, float>> bodyPartSortedList = new List<KeyValuePair<string, float>>();

    private Dictionary<string, int> renderingOrder = new Dictionary<string, int>();

    // in general, body part to draw must precede another body part
    // <precedeBodyPart, precededBodyPart>
    private static readonly Dictionary<string, string> BodyPartPrecedeConditions = new Dictionary<string, string>
    {
        { Part.er, Part.fc },
        { Part.hr, Part.fc },
        { Part.br, Part.ub },
        { Part.nk, Part.ub },
        { Part.hn, Part.ub },
        { Part.rn, Part.hn },
        { Part.ub + Part.postFixForTattooPart, Part.ub },
        { Part.lb + Part.postFixForTattooPart, Part.lb }
    };

    public void RegisterTracingBodyPartNames(ICollection<string> partNames)
    {
        // Clearing first means only the given names are tracked, and duplicate names collapse into
        // one entry.
        bodyPartCalcedLengthMap.Clear();

        foreach (string partName in partNames)
        {
            bodyPartCalcedLengthMap[partName] = 0.0f;
        }

    }

    public void UpdateCameraInfo(Camera camera)
    {
        Vector3 normal = camera.transform.forward.normalized;
        plane.SetNormalAndPosition(normal, camera.transform.position);
    }

    public void UpdateBoundingBoxCenter(string partName, Vector3 boundingBoxCenter)
    {
        // The value is the signed distance along the camera's forward direction minus the center's
        // world height. For example, distance 5 and y 1.5 give 3.5. Unregistered names are added
        // by this indexer.
        bodyPartCalcedLengthMap[partName] = plane.GetDistanceToPoint(boundingBoxCenter) - boundingBoxCenter.y;
    }

    private void SortByZ()
    {
        bodyPartSortedList.Clear();

        foreach (KeyValuePair<string, float> pair in bodyPartCalcedLengthMap)
        {
            bodyPartSortedList.Add(pair);
        }

        // bubble sort by value, descending
        for (int i = bodyPartSortedList.Count - 1; i > 0; i--)
        {
            // The flag is true when a pass made no swap, which lets the sort stop early once the
            // list is in order.
            bool wasSwapped = true;
            for (int j = 0; j < i; j++)
            {
                if (bodyPartSortedList[j].Value < bodyPartSortedList[j + 1].Value)
                {
                    KeyValuePair<string, float> temp = bodyPartSortedList[j];
                    bodyPartSortedList[j] = bodyPartSortedList[j + 1];
                    bodyPartSortedList[j + 1] = temp;
                    wasSwapped = false;
                }
            }

            if (wasSwapped)
            {
                break;
            }
        }
    }

    public void RecalcOrdering()
    {
        SortByZ();

        renderingOrder.Clear();

        // Sorted position becomes the order, so the largest value gets 0.
        for (int i = 0; i < bodyPartSortedList.Count; i++)
        {
            string partName = bodyPartSortedList[i].Key;
            if (!BodyPartPrecedeConditions.ContainsKey(partName))
            {
                renderingOrder[partName] = i;
            }
        }

        if (!renderingOrder.IsNullOrEmpty())
        {
            foreach (KeyValuePair<string, string> pair in BodyPartPrecedeConditions)
            {
                // Each dependent part gets its reference part's order plus one. For example, fc at
                // 2 puts both er and hr at 3, so ties can occur. Every referenced part (fc, ub,
                // lb, hn) must have an entry by now, otherwise this lookup throws.
                renderingOrder[pair.Key] = renderingOrder[pair.Value] + 1;
            }
        }
    }

    public int OffsetForPart(string partName)
    {
        int index;
        if (renderingOrder.TryGetValue(partName, out index))
        {
            // Names missing from the last RecalcOrdering fall through to 100.
            return index;
        }
        // it should not be called...
        return 100;
    }
}
