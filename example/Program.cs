/*
 * Chooses a scenario by the first command-line argument and runs it. The exit code is 0 when the
 * scenario finishes and 1 when the argument matches none, in which case the usage is printed.
 */
using System;

// The host's part: Unity's frame loop and the calls a game makes, one scenario per group of jobs.
static class Program {
  static int Main(string[] args) {
    // With no argument the value is the empty string, which falls through to the usage text.
    switch (args.Length > 0 ? args[0] : "") {
      case "components": ComponentsScenario.run(); return 0;
      case "analytics": AnalyticsScenario.run(); return 0;
      case "legal-gates": LegalGatesScenario.run(); return 0;
      case "android": AndroidScenario.run(); return 0;
      case "game": GameScenario.run(); return 0;
      case "config": ConfigScenario.run(); return 0;
      case "input": InputScenario.run(); return 0;
      case "iap": IapScenario.run(); return 0;
      case "subscription": SubscriptionScenario.run(); return 0;
      // Only the ads scenario receives the full argument array, with its own name at index 0, and
      // its return value becomes the exit code.
      case "ads": return AdsScenario.run(args);
      default:
        Console.WriteLine("usage: dotnet run --project example -- <scenario>\nscenarios: components, analytics, legal-gates, android, game, config, input, iap, subscription, ads [--network <name> --kind <interstitial|rewarded|banner|offerwall> [--no-fill] [--skip]] [--logs]");
        return 1;
    }
  }
}
