/*
 * Immutable holder for a single app token, with a labelled text form.
 */
namespace com.beltelor.ObroVia.Configuration {
    public struct YouAPPiCfg {
        public readonly string appToken;

        public YouAPPiCfg(string appToken) {
            this.appToken = appToken;
        }

        public override string ToString() =>
            $"{nameof(YouAPPiCfg)}" +
            $"[{nameof(appToken)}: {appToken}]";
    }
}
