/*
 * Immutable pair of an app id and a security token, both set only through the constructor, with a
 * labelled text form of both.
 */
namespace com.beltelor.ObroVia.Configuration {
    public struct FyberCfg {
        public readonly string appId;
        public readonly string securityToken;

        public FyberCfg(
            string appId,
            string securityToken
        ) {
            this.appId = appId;
            this.securityToken = securityToken;
        }

        public override string ToString() =>
            $"{nameof(FyberCfg)}" +
            $"[{nameof(appId)}: {appId}, " +
            $"{nameof(securityToken)}: {securityToken}, ]";
    }
}
