using Sirenix.OdinInspector;
using System;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

namespace u {
    /// <summary>
    /// Certificate handler that accepts a server certificate only when its chain validates.
    /// </summary>
    class CustomCertificateHandler : CertificateHandler {
        const string PUB_KEY = @"";
        static public CustomCertificateHandler instance = new CustomCertificateHandler(); // This class executes on the Thread when if client makes UnityWebRequests and needs to verify server's SSL certificate chain

        /// <summary>
        /// Accepts the certificate only when the system can build a chain for it; any parse or
        /// build failure counts as rejection.
        /// </summary>
        protected override bool ValidateCertificate(byte[] certificateData) {
            try {
                using (var chain = new X509Chain()) {
                    return chain.Build(new X509Certificate2(certificateData));
                }
            } catch (Exception) {
                // A certificate blob that cannot be parsed throws, so rejecting here keeps a bad
                // certificate from ending the request with an exception.
                return false;
            }
        }
    }
}
