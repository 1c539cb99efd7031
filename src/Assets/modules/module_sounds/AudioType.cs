namespace Assets.modules.module_sounds {
  /// <summary>
  /// Stored as a byte. Music helpers are kept across scene loads.
  /// </summary>
  public enum AudioType : byte { Sound, Music }
}
