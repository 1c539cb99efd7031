/*
 * When the component is reset in the editor, runs the base reset and then fills each serializable
 * field whose type can be a Unity component with a matching component from the same GameObject. A
 * field keeps its value when no such component is found.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  /// <summary>
  /// Base class for all code events.
  /// </summary>
  public abstract class CodeEventBase : ComponentMonoBehaviour {
    protected override void Reset() {
      base.Reset();
      setDefaultValuesForReferences();
    }

    private void setDefaultValuesForReferences() {
      foreach(var field in GetType().getAllFields()) {
        if(field.isSerializable()) {
          var type = field.FieldType;
          if(type.canBeUnityComponent()) {
            var component = GetComponent(type);
            if(component) {
              field.SetValue(this, component);
            }
          }
        }
      }
    }
  }
}
