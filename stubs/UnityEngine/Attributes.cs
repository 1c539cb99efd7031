// Stand-in for Unity's engine: serialization and inspector attributes, for running the SDK off-device.
using System;

namespace UnityEngine {
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class SerializeField : Attribute {}

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class HideInInspector : Attribute {}

  [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
  public class HeaderAttribute : Attribute {
    /// <summary>
    /// The header text is dropped in this stub, whereas Unity's HeaderAttribute keeps it in a
    /// public header field.
    /// </summary>
    public HeaderAttribute(string header) {}
  }

  [AttributeUsage(AttributeTargets.Field, Inherited = true)]
  public sealed class TextAreaAttribute : Attribute {
    public TextAreaAttribute(int minLines, int maxLines) {}
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AddComponentMenu : Attribute {
    public AddComponentMenu(string menuName) {}
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CreateAssetMenuAttribute : Attribute {
    public string menuName { get; set; }
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
  public sealed class RequireComponent : Attribute {
    internal readonly Type type;
    public RequireComponent(Type requiredComponent) => type = requiredComponent;
  }
}

namespace UnityEngine.Serialization {
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
  public class FormerlySerializedAsAttribute : Attribute {
    public FormerlySerializedAsAttribute(string oldName) {}
  }
}
