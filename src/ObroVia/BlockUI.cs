namespace com.beltelor.ObroVia {
  // Input to the game's UI is blocked while an ad asks for it; the spinner tells that something loads.
  public struct BlockUI {
    /// <summary>
    /// false still blocks input and only hides the spinner.
    /// </summary>
    public readonly bool showSpinner;

    public BlockUI(bool showSpinner) { this.showSpinner = showSpinner; }

    public override string ToString() => $"{nameof(BlockUI)}[{nameof(showSpinner)}: {showSpinner}]";
  }
}
