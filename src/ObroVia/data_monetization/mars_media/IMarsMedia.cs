/*
 * Two parameterless calls switching this integration on and off.
 */
namespace com.beltelor.ObroVia.data_monetization.mars_media {
  public interface IMarsMedia {
    void activate();
    void deactivate();
  }
}
