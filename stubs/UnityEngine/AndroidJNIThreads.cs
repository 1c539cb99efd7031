// Stand-in for Unity's AndroidJNI thread calls: there is no Java VM here, so attaching a thread always succeeds.
namespace UnityEngine {
  public static class AndroidJNI {
    // 0 is JNI_OK.
    public static int AttachCurrentThread() => 0;
    public static int DetachCurrentThread() => 0;
  }
}
