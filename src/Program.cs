/*
 * Parses command-line options over a set of defaults, passes them to the OPC UA library's
 * CertificateFactory to create an application certificate in a Windows X509 store, and prints the
 * new certificate's subject. A bad option or value stops the run before any certificate is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua;

namespace CreateCertificate
{
    class Program
    {       
        static void Main(string[] args)
        {
            string storePath = @"LocalMachine\My";
            string applicationUri = @"http://localhost/Fentalin/UBIK/OPCUA";
            string applicationName = @"UBIK OPCUA Interface";
            // Subject name and password stay null unless set; no option sets password, so it is
            // always passed as null.
            string subjectName = null;
            string password = null;
            // Null until "-hostNames" is given, so by default no domain names are passed to the
            // factory.
            List<string> hostNames = null;
            ushort keySize = 2048;
            ushort lifeTimeInMonths = 120;
            ushort hashSize = 256;
            // Read once before parsing, in local time; it is the certificate's validity start and
            // cannot be changed from the command line.
            DateTime startTime = DateTime.Now;

            try
            {
                // Process the command line arguments.
                if (args.Length == 1 && args[0] == "-?")
                {
                    // Host names and subject name are null here, so their placeholders print as
                    // empty text.
                    Console.Error.WriteLine("Parameter[DefaultValue]: -storePath[{0}], -applicationUri[{1}], -applicationName[{2}], -subjectName[{3}], -hostNames[{4}], -keySize[{5}], -validMonths[{6}], -hashSize[{7}]",
                        storePath,
                        applicationUri,
                        applicationName,
                        subjectName,
                        hostNames,
                        keySize,
                        lifeTimeInMonths,
                        hashSize);
                    return;
                }

                // Each option consumes the next argument through ++ii. A later repeat of an option
                // overrides an earlier one. An option given last with no value makes args[++ii]
                // throw IndexOutOfRangeException, which the catch below reports.
                for (int ii = 0; ii < args.Length; ii++)
                {
                    switch (args[ii])
                    {
                        case "-storePath": { storePath = args[++ii]; break; }
                        case "-applicationUri": { applicationUri = args[++ii]; break; }
                        case "-applicationName": { applicationName = args[++ii]; break; }
                        case "-subjectName": { subjectName = args[++ii]; break; }
                        // For example "a, b" becomes ["a", "b"]; empty entries such as the one in
                        // "a,,b" are kept.
                        case "-hostNames": { hostNames = args[++ii].Split(',').Select(s => s.Trim()).ToList(); break; }
                        // UInt16.Parse throws on non-numeric text or on values above 65535, such
                        // as 70000; the catch below reports it.
                        case "-keySize": { keySize = UInt16.Parse(args[++ii]); break; }
                        case "-validMonths": { lifeTimeInMonths = UInt16.Parse(args[++ii]); break; }
                        case "-hashSize": { hashSize = UInt16.Parse(args[++ii]); break; }
                        default: { Console.Error.WriteLine("Unknown command line option '{0}'", args[ii]); return; }
                    }
                }

                // create the certificate.
                // Only the "-?" help request and an unknown option stop before this call; any
                // other run, including one with no arguments, creates a certificate from the
                // defaults set above.
                X509Certificate2 certificate = CertificateFactory.CreateCertificate(
                    CertificateStoreType.X509Store, // string certificateStoreType
                    storePath,             // string certificateStorePath
                    password,
                    applicationUri,        // string applicationUri
                    applicationName,       // string applicationName
                    subjectName,           // string subjectName
                    hostNames,             // IList<string> domainNames
                    keySize,               // ushort keySize
                    startTime,             // DateTime startTime
                    lifeTimeInMonths,      // ushort lifeTimeInMonths
                    hashSize,              // ushort hashSize
                    false,                 // bool isCA
                    null,                  // X509Certificate2 issuerCertificate
                    null,                  // byte[] publicKey
                    0
                    );

                Console.WriteLine("Successfully created certificate '{0}'", certificate.Subject);
            }

            catch (Exception e)
            {
                // Only the message is printed, and Main returns normally, so a failure ends like a
                // success apart from the error output.
                Console.Error.WriteLine("Caught exception: {0}", e.Message);
            }
        }
    }
}
