using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  // A point on the screen, in pixels.
  public struct ScreenPosition {
    public readonly Vector2 position;

    public ScreenPosition(Vector2 position) { this.position = position; }
  }
}
