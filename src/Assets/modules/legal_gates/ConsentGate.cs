/*
 * Activates the consent screen, fills in the game's product name and exposes the continue button's
 * clicks for the caller to act on. The privacy policy and terms buttons each open their page
 * through Application.OpenURL, and every subscription is bound to the gate's GameObject.
 */
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.modules.legal_gates {
  public class ConsentGate : MonoBehaviour {
    public static readonly string PRIVACY_POLICY_LINK = 
      "http://kidsgames.example/KidsPrivacyPolicy.html";
    public static readonly string TERMS_OF_USE_LINK =
      "http://kidsgames.example/KidsTermOfUse.html";

    public class Init {
      public readonly IObservable<Unit> continueClicked;
      public Init(ConsentGate binding) {
        binding.gameObject.SetActive(true);
        binding.gameName.text = GeneratedBuildInfo.productName;
        // The raw click stream is handed out as is, and the screen does nothing on continue by
        // itself, so hiding it is up to the subscriber.
        continueClicked = binding._continue.onClick;

        binding.privacyPolicy.onClick.subscribe(binding.gameObject, _ =>
          Application.OpenURL(PRIVACY_POLICY_LINK)
        );

        binding.termsOfService.onClick.subscribe(binding.gameObject, _ =>
          Application.OpenURL(TERMS_OF_USE_LINK)
        );
      }
    }

    [SerializeField, NotNull] UIClickForwarder privacyPolicy;
    [SerializeField, NotNull] UIClickForwarder termsOfService;
    [SerializeField, NotNull] UIClickForwarder _continue;
    [SerializeField, NotNull] Text gameName;
  }
}
