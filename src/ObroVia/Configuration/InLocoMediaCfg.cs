/*
 * Immutable holder for an app id, an app secret and a banner preload flag, all fixed at
 * construction. ToString prints every field.
 */
namespace com.beltelor.ObroVia.Configuration {
    public struct InLocoMediaCfg {
        public readonly string appId;
        public readonly string appSecret;
        public readonly bool preloadBanner;

        public InLocoMediaCfg(
            string appId,
            string appSecret,
            bool preloadBanner
        ) {
            this.appId = appId;
            this.appSecret = appSecret;
            this.preloadBanner = preloadBanner;
        }

        public override string ToString() =>
            $"{nameof(InLocoMediaCfg)}" +
            $"[{nameof(appId)}: {appId}, " +
            $"{nameof(appSecret)}: {appSecret}, " +
            $"{nameof(preloadBanner)}: {preloadBanner}]";
    }
}
