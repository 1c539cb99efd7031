// Stand-in for Unity's engine: mouse input, which the host sets.
namespace UnityEngine {
  public static class Input {
    static int pressFrame = -1, releaseFrame = -1;
    static bool held;

    public static Vector3 mousePosition { get; set; }

    public static bool GetMouseButtonDown(int button) => button == 0 && Time.frameCount == pressFrame;
    public static bool GetMouseButtonUp(int button) => button == 0 && Time.frameCount == releaseFrame;
    public static bool GetMouseButton(int button) => button == 0 && (held || GetMouseButtonDown(0));

    // Not Unity API: the host taps the screen at a point; the press is seen on the next frame, the release on the one after.
    public static void tap(Vector2 position) {
      mousePosition = position;
      pressFrame = Time.frameCount + 1;
      releaseFrame = Time.frameCount + 2;
      held = false;
    }
  }
}
