/*
 * Three age bands: under 13, 13 to 15, and 16 or older.
 */
namespace com.beltelor.ObroVia {
  public enum UserAgeGroup : byte { LessThanThirteen, BetweenThirteenAndSixteen, SixteenOrOlder }
}
