using UnityEngine;

public static class UtilityDump {

    // Palettes are written as 0xAARRGGBB.
    public static Color ARGBToColor(uint argb) {
        return new Color(((argb >> 16) & 0xFF) / 255f, ((argb >> 8) & 0xFF) / 255f, (argb & 0xFF) / 255f, (argb >> 24) / 255f);
    }
}

/// <summary>
/// A pair of values. Its hash combines both in order, so (x, y) and (y, x) differ, and it is the
/// same on every run for values whose own hash is, such as ints.
/// </summary>
public class Pair<A, B> {
    public A a;
    public B b;

    public Pair(A a, B b) {
        this.a = a;
        this.b = b;
    }

    public override int GetHashCode() {
        unchecked {
            return (17 * 31 + a.GetHashCode()) * 31 + b.GetHashCode();
        }
    }
}
