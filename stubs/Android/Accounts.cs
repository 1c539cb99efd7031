// Stand-in for Android's android.accounts.AccountManager and Account: the accounts signed in on the device.
using System.Collections.Generic;
using System.Linq;

namespace Android.android.accounts {
  public class Account {
    public readonly string name, type;
    public Account(string name, string type) { this.name = name; this.type = type; }
  }

  public class AccountManager {
    // Not Android API: the device's accounts, set by the host (none on a blank device).
    public static readonly List<Account> accounts = new();

    public static AccountManager get(content.Context context) => new();
    public Account[] getAccountsByType(string type) => accounts.Where(a => a.type == type).ToArray();
  }
}
