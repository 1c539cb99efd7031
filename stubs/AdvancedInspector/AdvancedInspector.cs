// Stand-in for the AdvancedInspector editor extension: its attributes only drive the Unity editor.
using System;
using UnityEngine;

namespace AdvancedInspector {
  public enum HelpType { None, Info, Warning, Error }
  public enum TextFieldType { Tag }

  [AttributeUsage(AttributeTargets.Class)]
  public class AdvancedInspectorAttribute : Attribute {
    public AdvancedInspectorAttribute(bool inspectDefaultItems = false, bool hidePrefab = false) {}
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class CreateDerivedAttribute : Attribute {}
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class ReadOnlyAttribute : Attribute {}

  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public class HelpAttribute : Attribute {
    public HelpAttribute(HelpType type, string message) {}
    // The named member gives a HelpItem.
    public HelpAttribute(string methodName) {}
  }

  public class HelpItem {
    public readonly HelpType Type;
    public readonly string Message;
    public HelpItem(HelpType type, string message) { Type = type; Message = message; }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
  public class InspectAttribute : Attribute {
    public InspectAttribute(string methodName = null) {}
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
  public class GroupAttribute : Attribute {
    public GroupAttribute(string name) {}
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class TextFieldAttribute : Attribute {
    public TextFieldAttribute(TextFieldType type) {}
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class ExpandableAttribute : Attribute {
    public bool AlwaysExpanded { get; set; }
    public ExpandableAttribute(bool expandable = true, bool alwaysExpanded = false) {}
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class RangeValueAttribute : Attribute {
    public RangeValueAttribute(float min, float max) {}
  }

  [Serializable]
  public struct RangeFloat {
    public float min, max;
    public RangeFloat(float min, float max) { this.min = min; this.max = max; }
  }

  // Components that the inspector lists inside their owner.
  public abstract class ComponentMonoBehaviour : MonoBehaviour {
    protected virtual void Reset() {}
  }
}
