using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.ObroVia {
  // A full-screen overlay that takes the UI's input, with a spinner on it.
  public class ObroViaBlockUI : MonoBehaviour {
    /// <summary>
    /// Set in the prefab. disableUIInput shows it only when showSpinner is true.
    /// </summary>
    [SerializeField, NotNull] Image _spinner;
    public Image spinner => _spinner;
  }
}
