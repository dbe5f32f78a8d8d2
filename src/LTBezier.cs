/*
 * Samples a cubic Bezier curve so points can be taken at even spacing along its length: the
 * constructor builds a table of cumulative chord lengths, and point maps a length fraction through
 * that table to a curve parameter before evaluating the curve.
 */
using UnityEngine;

public class LTBezier {

    public float length;

    private Vector3 a;
    private Vector3 aa;
    private Vector3 bb;
    private Vector3 cc;
    private float len;
    private float[] arcLengths;

    /// <summary>
    /// Power-form coefficients give B(t) = aa·t³ + bb·t² + cc·t + a; a precision of 0.05 means 20
    /// chords and 21 table entries, entry 0 being zero.
    /// </summary>
    public LTBezier (Vector3 a,Vector3 b,Vector3 c,Vector3 d,float precision) {
        this.a = a;
        this.aa = -a + 3f*(b - c) + d;
        this.bb = 3f*(a + c) - 6f*b;
        this.cc = 3f*(b - a);

        this.len = 1/precision;
        this.arcLengths = new float[(int)this.len + 1];
        this.arcLengths[0] = 0;

        Vector3 ov = a;
        Vector3 v;
        float clen = 0;
        for (int i = 1;i <= this.len; i++) {
            v = bezierPoint (i*precision);
            clen += (ov - v).magnitude;
            this.arcLengths[i] = clen;
            ov = v;
        }
        this.length = clen;
    }
    /// <summary>
    /// Interpolates within the table segment that holds the target length: a total length of 10 and
    /// u = 0.5 give a target of 5, and a segment 7 spanning 4.6 to 5.4 out of 20 yields (7 + 0.5) /
    /// 20 = 0.375.
    /// </summary>
    private float map (float u) {
        float targetLength = u * this.arcLengths[(int)this.len];

        int low = 0;
        int high = (int)this.len;
        int index = 0;
        while (low < high) {
            index = low + (int) ((high - low) / 2f) | 0;
            if (this.arcLengths[index] < targetLength) {
                low = index + 1;
            } else {
                high = index;
            }
        }
        if (this.arcLengths[index] > targetLength) {
            index--;
        }
        if (index < 0) {
            index = 0;
        }

        return (index + (targetLength - this.arcLengths[index]) /
            (this.arcLengths[index + 1] - this.arcLengths[index]))
             / this.len;
    }
    private Vector3 bezierPoint (float t) {
        return (((this.aa*t + this.bb)*t + this.cc)*t + this.a);
    }
    public Vector3 point (float t) {
        return bezierPoint (map (t));
    }
}
