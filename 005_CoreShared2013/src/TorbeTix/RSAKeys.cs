using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace CoreShared2013.TorbeTix
{
    public static class RSAKeys
    {
        /// <summary>
        /// Reads a PEM public key (SubjectPublicKeyInfo) into an RSA provider that can encrypt
        /// with it.
        /// </summary>
        public static RSACryptoServiceProvider ImportPublicKey(string pem)
        {
            var keyParameters = (RsaKeyParameters)new PemReader(new StringReader(pem)).ReadObject();
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters(keyParameters));
            return rsa;
        }
    }
}
