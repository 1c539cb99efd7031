// Stand-in for the AdvancedInspector editor extension: its attributes only drive the Unity editor.
using System;
using UnityEngine;

namespace AdvancedInspector {
  public enum HelpType { None, Info, Warning, Error }
  public enum TextFieldType { Standard, Password, Area, Tag, File, Folder }

  [AttributeUsage(AttributeTargets.Class)]
  public class AdvancedInspectorAttribute : Attribute {
    public bool inspectDefaultItems, hidePrefab;
    public AdvancedInspectorAttribute(bool inspectDefaultItems = false, bool hidePrefab = false) {
      this.inspectDefaultItems = inspectDefaultItems;
      this.hidePrefab = hidePrefab;
    }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class CreateDerivedAttribute : Attribute {}
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class ReadOnlyAttribute : Attribute {}

  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public class HelpAttribute : Attribute {
    public readonly HelpType type;
    public readonly string message, methodName;
    public HelpAttribute(HelpType type, string message) { this.type = type; this.message = message; }
    // The named member gives a HelpItem.
    public HelpAttribute(string methodName) { this.methodName = methodName; }
  }

  public class HelpItem {
    public readonly HelpType Type;
    public readonly string Message;
    public HelpItem(HelpType type, string message) { Type = type; Message = message; }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
  public class InspectAttribute : Attribute {
    public readonly string methodName;
    public InspectAttribute(string methodName = null) { this.methodName = methodName; }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
  public class GroupAttribute : Attribute {
    public readonly string name;
    public GroupAttribute(string name) { this.name = name; }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class TextFieldAttribute : Attribute {
    public readonly TextFieldType type;
    public TextFieldAttribute(TextFieldType type) { this.type = type; }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class ExpandableAttribute : Attribute {
    public readonly bool expandable;
    public bool alwaysExpanded;
    public bool AlwaysExpanded { get => alwaysExpanded; set => alwaysExpanded = value; }
    public ExpandableAttribute(bool expandable = true, bool alwaysExpanded = false) {
      this.expandable = expandable;
      this.alwaysExpanded = alwaysExpanded;
    }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class RangeValueAttribute : Attribute {
    public readonly float min, max;
    public RangeValueAttribute(float min, float max) { this.min = min; this.max = max; }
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
