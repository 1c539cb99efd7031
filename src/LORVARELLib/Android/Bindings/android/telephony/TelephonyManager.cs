using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.telephony {
  // android.telephony.TelephonyManager
  public class TelephonyManager : Binding {
    // TelephonyManager.PHONE_TYPE_*
    public enum PhoneType { None = 0, GSM = 1, CDMA = 2, SIP = 3 }

    public TelephonyManager(AndroidJavaObject java) : base(java) {}

    // ISO country codes, lower case; None when unknown.
    public Option<string> simCountryIso => iso("getSimCountryIso");
    public Option<string> networkCountryIso => iso("getNetworkCountryIso");
    public PhoneType phoneType => (PhoneType) java.Call<int>("getPhoneType");
    // The SIM's country, else the network's; Android calls the network's unreliable on CDMA.
    public Option<string> phoneCountryIso =>
      simCountryIso || (phoneType == PhoneType.CDMA ? Option<string>.None : networkCountryIso);

    Option<string> iso(string method) {
      var code = java.Call<string>(method);
      return string.IsNullOrEmpty(code) ? Option<string>.None : code.some();
    }
  }
}
