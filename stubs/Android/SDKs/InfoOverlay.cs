// Stand-in for the Java side of the maker's info overlay (com.beltelor.info_overlay.InfoOverlayExtension): keeps the shown text.
using Android.android.app;

namespace Android.com.beltelor.info_overlay {
  public class InfoOverlayExtension {
    static readonly InfoOverlayExtension instance = new();
    // Null while hidden.
    public static string shownInfo { get; private set; }

    InfoOverlayExtension() {}
    public static InfoOverlayExtension getInstance() => instance;

    public void init(Activity unityActivity) {}
    public void showInfo(string text) => shownInfo = text;
    public void hideInfo() => shownInfo = null;

    public static void reset() => shownInfo = null;
  }
}
