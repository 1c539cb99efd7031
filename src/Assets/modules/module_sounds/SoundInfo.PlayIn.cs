namespace Assets.modules.module_sounds {
  public partial class SoundInfo {
    public partial struct PlayIn {
      // Plays in the active scene, destroyed with it.
      public struct ActiveScene {}
      // Survives scene loads.
      public struct AllScenes {}
    }
  }
}
