// Stand-in for Unity's engine: 2D bodies and colliders (not simulated; the host sends contacts), for running the SDK off-device.
namespace UnityEngine {
  public enum RigidbodyType2D { Dynamic, Kinematic, Static }
  public enum ForceMode2D { Force, Impulse }

  public sealed class Rigidbody2D : Component {
    [SerializeField] RigidbodyType2D m_BodyType;
    [SerializeField] float m_Mass = 1f, m_GravityScale = 1f;

    public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
    public bool isKinematic { get => m_BodyType == RigidbodyType2D.Kinematic; set => m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
    public Vector2 velocity { get; set; }
    public float angularVelocity { get; set; }
    public float mass { get => m_Mass; set => m_Mass = value; }
    public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
    public Vector2 position {
      get => transform.position;
      set => transform.position = new Vector3(value.x, value.y, transform.position.z);
    }

    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
      if (m_BodyType == RigidbodyType2D.Static) return;
      velocity += mode == ForceMode2D.Impulse ? force / m_Mass : force / m_Mass * Time.fixedDeltaTime;
    }
    public bool IsTouchingLayers(int layerMask = -1) {
      foreach (var c in GetComponents<Collider2D>()) if (EngineHost.touches(c, layerMask)) return true;
      return false;
    }
  }

  public class Collider2D : Behaviour {
    [SerializeField] bool m_IsTrigger;
    [SerializeField] Vector2 m_Offset;

    public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
    public Vector2 offset { get => m_Offset; set => m_Offset = value; }
    public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);
    public Bounds bounds => new(transform.position + (Vector3)m_Offset, localSize());
    internal virtual Vector3 localSize() => Vector3.zero;
    public bool IsTouchingLayers(int layerMask = -1) => EngineHost.touches(this, layerMask);
  }

  public sealed class BoxCollider2D : Collider2D {
    [SerializeField] Vector2 m_Size = Vector2.one;
    public Vector2 size { get => m_Size; set => m_Size = value; }
    internal override Vector3 localSize() { var s = transform.lossyScale; return new(Mathf.Abs(m_Size.x * s.x), Mathf.Abs(m_Size.y * s.y), 0); }
  }

  public sealed class CircleCollider2D : Collider2D {
    [SerializeField] float m_Radius = 0.5f;
    public float radius { get => m_Radius; set => m_Radius = value; }
    internal override Vector3 localSize() {
      var s = transform.lossyScale;
      float d = 2f * m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
      return new(d, d, 0);
    }
  }

  public class Collision2D {
    public Collision2D(Collider2D collider, Collider2D otherCollider) {
      this.collider = collider;
      this.otherCollider = otherCollider;
      var mine = otherCollider != null && otherCollider.attachedRigidbody ? otherCollider.attachedRigidbody.velocity : Vector2.zero;
      relativeVelocity = (rigidbody ? rigidbody.velocity : Vector2.zero) - mine;
    }
    public Collider2D collider { get; }
    public Collider2D otherCollider { get; }
    public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
    public GameObject gameObject => collider != null ? collider.gameObject : null;
    public Transform transform => collider != null ? collider.transform : null;
    public Vector2 relativeVelocity { get; }
  }

  public class Collider : Component {
    [SerializeField] bool m_Enabled = true, m_IsTrigger;
    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
  }

  public class BoxCollider : Collider {}
}
