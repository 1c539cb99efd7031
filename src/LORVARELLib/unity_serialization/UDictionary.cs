using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.unity_serialization {
  // A dictionary field for the inspector; subclass it with concrete types, as Unity serializes no generic types.
  [Serializable]
  public class UDictionary<K, V> : Dictionary<K, V> {}
}
