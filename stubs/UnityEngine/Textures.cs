// Stand-in for Unity's engine: textures (blank, with a size only) and uGUI's RawImage (no drawing), for running the SDK off-device.
namespace UnityEngine {
  public class Texture : Object {
    public int width { get; protected set; }
    public int height { get; protected set; }
    protected Texture() {}
  }

  public class Texture2D : Texture {
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
  }
}

namespace UnityEngine.UI {
  public class RawImage : MaskableGraphic {
    [SerializeField] Texture m_Texture;
    public Texture texture { get => m_Texture; set => m_Texture = value; }
  }
}
