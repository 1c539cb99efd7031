// Stand-in for Unity's engine: textures (blank placeholders) and uGUI's RawImage (no drawing), for running the SDK off-device.
namespace UnityEngine {
  public class Texture : Object {
    protected Texture() {}
  }

  public class Texture2D : Texture {
    public Texture2D(int width, int height) {}
  }
}

namespace UnityEngine.UI {
  public class RawImage : MaskableGraphic {
    [SerializeField] Texture m_Texture;
    public Texture texture { get => m_Texture; set => m_Texture = value; }
  }
}
