/*
 * Builds HTTP Digest authorization values: o stores credentials, Y stores the request method, URI
 * and body, q parses a server challenge and picks a qop, and a assembles the header, calling f for
 * the response hash. Each a call advances the nonce count, and q resets it with every new
 * challenge.
 */
using System;

namespace talvoria {
    internal sealed class iVP {
        private string realm = "";
        private string qop = "";
        private string nonce = "";
        private string opaque = "";
        private string algorithm = "";
        private string clientNonce = "";
        private int nonceCount;
        private string userName = "";
        private string password = "";
        private string uri = "";
        private string method = "";
        private byte[] body = new byte[0];

        /// <summary>
        /// Resets only challenge state, so credentials and request data carry over to the next
        /// challenge.
        /// </summary>
        public void c() {
            realm = "";
            qop = "";
            nonce = "";
            opaque = "";
            algorithm = "MD5";
            clientNonce = "";
            nonceCount = 0;
        }

        public void K() {
            c();
            userName = "";
            password = "";
            uri = "";
            method = "";
            body = new byte[0];
        }

        public iVP() => K();

        public void o(string user, string pass) {
            userName = user;
            password = pass;
        }

        public void Y(string requestMethod, string requestUri, byte[] requestBody) {
            method = requestMethod;
            uri = requestUri;
            body = requestBody;
            if (body == null) {
                body = new byte[0];
            }
        }

        public void q(string challenge) {
            c();
            qop = GetParameter(challenge, "qop");
            algorithm = GetParameter(challenge, "algorithm");
            if (algorithm.Length == 0) {
                algorithm = "MD5";
            }
            realm = GetParameter(challenge, "realm");
            nonce = GetParameter(challenge, "nonce");
            opaque = GetParameter(challenge, "opaque");
            // From a list such as "auth,auth-int" the first supported option wins; if none is
            // supported, qop stays empty and f uses the form without nc, cnonce and qop.
            if (qop.Length > 0) {
                string[] options = RHz.NB(qop, ",", true);
                qop = "";
                for (int i = 0; i < options.Length; i++) {
                    if (options[i].Equals("auth") || options[i].Equals("auth-int")) {
                        qop = options[i];
                        break;
                    }
                }
            }
            if (qop.Length > 0 && !clientNonce.StartsWith("*", StringComparison.Ordinal)) {
                // The client nonce mixes the challenge fields with RBH.B() and is then hashed with
                // code 6, the same code f picks for MD5.
                clientNonce = qop + algorithm + realm + nonce + opaque + RBH.B().ToString();
                clientNonce = Hash(6, clientNonce);
                nonceCount = 0;
            }
        }

        public string f() {
            int hashAlgorithm = -1;
            string cnonce = clientNonce;
            if (cnonce.StartsWith("*", StringComparison.Ordinal)) {
                cnonce = RHz.IM(cnonce, 1);
            }
            string ha1Input = "";
            if (algorithm.StartsWith("MD5", StringComparison.Ordinal)) {
                hashAlgorithm = 6;
                ha1Input = userName + ":" + realm + ":" + password;
                // MD5-sess hashes the user, realm and password part first, then adds nonce and
                // cnonce to form HA1.
                if (algorithm.Equals("MD5-sess")) {
                    ha1Input = Hash(hashAlgorithm, ha1Input) + ":" + nonce + ":" + cnonce;
                }
            }
            string ha2Input = method + ":" + uri;
            if (RHz.It(qop, "auth-int")) {
                ha2Input = ha2Input + ":" + Hash(hashAlgorithm, RHz.HB(body));
            }
            // With qop the string is nonce:nc:cnonce:qop:H(HA2), otherwise it is nonce:H(HA2);
            // KeyedDigest then hashes it behind H(HA1) and a colon.
            string response = nonce + ":";
            if (qop.Length > 0) {
                // Formatted the same way as nc in a and taken from the same nonceCount, so the
                // hash matches the header only because a increments the count before calling f.
                string countText = RHz.HB(RHz.h(8, RHz.K(nonceCount, 4)));
                response = response + countText + ":" + cnonce + ":" + qop + ":";
            }
            response += Hash(hashAlgorithm, ha2Input);
            response = KeyedDigest(hashAlgorithm, Hash(hashAlgorithm, ha1Input), response);
            return response;
        }

        public string a() {
            if (userName.Length == 0 || nonce.Length == 0) {
                return "";
            }
            RCU header = new RCU("Digest username=\"" + userName + "\"");
            header.bO(", realm=\"" + realm + "\"");
            if (qop.Length > 0) {
                header.bO(", qop=\"" + qop + "\"");
            }
            header.bO(", algorithm=\"" + algorithm + "\"");
            header.bO(", uri=\"" + uri + "\"");
            header.bO(", nonce=\"" + nonce + "\"");
            int transform = 8;
            byte[] countBytes;
            string cnonce;
            // The count is advanced before f runs, so the first header after q carries 1 and each
            // later header carries the next number for the same nonce.
            int count = nonceCount + 1;
            nonceCount = count;
            countBytes = RHz.h(transform, RHz.K(count, 4));
            header.bO(", nc=" + RHz.HB(countBytes));
            cnonce = clientNonce;
            if (cnonce.StartsWith("*", StringComparison.Ordinal)) {
                cnonce = RHz.IM(cnonce, 1);
            }
            header.bO(", cnonce=\"" + cnonce + "\"");
            header.bO(", response=\"" + f() + "\"");
            if (opaque.Length > 0) {
                header.bO(", opaque=\"" + opaque + "\"");
            }
            return header.p();
        }

        /// <summary>
        /// Returns the value after the first "name=", without its quotes. For realm="a,b",
        /// nonce="x" and name realm, the opening quote moves start to 7 and sets quotes to 1. The
        /// comma at 8 is kept, the quote at 10 drops quotes to 0, and the comma at 11 sets end. end
        /// then steps back to 10, so RHz.Nv gets 7 and 10.
        /// </summary>
        private static string GetParameter(string header, string name) {
            int start = 0;
            int end = -1;
            int quotes = 0;
            start = header.IndexOf(name + "=", StringComparison.Ordinal);
            if (start == -1) {
                return "";
            }
            start += name.Length + 1;
            if (header[start] == '"') {
                start += quotes = quotes + 1;
            }
            for (int i = start; end == -1 && i < header.Length; i++) {
                char ch = header[i];
                if (ch != '"') {
                    if (ch == ',' && quotes == 0) {
                        end = i;
                    }
                } else {
                    quotes--;
                }
                if (end > 0 && header[end - 1] == '"') {
                    end--;
                }
            }
            // Without an ending comma the value runs to the end of the header, less a trailing
            // quote.
            if (end == -1) {
                end = header.Length;
                if (end > start && header[end - 1] == '"') {
                    end--;
                }
            }
            return RHz.Nv(header, start, end);
        }

        /// <summary>
        /// Runs the bytes from RHz.Hf through RHz.h with the algorithm code and then with 8, and
        /// returns RHz.HB of the result; q and f rely on these same steps.
        /// </summary>
        private static string Hash(int hashAlgorithm, string text) {
            byte[] data = RHz.Hf(text);
            data = RHz.h(hashAlgorithm, data);
            data = RHz.h(8, data);
            return RHz.HB(data);
        }

        private static string KeyedDigest(int hashAlgorithm, string secret, string data) => Hash(hashAlgorithm, secret + ":" + data);
    }
}
