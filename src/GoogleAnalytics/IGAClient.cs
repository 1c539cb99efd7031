namespace com.beltelor.GoogleAnalytics {
  public interface IGAClient {
    void Event(GAEvent data);
    void AppView(GAAppView data);
    void Item(GAItem data);
    void Timing(GATiming data);
  }

  // A custom dimension; its index (cd<index>) comes from IIndexed.
  public interface IDimension {}
}
