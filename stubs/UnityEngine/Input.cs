// Stand-in for Unity's engine: mouse input, which the host sets.
namespace UnityEngine {
  public static class Input {
    static int pressFrame = -1;

    public static Vector3 mousePosition { get; private set; }

    public static bool GetMouseButtonDown(int button) => button == 0 && Time.frameCount == pressFrame;

    // Not Unity API: the host taps the screen at a point; the press is seen on the next frame.
    public static void tap(Vector2 position) {
      mousePosition = position;
      pressFrame = Time.frameCount + 1;
    }
  }
}
