/*
 * Lists the device's accounts of a given type as bindings. getAccountsByType gets Java's
 * AccountManager for the current activity, wraps each returned Java account in an Account and
 * returns them as an immutable array. The class and manager handles are disposed on return, while
 * each Account keeps its own Java object.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.accounts {
  // android.accounts.AccountManager; reading accounts needs GET_ACCOUNTS.
  public static class AccountManager {
    public const string GOOGLE_ACCOUNT_TYPE = "com.google";

    public static ImmutableArray<Account> getAccountsByType(string type) {
      using (var klass = new AndroidJavaClass("android.accounts.AccountManager"))
      using (var manager = klass.csjo("get", AndroidActivity.current.java)) {
        var builder = ImmutableArray.CreateBuilder<Account>();
        foreach (var account in manager.Call<AndroidJavaObject[]>("getAccountsByType", type)) builder.Add(new Account(account));
        return builder.ToImmutable();
      }
    }

    public static ImmutableArray<Account> getGoogleAccounts() => getAccountsByType(GOOGLE_ACCOUNT_TYPE);
  }

  // android.accounts.Account
  public class Account : Binding {
    public Account(AndroidJavaObject java) : base(java) {}

    public string name => java.Get<string>("name");
  }
}
