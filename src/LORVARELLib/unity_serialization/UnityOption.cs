/*
 * Stores an Option as a flag plus a value that Unity's serializer can write; None is kept as false
 * plus default(A). The concrete subclasses fix A so that each type can be serialized. RngOption
 * returns its stored Rng once that is initialized.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.unity_serialization {
  // An Option that Unity can serialize.
  [Serializable]
  public class UnityOption<A> {
    [SerializeField] bool isSome;
    [SerializeField] A _value;

    public UnityOption() {}

    public UnityOption(Option<A> value) {
      isSome = value.isSome;
      _value = value.getOrElse(default(A));
    }

    public Option<A> value {
      get => isSome ? _value.some() : Option<A>.None;
      set { isSome = value.isSome; _value = value.getOrElse(default(A)); }
    }

    /// <summary>
    /// Converting a null UnityOption throws NullReferenceException.
    /// </summary>
    public static implicit operator Option<A>(UnityOption<A> o) => o.value;
  }

  [Serializable] public class UnityOptionUInt : UnityOption<uint>, Ref<Option<uint>> {
    public UnityOptionUInt() {}
    public UnityOptionUInt(Option<uint> value) : base(value) {}
  }

  [Serializable] public class UnityOptionFloat : UnityOption<float> {
    public UnityOptionFloat() {}
    public UnityOptionFloat(Option<float> value) : base(value) {}
  }

  [Serializable] public class UnityOptionVector3 : UnityOption<Vector3> {
    public UnityOptionVector3() {}
    public UnityOptionVector3(Option<Vector3> value) : base(value) {}
  }

  // A random number generator kept between calls, seeded from Unity's Random when first used.
  [Serializable]
  public struct RngOption {
    [NonSerialized] public Rng __rng;

    /// <summary>
    /// While __rng is uninitialized, each read returns a new generator with a new seed from 1 to
    /// int.MaxValue - 1; Range excludes its int maximum.
    /// </summary>
    public Rng rng => __rng.isInitialized ? __rng : new Rng((ulong) UnityEngine.Random.Range(1, int.MaxValue));
  }
}
