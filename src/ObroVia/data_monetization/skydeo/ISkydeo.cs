/*
 * Single init call taking a campaign code and campaign secret.
 */
namespace com.beltelor.ObroVia.data_monetization.skydeo {
  public interface ISkydeo {
    void init(string campaignCode, string campaignSecret);
  }
}
