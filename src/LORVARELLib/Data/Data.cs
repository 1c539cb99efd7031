/*
 * Small value types shared by the library: a millisecond Duration with its constructors and
 * comparisons, an inclusive integer Range, a seeded Rng that returns each new state instead of
 * changing itself, and a width-height Size. Rng.nextIntInRange consumes a Range, and the Duration
 * extensions all go through the millisecond constructor.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Configuration;

namespace com.beltelor.LORVARELLib.Data {
  public interface Val<out A> {
    A value { get; }
  }

  [Serializable]
  public struct Duration {
    public readonly int millis;

    public Duration(int millis) { this.millis = millis; }

    /// <summary>
    /// 1500 ms gives 1.5.
    /// </summary>
    public float seconds => millis / 1000f;

    /// <summary>
    /// 2 gives 2000 ms.
    /// </summary>
    public static Duration fromSeconds(int seconds) => new Duration(seconds * 1000);

    public static Duration operator -(Duration a, Duration b) => new Duration(a.millis - b.millis);
    public static bool operator <=(Duration a, Duration b) => a.millis <= b.millis;
    public static bool operator >=(Duration a, Duration b) => a.millis >= b.millis;

    public static readonly IComparer<Duration> comparable = Comparer<Duration>.Create((a, b) => a.millis.CompareTo(b.millis));

    // In a config, a duration is a whole number of milliseconds.
    public static readonly Config.Parser<Duration> configParser = Config.intParser.map(millis => new Duration(millis));

    public override string ToString() => $"{millis}ms";
  }

  public static class DurationExts {
    /// <summary>
    /// Math.Round rounds halves to the even neighbour by default; 0.25f gives 250 ms.
    /// </summary>
    public static Duration seconds(this float v) => new Duration((int) Math.Round(v * 1000));
    public static Duration second(int v) => Duration.fromSeconds(v);
    public static Duration seconds(int v) => Duration.fromSeconds(v);
    /// <summary>
    /// The cast drops fractions of a millisecond, so 1.9 ms gives 1.
    /// </summary>
    public static Duration toDuration(this TimeSpan ts) => new Duration((int) ts.TotalMilliseconds);
  }

  public static class IntDurationExts {
    public static Duration second(this int v) => Duration.fromSeconds(v);
    public static Duration seconds(this int v) => Duration.fromSeconds(v);
    public static Duration millis(this int v) => new Duration(v);
  }

  // Inclusive range of integers.
  public struct Range {
    public readonly int from, to;

    public Range(int from, int to) {
      this.from = from;
      this.to = to;
    }

    public override string ToString() => $"Range({from} to {to})";
  }

  // Immutable random number generator (xorshift*): each call gives the value and the next state.
  [Serializable]
  public struct Rng {
    public readonly ulong state;

    /// <summary>
    /// A zero seed is replaced by a fixed nonzero constant, so the constructor never stores state
    /// 0.
    /// </summary>
    public Rng(ulong seed) { state = seed == 0 ? 0x9E3779B97F4A7C15UL : seed; }

    /// <summary>
    /// Only default(Rng), never one built by the constructor, has state 0.
    /// </summary>
    public bool isInitialized => state != 0;

    public int nextIntInRange(Range range, out Rng newState) {
      var x = state;
      x ^= x >> 12;
      x ^= x << 25;
      x ^= x >> 27;
      newState = new Rng(x);
      // Computed in long so that to minus from can't overflow int; Range(1, 6) gives width 6.
      var width = (ulong) ((long) range.to - range.from + 1);
      // The new state is multiplied, its upper bits are taken and reduced modulo width, and then
      // from is added. With Range(1, 6), a remainder of 0 to 5 gives 1 to 6.
      return (int) (range.from + (long) (((x * 0x2545F4914F6CDD1DUL) >> 32) % width));
    }
  }

  public struct Size {
    public readonly int width, height;

    public Size(int width, int height) {
      this.width = width;
      this.height = height;
    }

    public override string ToString() => $"Size({width}x{height})";
  }
}
