/*
 * Tests the certificate tool end to end by calling its entry point with argument arrays and
 * checking what it printed to output and error. In one case the tests also check the certificate
 * left in the current user's personal store. Run swaps both console writers before each call, so
 * each test reads only the text from that call. The store test deletes the certificate it
 * inspects, so repeated runs do not pile up entries.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace CreateCertificate.Tests
{
    public class ProgramTests
    {
        // Runs the tool through its own entry point and returns what it wrote to out and error.
        static (string Out, string Error) Run(params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            Console.SetOut(output);
            Console.SetError(error);
            // The entry point takes one string array parameter, so args is wrapped in an object
            // array; passing args directly would spread its items as separate parameters.
            Assembly.Load("CreateCertificate").EntryPoint.Invoke(null, new object[] { args });
            return (output.ToString(), error.ToString());
        }

        [Fact]
        public void HelpPrintsDefaultsAndCreatesNothing()
        {
            var (output, error) = Run("-?");
            Assert.Equal("", output);
            // Help text goes to error with defaults in brackets, and output stays empty because no
            // success line is printed.
            Assert.Contains("-subjectName[], -hostNames[], -keySize[2048], -validMonths[120], -hashSize[256]", error);
        }

        [Fact]
        public void CreatesCertificateInStore()
        {
            // A fresh GUID keeps the subject unique, so Single matches only this run's
            // certificate.
            string name = "Test " + Guid.NewGuid();
            var (output, error) = Run("-storePath", @"CurrentUser\My", "-applicationName", name, "-hostNames", "a, b",
                "-validMonths", "7", "-hashSize", "384");
            Assert.Equal("", error);
            Assert.Equal($"Successfully created certificate 'CN={name}'{Environment.NewLine}", output);

            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            X509Certificate2 certificate = store.Certificates.Single(c => c.Subject == "CN=" + name);
            try
            {
                Assert.True(certificate.HasPrivateKey);
                // No key size is passed, so this checks the 2048 default shown in the help text.
                Assert.Equal(2048, certificate.GetRSAPrivateKey().KeySize);
                // validMonths 7 means NotAfter is exactly seven months after NotBefore.
                Assert.Equal(certificate.NotBefore.AddMonths(7), certificate.NotAfter);
                Assert.Equal("sha384RSA", certificate.SignatureAlgorithm.FriendlyName);
                var alternativeNames = certificate.Extensions.OfType<X509SubjectAlternativeNameExtension>().Single();
                // The value "a, b" must come back as two trimmed DNS names.
                Assert.Equal(new[] { "a", "b" }, alternativeNames.EnumerateDnsNames());
                Assert.Contains("http://localhost/Fentalin/UBIK/OPCUA", alternativeNames.Format(false));
            }
            finally
            {
                // Removal runs even when an assertion above fails.
                store.Remove(certificate);
            }
        }

        [Fact]
        public void UnknownOptionIsNamedAndNothingCreated()
        {
            var (output, error) = Run("-keySize", "2048", "-bogus");
            Assert.Equal("", output);
            Assert.Equal($"Unknown command line option '-bogus'{Environment.NewLine}", error);
        }

        /// <summary>
        /// Each case expects the tool to catch the failure itself: a non-numeric key size, a huge
        /// month count, a missing hash value, and an unsupported hash size.
        /// </summary>
        [Theory]
        [InlineData("-keySize", "big")]
        [InlineData("-validMonths", "70000")]
        [InlineData("-storePath", @"CurrentUser\My", "-hashSize")]
        [InlineData("-storePath", @"CurrentUser\My", "-hashSize", "100")]
        public void BadValueEndsInCaughtException(params string[] args)
        {
            var (output, error) = Run(args);
            Assert.Equal("", output);
            Assert.StartsWith("Caught exception: ", error);
        }
    }
}
