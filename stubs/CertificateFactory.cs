// Stands in for the OPC UA library (namespace Opc.Ua), which no package registry here serves:
// only the members that CreateCertificate calls, built on .NET's own cryptography.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Opc.Ua
{
    public static class CertificateStoreType
    {
        public const string X509Store = "X509Store";
    }

    public static class CertificateFactory
    {
        // Creates a self-signed RSA certificate and adds it, with its private key, to the X509
        // store that certificateStorePath names as "Location\Name".
        public static X509Certificate2 CreateCertificate(string certificateStoreType, string certificateStorePath, string password,
            string applicationUri, string applicationName, string subjectName, IList<string> domainNames, ushort keySize,
            DateTime startTime, ushort lifeTimeInMonths, ushort hashSize, bool isCA, X509Certificate2 issuerCertificate,
            byte[] publicKey, int pathLengthConstraint)
        {
            using RSA key = RSA.Create(keySize);
            HashAlgorithmName hash = hashSize == 160 ? HashAlgorithmName.SHA1 : new HashAlgorithmName("SHA" + hashSize);
            X509SignatureGenerator generator = hashSize == 160 ? new Sha1SignatureGenerator(key) : X509SignatureGenerator.CreateForRSA(key, RSASignaturePadding.Pkcs1);
            // This stub ignores password, isCA, issuerCertificate, publicKey and
            // pathLengthConstraint, always self-signs with a fresh key and adds only the subject
            // alternative name extension, unlike the OPC UA library, which signs with
            // issuerCertificate when one is given and marks CA certificates with a basic
            // constraints extension.
            var request = new CertificateRequest(new X500DistinguishedName(subjectName ?? "CN=" + applicationName), generator.PublicKey, hash);

            var alternativeNames = new SubjectAlternativeNameBuilder();
            alternativeNames.AddUri(new Uri(applicationUri));
            foreach (string domainName in domainNames ?? new List<string>())
            {
                alternativeNames.AddDnsName(domainName);
            }
            request.CertificateExtensions.Add(alternativeNames.Build());

            using X509Certificate2 signed = request.Create(request.SubjectName, generator, startTime, startTime.AddMonths(lifeTimeInMonths), RandomNumberGenerator.GetBytes(8));
            X509Certificate2 certificate = signed.CopyWithPrivateKey(key);

            string[] path = certificateStorePath.Split('\\');
            using (var store = new X509Store(path[1], Enum.Parse<StoreLocation>(path[0])))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }
            return certificate;
        }
    }

    // Signs with RSA and SHA-1, which .NET's own RSA signature generator does not offer.
    class Sha1SignatureGenerator : X509SignatureGenerator
    {
        private readonly RSA key;

        public Sha1SignatureGenerator(RSA key) { this.key = key; }

        public override byte[] GetSignatureAlgorithmIdentifier(HashAlgorithmName hashAlgorithm)
        {
            var writer = new AsnWriter(AsnEncodingRules.DER);
            writer.PushSequence();
            writer.WriteObjectIdentifier("1.2.840.113549.1.1.5"); // sha1WithRSAEncryption
            writer.WriteNull();
            writer.PopSequence();
            return writer.Encode();
        }

        public override byte[] SignData(byte[] data, HashAlgorithmName hashAlgorithm) => key.SignData(data, hashAlgorithm, RSASignaturePadding.Pkcs1);

        protected override PublicKey BuildPublicKey() => CreateForRSA(key, RSASignaturePadding.Pkcs1).PublicKey;
    }
}
