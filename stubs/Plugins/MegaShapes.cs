// Stand-in for the MegaShapes plug-in's shapes, as the circuits use them: a shape holds splines through knots; a
// spline measures its length and gives the point at a fraction of its length (or of its knots), the knot segment
// it is on and the bank (twist) there. The curve is a Catmull-Rom spline through the knots.
using System.Collections.Generic;
using UnityEngine;

public class MegaShapeArc : MonoBehaviour
{
    public List<MegaSpline> splines = new List<MegaSpline>();
}

[System.Serializable]
public class MegaKnot
{
    public Vector3 p;
    public float twist;

    public MegaKnot() { }

    public MegaKnot(Vector3 position, float twist = 0f)
    {
        p = position;
        this.twist = twist;
    }
}

[System.Serializable]
public class MegaSpline
{
    public List<MegaKnot> knots = new List<MegaKnot>();
    public bool closed;

    private float[] _lengths;

    private int SegmentCount { get { return closed ? knots.Count : knots.Count - 1; } }

    /// <summary>The spline's length, measured over that many steps; it also sets up the normalised lookups.</summary>
    public float CalcLength(int steps)
    {
        _lengths = new float[steps + 1];
        Vector3 previous = PointAt(0f);
        for (int i = 1; i <= steps; i++)
        {
            Vector3 point = PointAt((float)i / steps);
            _lengths[i] = _lengths[i - 1] + Vector3.Distance(previous, point);
            previous = point;
        }
        return _lengths[steps];
    }

    public Vector3 Interpolate(float alpha, bool normalized, ref int k)
    {
        float twist = 0f;
        return Interpolate(alpha, normalized, ref k, ref twist);
    }

    /// <summary>The local point at alpha (a fraction of the length when normalized, else of the knots), its segment and twist.</summary>
    public Vector3 Interpolate(float alpha, bool normalized, ref int k, ref float twist)
    {
        float u = normalized ? ParameterAtLength(alpha) : Mathf.Clamp01(alpha);
        float segment = u * SegmentCount;
        k = Mathf.Clamp(Mathf.FloorToInt(segment), 0, SegmentCount - 1);
        float t = segment - k;
        twist = Mathf.Lerp(Knot(k).twist, Knot(k + 1).twist, t);
        return PointAt(u);
    }

    private float ParameterAtLength(float alpha)
    {
        if (_lengths == null)
            CalcLength(1000);
        float target = Mathf.Clamp01(alpha) * _lengths[_lengths.Length - 1];
        int low = 0, high = _lengths.Length - 1;
        while (high - low > 1)
        {
            int middle = (low + high) / 2;
            if (_lengths[middle] < target)
                low = middle;
            else
                high = middle;
        }
        float span = _lengths[high] - _lengths[low];
        float fraction = span > 0f ? (target - _lengths[low]) / span : 0f;
        return (low + fraction) / (_lengths.Length - 1);
    }

    private MegaKnot Knot(int index)
    {
        if (closed)
            return knots[(index % knots.Count + knots.Count) % knots.Count];
        return knots[Mathf.Clamp(index, 0, knots.Count - 1)];
    }

    private Vector3 PointAt(float u)
    {
        float segment = Mathf.Clamp01(u) * SegmentCount;
        int k = Mathf.Clamp(Mathf.FloorToInt(segment), 0, SegmentCount - 1);
        float t = segment - k;
        Vector3 p0 = Knot(k - 1).p, p1 = Knot(k).p, p2 = Knot(k + 1).p, p3 = Knot(k + 2).p;
        if (!closed && k == 0)
            p0 = p1 + (p1 - p2);
        if (!closed && k == SegmentCount - 1)
            p3 = p2 + (p2 - p1);
        float t2 = t * t, t3 = t2 * t;
        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
    }
}
