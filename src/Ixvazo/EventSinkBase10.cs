/*
 * Abstract base for IRouteNotifier in which every notification method is a virtual no-op, so a
 * subclass overrides only the calls it handles and ignores the rest.
 */
namespace Ixvazo {
    abstract class EventSinkBase10 : IRouteNotifier {
        public virtual void RouteName(string message) {
        }
        public virtual void RouteTarget(string message) {
        }
        public virtual void RouteDetails(string name, string value, string detail, bool flag) {
        }
        public virtual void RouteStatus(int code, string description) {
        }
        public virtual void RouteLabel(string message) {
        }
        public virtual void RouteBlob(byte[] data, string name, string type, string detail, bool[] flags) {
        }
        public virtual void RouteSource(string message) {
        }
        public virtual void RouteAltDetails(string name, string value, string detail, bool flag) {
        }
        /// <summary>
        /// Protected, so instances come only from subclasses.
        /// </summary>
        protected EventSinkBase10() {
        }
    }
}
