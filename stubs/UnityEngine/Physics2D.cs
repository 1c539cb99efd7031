// Stand-in for Unity's engine: 2D bodies and colliders (not simulated; the host sends contacts), for running the SDK off-device.
namespace UnityEngine {
  public enum RigidbodyType2D { Dynamic, Kinematic, Static }
  public enum ForceMode2D { Force, Impulse }

  public sealed class Rigidbody2D : Component {
    [SerializeField] RigidbodyType2D m_BodyType;

    public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
    public bool isKinematic => m_BodyType == RigidbodyType2D.Kinematic;
    public Vector2 velocity { get; set; }

    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
      // Only Static bodies ignore the force here; Unity also ignores AddForce on Kinematic bodies.
      if (m_BodyType == RigidbodyType2D.Static) return;
      // A body of unit mass.
      velocity += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime;
    }
    public bool IsTouchingLayers(int layerMask = -1) {
      foreach (var c in GetComponents<Collider2D>()) if (EngineHost.touches(c, layerMask)) return true;
      return false;
    }
  }

  public class Collider2D : Behaviour {
    public Bounds bounds => new(transform.position, localSize());
    internal virtual Vector3 localSize() => Vector3.zero;
  }

  // A unit box.
  public sealed class BoxCollider2D : Collider2D {
    internal override Vector3 localSize() { var s = transform.lossyScale; return new(Mathf.Abs(s.x), Mathf.Abs(s.y), 0); }
  }

  public class Collision2D {
    /// <summary>
    /// The otherCollider argument is dropped, so there is no otherCollider property as in Unity.
    /// </summary>
    public Collision2D(Collider2D collider, Collider2D otherCollider) => this.collider = collider;
    public Collider2D collider { get; }
    public GameObject gameObject => collider != null ? collider.gameObject : null;
  }

  public class Collider : Component {
    [SerializeField] bool m_Enabled = true;
    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
  }

  public class BoxCollider : Collider {}
}
