/*
 * Shows text with showInfo and removes it with hideInfo.
 */
namespace com.beltelor.ObroVia.InfoOverlay {
  public interface IInfoOverlay {
    void showInfo(string text);
    void hideInfo();
  }
}
