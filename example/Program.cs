using System;

// The host's part: Unity's frame loop and the calls a game makes, one scenario per group of jobs.
static class Program {
  static int Main(string[] args) {
    var scenario = args.Length > 0 ? args[0] : "";
    switch (scenario) {
      default:
        Console.WriteLine("usage: dotnet run --project example -- <scenario>");
        return 1;
    }
  }
}
