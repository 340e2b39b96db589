/*
 * Starts the client process and decides whether it may run. The static constructor runs before
 * Main and sets up the domain-wide handlers for unhandled exceptions and for failed resource and
 * assembly lookups, forces the invariant culture and creates a named global mutex. Main sets up
 * crypto, logging and local config, then checks the listed dependency DLLs beside the executable
 * against expected values and exits on any mismatch. It then sets up certificate validation, cloud
 * and consent config, and runs any command-line task, calling Exit after it. Otherwise it takes
 * the mutex, applies an optional account name and runs Program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using log4net;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;
using TouchpointAnalyticsClientCore.Code.TouchpointAnalyticsClient.Core;

namespace IXVEVO.TouchpointAnalyticsClient.Core
{
    /// <summary>
    /// Holds only static state, so everything here is shared by the whole process and set up once
    /// by the static constructor.
    /// </summary>
    internal class TouchpointAnalyticsClientMain
    {
        /// <summary>
        /// Maps each dependency file name, relative to the executable's folder, to the expected
        /// value passed as a pair to CatHashHelper.Validate on systems newer than Windows 7. A DLL
        /// that has no entry here is not checked at startup.
        /// </summary>
        private static readonly Dictionary<String, String> DLL_HASHES = new Dictionary<String, String>
        {
            { "Aws4RequestSigner.dll", "95E318BFB46DD55DCE7E278A0AD23C5E27C48157DE7DF5C58D99FE675DC83E0D" }, 
            { "AWSSDK.CognitoIdentity.dll", "6AB785373056E49D584DDDC0856E0848F0BA8B4534378529D3CD2AECE54C0D5D" }, 
            { "AWSSDK.Core.dll", "04D78E7C8E593EBD74C135D55648BFDEA72AFB7D9E17B6D60E51DA3B0615891D" }, 
            { "AWSSDK.Kinesis.dll", "C5C3719502EB5134EADF3F79F0ED0F676F8574819D7BAAC7360591F4AA24D61B" }, 
            { "AWSSDK.SecurityToken.dll", "CFEE9D514F63C875EABC5A0C565C8D0B006280E66F37494A1AAB91B8353A10C9" }, 
            { "BouncyCastle.Crypto.dll", "9A2CFB725C7DCCB3615808D2DB71159E48E03FE768A366B1476AE65689CBDA77" }, 
            { "CaslSDK.dll", "EB8E7F7B3DB16EEF1DAD5700DA46B654385257FF56E57C7A235D98E9FC102A8D" }, 
            { "Crc32C.NET.dll", "B421C1868F13495D95DE62198AEC73C5CD95972A81577E8ABC79B8DAF4A29CC4" }, 
            { "EntityFramework.dll", "18571AFDA07A69531F8E173D393BEDD8F58B1EE8F523D5EEEEEC185A444C1337" }, 
            { "EntityFramework.SqlServer.dll", "4E7D5B00DAF786B14E94A25189FFC82D364216E6E6BCC8C33A77FF768DD4CB90" }, 
            { "HPCaaSClientLib.dll", "4CA08D37272A13B29DFC47A99C5BA742C1AD064B715CB99293E059C4C66FE2B6" }, 
            { "HPGraphicsAnalytics.dll", "689D0261BB81B5C9DC6AABC8C67B585BE661E0E0C4448D9BDD7B091ADCDFB801" }, 
            { "HPTechpulseClientLib.dll", "7A327F10D8B1272B754D84A09B199F4D04881CC6465329FA155753C8F9B10A9B" }, 
            { "log4net.dll", "1F0B302D0DDBFA891B5C4CF36441BF211A2CEB2E9106C31694057B34FCB9C685" }, 
            { "MathNet.Numerics.dll", "3D43EB39A4022DD04BF48A3C51CBB4786AB77C2E3870708734911AA7602A0140" }, 
            { "Microsoft.IdentityModel.JsonWebTokens.dll", "424E48CBEA792A875A3B05CB9D2DFAAD54BF021EADA93C9ABDBBEE7403BDC75D" }, 
            { "Microsoft.IdentityModel.Logging.dll", "80086F61B4E10BE2E63C700307D6498E4FCEE9147378AE63230EED3DA7CE1038" }, 
            { "Microsoft.IdentityModel.Tokens.dll", "EEE92EC710E6B4B24BBBB75BD006A5D4A1772732B69AC1BD428EF072B063DF28" }, 
            { "Newtonsoft.Json.dll", "E7F751E672C98B01742625325BFE58A5DFCB233C93436458DC109E40C8D197DC" }, 
            { "SmbiosSDK.dll", "FA87A44697DD744010A4C802F4B8EB7BD4190A05C5FA367830267A760DEB5FDF" }, 
            { "Snappy.NET.dll", "99087EE2B415D07354FCE2C917D4A24DA7BDF378F39AB45FB865412443ECAA6C" }, 
            { "System.Data.SQLite.dll", "96D0441F54999E11492588BE3BDA4A9FEE931D0386A2EAAE7C29ADAE81F9A9C2" }, 
            { "System.IdentityModel.Tokens.Jwt.dll", "01613E3D5D347B9EE4D9D6FC5172AEA5F2EF121BF9EA929FB763F7479CFAC8CE" }, 
            { "TouchpointAnalyticsClientAPI.dll", "E988794B58F2FD827919F28717D8E51C99A2D0AB9F0E4C31BCD278627C2D3921" }, 
            { "TouchpointAnalyticsClientCommons.dll", "EA748A0E3688A1598EA621F32F0164DE8B4EAB5E070B07342BD724C6FD67910D" }, 
            { "WMISDK.dll", "97C4D1C5674887DD9CBCE85CFE8EE8D2469CD505CADAC3D038BF5B68ADFFC196" }
        };
        
        /// <summary>
        /// Same file names as DLL_HASHES, but each value is the Base64 text that Main compares,
        /// case-sensitively, against the Base64 SHA-512 of the whole file on Windows 7. Any rebuilt
        /// DLL needs its entry updated in both tables, or startup exits as invalid on that OS.
        /// </summary>
        private static readonly Dictionary<String, String> WIN7_DLL_HASHES = new Dictionary<String, String>
        {
            { "Aws4RequestSigner.dll", "5TUOIgsdPoQ0E87NXhuRwwyxqR3u0Cqk7VwjoWyDkUtOP1y08KvIwku2shx4+U1yqCou9EJlGEBIE2zCOjXncw\u003d\u003d" }, 
            { "AWSSDK.CognitoIdentity.dll", "AaAVrc3s4I3iI/4yReBQIcDr5dqYMXwqAPA9IEecxPDyFyFitNtN5YqfI3CQFUecwgVEwsg7ScihIycV/af9wQ\u003d\u003d" }, 
            { "AWSSDK.Core.dll", "/q7tQ8JhVARWJP989AFGRaplkNrswgJoR0yE8XurAfCoZ/1pHe9l8tXLHRtFDrffgnAuez1hHqN5EEhgJ3fvfw\u003d\u003d" }, 
            { "AWSSDK.Kinesis.dll", "w26MVy30+lb9r4EjYxNXlvVpiUmhbMCAD5uZo5RjQjsPB/gbyN4PSWgPLYUsYZJnV7b8NciTGroQd8DbAB9c4Q\u003d\u003d" }, 
            { "AWSSDK.SecurityToken.dll", "PeCbaFz+LX2TYDuVakiN/zSX9t2mB+wRh3mcIAJ3jyo/9f6MTFmCk60mNiBYXQUtcNTHW+meq70kW8+9ytiSlA\u003d\u003d" }, 
            { "BouncyCastle.Crypto.dll", "6Q9RBT4dSw6h90WCKd6SF0q/B4HHZikNpN5cyN/PtzCZglK/KLNspQcJeP3OqLl/CupqR7h13TQXNkOsDLRsQg\u003d\u003d" }, 
            { "CaslSDK.dll", "emxXHdYW8A6T4JONPiHYe2zQ9IkF3A1VkHJgPhZPaFIJlQf5HCeiaShEGndvLSC+SQj1sRGGrz+xtqAiCT39+Q\u003d\u003d" }, 
            { "Crc32C.NET.dll", "/0+WUMNdOWsy5z4InDMtYIvNnEbO4V4u05/hOPMj3L0xMM5qZ0gUdtiu4z37Pkbkt4xoHVTz9oSFq65qhvocWg\u003d\u003d" }, 
            { "EntityFramework.dll", "4mFyHcO9c/1PfPz/jquNjoGCAWAQKtnycncPPrT1igIo2ynRZQm7AgN7AOil1b+XkdUbJ3UyG0WDIM12Qc5tHw\u003d\u003d" }, 
            { "EntityFramework.SqlServer.dll", "L2iiEu2VcDn79NVEKwGCvGNl93OYt4H3ypz2sjo8BbNURqcZju1oOrOU2EITE9EGseJcB50MXD0N003ald85tg\u003d\u003d" }, 
            { "HPCaaSClientLib.dll", "6qeawU4o/M0zQcT1kVDgL+2VUWC9CKUofndttcYTrOJdQNza6Y7uZf53cOC3Ial1gAZ+2WN5mdb4394KP+adEw\u003d\u003d" }, 
            { "HPGraphicsAnalytics.dll", "cIPQUdICeEQEQ7DyW0JUZ2um2COKVBHTdaezORX7LD5pogMMbZm4QfMvOydmoThdfGztigujvf7zHaeX5ENvdQ\u003d\u003d" }, 
            { "HPTechpulseClientLib.dll", "dY/QZnrIiN6Trjyq0QVRi2/NhCjSEsnYPyTIoAd+7MgeAqeI0M0NP6Xoe4+4iCY6UWoWrADhuAkZgQWgwZF9vw\u003d\u003d" }, 
            { "log4net.dll", "dKrhFSmrXv2+TG9yMrpMJO71cLO7/qlGV5QEULNPYVA8Nt/FYOJS81NSuz2PVKejF8nlKtC2C5u2ZrDdSRO0Dw\u003d\u003d" }, 
            { "MathNet.Numerics.dll", "GZxai5xvbDJMb9Ay94P2xhJ4uhPpPH1p2Q93bUH4fOiUolAZezj5QgOqmvZ4hOWN1n705YAvGuaRkG5PNz/2zg\u003d\u003d" }, 
            { "Microsoft.IdentityModel.JsonWebTokens.dll", "4fjAsddwGpHJMroGATPcpb2y3XU8brCJ3tzRE+JB5CGB3KPFx4qWqSSMXRWdwisviwIAgB8bSk9e3oERGD7Yhw\u003d\u003d" }, 
            { "Microsoft.IdentityModel.Logging.dll", "NebRlBu9jFIdBLFgScfK1a/yyAYulIZJPsSWfqaPF3+OLuFJQyZeRsHCXzCgInlkaJ6f4FZOw+HTkyVv2SwMOw\u003d\u003d" }, 
            { "Microsoft.IdentityModel.Tokens.dll", "bueT+myDHVRmSnIq1X3NAz5b0sH7G75IKdlI6h3I1LvAcVZHHld6oJA/BHHXnzDfOTtcx0fJ9WvBVHZ7qDAxLw\u003d\u003d" }, 
            { "Newtonsoft.Json.dll", "nOJMRJf+YUt4s/L5hcr7gX1S8h0JCqI/2H8aNHgTWr6V4KvjVX3T8SpbP0yaCegzcWmYgxTBLFG0lRMX4FaXhw\u003d\u003d" }, 
            { "SmbiosSDK.dll", "weD88Xrx+UdTiB7nPPqPUaOe4syK7AQtNuiXL3GXT0C9Vyv52DpBJrPode30KdGMAQH32XLQDDjDl2qeB3G9Gg\u003d\u003d" }, 
            { "Snappy.NET.dll", "qh0FEQ1GuWo6V0tqJ57Y3KgKsayMQlMXCPtI3hKbGYomH2R5TQcUSTJWNp0aD6lWmwNK2vWzR+PNpqDtCWpvew\u003d\u003d" }, 
            { "System.Data.SQLite.dll", "RsXj4Rf9+lISyZKGd/Qemn8N/OoSB6s6/nF5ZGyaBwkUxNwl0YDWtHfGJDMO0wORZhLqJ4P6OnJxxLIhNFBwNA\u003d\u003d" }, 
            { "System.IdentityModel.Tokens.Jwt.dll", "zIsCypd2BMIdecOSJf/ccEv1UyvquY4sL4WGcBwQ+cFGJnz9AXKqkLcoumXNtOjtUqLJ1WuYMQFcIFz3041oYQ\u003d\u003d" }, 
            { "TouchpointAnalyticsClientAPI.dll", "7svONH8qdBz1gxTcem8kxOSci13AA/RZ8bnpkxF3TKxsWkvdycDYdvRuSghkdVrb6C6gh/vla4ePC3PdC\u002bS4tQ\u003d\u003d" }, 
            { "TouchpointAnalyticsClientCommons.dll", "kd3MWvq3TzFXbSs2LyYPU04dj8tMgu03C20lVxlenakEXGsAFWe098HAqDlIuD5jzhPOFlvQB6cuZT8iMvLG2Q\u003d\u003d" },
            { "WMISDK.dll", "PnGQoumJuQ\u002bHSpPFZCbvCF9phxos3/j3diO0VVwdShyZPk7jecDF\u002bbAecpqg/BlFPa9cmdJVZFeQ\u002b9cQG\u002bDneA\u003d\u003d" }
        };


        /// <summary>
        /// Created unowned in the static constructor, taken with a zero wait in Main and released
        /// after Program.Run returns; only the process that holds it runs the main program.
        /// </summary>
        private static Mutex singleInstanceMutex;
        private static readonly ILog LOG = log4net.LogManager.GetLogger(typeof(TouchpointAnalyticsClientMain));

        /// <summary>
        /// Because this runs before Main's body, the handlers are in place before any later
        /// assembly or resource lookup can fail.
        /// </summary>
        static TouchpointAnalyticsClientMain()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.ResourceResolve += CurrentDomain_ResourceResolve;
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolveHandler;

            // Threads that have not set their own culture format numbers and dates the same way on
            // every machine, including the timestamps written by WriteLog and GetAssemblyInfo.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

            // Grants the world SID full control, so processes running under other accounts can
            // open and wait on the same named mutex.
            MutexAccessRule rule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(rule);

            // The Global prefix places the name in the namespace shared across sessions, so one
            // instance per machine is enforced, not one per logged-on user.
            singleInstanceMutex = new Mutex(false, "Global\\IXVEVO Touchpoint Analytics Client Multiple Instance Blocker");
            // Set the access rule (Mono has no access rules on mutexes; its named mutexes stay in
            // the process, so there is nothing to share).
            try
            {
                singleInstanceMutex.SetAccessControl(mutexSecurity);
            }
            catch (PlatformNotSupportedException)
            {
            }
        }

        [STAThread]
        private static void Main(String[] args)
        {
            // Crypto and logging are set up first because config loading and the integrity check
            // below both log through them.
            CryptoUtils.InitEnigmaAlgorithm();
            TaLogManagement.InitializeLog(false);

            // read config
            InitLocalConfig();

            LOG.Debug("IXVEVO Touchpoint Analytics Client Product-Code :: [" +
                      new MSIProductCode().GetTaClientProductcodeOnExeStart(3) + "]");

            // Directory of the running assembly; every file name in the hash tables is combined
            // with it, so the DLLs must sit beside the executable.
            string currentPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;

            // A null args becomes an empty list, so the Contains checks below never hit a null
            // list.
            List<string> argumentList = new List<string>(args ?? new string[] {});
            // Version 6.1 is Windows 7 and Server 2008 R2; only there is the SHA-512 table used,
            // every other version goes through CatHashHelper.
            bool isWin7OS = Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1;
            
            if (isWin7OS)
            {
                LOG.DebugFormat("Win-7 OS device found.");
            }
            else
            {
                LOG.DebugFormat("Higer than Win-7 OS device found.");
            }

            // Uninstall and prepare-update skip the integrity check, so those two commands still
            // run when the installed DLLs do not match.
            if (!(argumentList.Contains("--uninstall") || argumentList.Contains("--prepare-update")))
            {
                Dictionary<String, String> listOfResources = (isWin7OS) ? WIN7_DLL_HASHES : DLL_HASHES;
                if (listOfResources == null)
                {
                    listOfResources = new Dictionary<String, String>();
                }
                
                LOG.Debug($"Input file count :: [{listOfResources.Count}]");
                LOG.Debug("Input Data :: [" + JsonConverter.SerializeObject(listOfResources) + "]");

                // Each entry is checked in turn; a mismatch logs both values, writes a fatal log
                // and calls Exit with INVALID_ASSEMBLY.
                foreach (var manifestFile in listOfResources ?? Enumerable.Empty<KeyValuePair<string, string>>())
                {
                    string fileToValidate = Path.Combine(currentPath, manifestFile.Key);
                    bool result = true;
                    
                    // The whole file is read into memory and hashed. If the file is missing,
                    // File.ReadAllBytes throws, and nothing in this branch catches it.
                    if (isWin7OS)
                    {
                        using (var sha512 = new System.Security.Cryptography.SHA512Managed())
                        {
                            string actModuleHash = Convert.ToBase64String(sha512.ComputeHash(File.ReadAllBytes(fileToValidate)));
                            if (!actModuleHash.Equals(manifestFile.Value))
                                result = false;
                        }
                    }
                    else
                    {
                        // Any exception thrown by the helper counts as a mismatch, the same as a
                        // false result.
                        try
                        {
                            result = CatHashHelper.Validate(manifestFile, fileToValidate);
                        }
                        catch (Exception e)
                        {
                            LOG.Debug($"Error for {manifestFile.Key} :: {e}");
                            result = false;
                        }
                    }
                    
                    if (!result)
                    {
                        // The actual value shown comes from the helper's ActualFileHash property,
                        // not from the local SHA-512 computed in the Windows 7 branch.
                        LOG.DebugFormat(manifestFile.Key + " :: Expected-HASH : '" + manifestFile.Value +
                                        "', Actual-HASH : '" + CatHashHelper.ActualFileHash + "'");
                        WriteLog("Invalid or tampered assembly: " + fileToValidate, 99);
                        TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.INVALID_ASSEMBLY);
                    }
                }
            }

            // Certificate handling is set up here, before the cloud and consent downloads that
            // follow.
            CertificateWebRequestHelper.ManagePinset(true);
            CertificateWebRequestHelper.EnableValidationRequests(ValidationStrategy.ValidateCertData);

            // Local config was already loaded at the top of Main; this step adds the cloud config
            // on top of it through the same downloader.
            InitCloudConfig();
            // init CC-Config
            InitCCConfig();

            // The flags are tested in a fixed order (install, uninstall, prepare-update,
            // finalize-update, farewell), and only the first one present runs. For example,
            // "--uninstall --install" runs the install branch.
            if (args != null)
            {
                if (argumentList.Contains("--install"))
                {
                    // Install. Main executable and subpackage are passed as arguments.
                    CommandLineStandaloneTasks.Install(
                        argumentList.Where((s) => !s.Equals("--install")).ToArray());
                    // The remaining arguments were already passed to Install, including any
                    // "--set-account" pair, before the account name is applied here.
                    UpdateAccountNameIfNeeded(argumentList);
                    TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.SUCCESS);
                }
                else if (argumentList.Contains("--uninstall"))
                {
                    // Uninstall.
                    CommandLineStandaloneTasks.Uninstall();
                    TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.SUCCESS);
                }
                else if (argumentList.Contains("--prepare-update"))
                {
                    CommandLineStandaloneTasks.PrepareUpdate();
                    TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.SUCCESS);
                }
                else if (argumentList.Contains("--finalize-update"))
                {
                    // Finalize update. Subpackage is passed as argument.
                    CommandLineStandaloneTasks.FinalizeUpdate(
                        argumentList.Where((s) => !s.Equals("--finalize-update")).ToArray());
                    // As with install, the account name is applied after the update task has
                    // received all the other arguments.
                    UpdateAccountNameIfNeeded(argumentList);
                    TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.SUCCESS);
                }
                else if (argumentList.Contains("--farewell"))
                {
                    FarewellTask.Begin();
                    TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.SUCCESS);
                }
            }

            // A zero timeout tests the mutex without blocking; false means another process holds
            // it, and Exit is called without refreshing the config URL.
            if (!singleInstanceMutex.WaitOne(TimeSpan.Zero, true))
            {
                // If the application is already running, exit.
                TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.ALREADY_RUNNING, refreshConfigUrl: false);
            }
            
            // Normal start also honours "--set-account". If it is the only option given,
            // UpdateAccountNameIfNeeded calls Exit before Program starts.
            UpdateAccountNameIfNeeded(argumentList);

            // Run is called on the Main thread, which also owns the mutex. The mutex must be
            // released on that thread, which is why ReleaseMutex follows here.
            new Program(args, true, true, true).Run();
            
            singleInstanceMutex.ReleaseMutex();
        }

        private static Assembly AssemblyResolveHandler(object sender, ResolveEventArgs e)
        {
            String assemblyName = e.Name.Split(',')[0] + ".dll";
            String providersFolder = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Providers");

            if (assemblyName.Contains("Provider"))
            {
                String externalPath = Path.Combine(providersFolder, assemblyName);
                if (File.Exists(externalPath))
                {
                    try
                    {
                        // LoadHPSignedFrom returns null (it does not throw) when the file fails.
                        Assembly providerAssembly = AssemblyHelper.LoadHPSignedFrom(externalPath);
                        if (providerAssembly != null)
                            return providerAssembly;
                    }
                    catch
                    {
                        // if something goes wrong,
                        // load the matching assembly from the processor architecture folder.
                    }
                }
            }

            // The folder follows the bitness of the process, not of the OS, so a 32-bit process on
            // 64-bit Windows uses Win32.
            var processorArcFolder = Environment.Is64BitProcess ? "x64" : "Win32";
            var assemblyFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, processorArcFolder), assemblyName);

            if (!File.Exists(assemblyFile))
            {
                return null;
            }

            // No try block here, so an exception thrown while loading from the architecture folder
            // propagates out of the resolve handler.
            Assembly sharedAssembly = AssemblyHelper.LoadHPSignedFrom(assemblyFile);
            return sharedAssembly;
        }

        /// <summary>
        /// Takes the argument after the first "--set-account" as the account name, whatever it is,
        /// even another flag. ["--set-account"] alone gives index 0 and 0+1 &gt;= 1, so Exit is
        /// called with SET_ACCOUNT_INCORRECT_ARGUMENT. ["--set-account","X"] sets X, and since the
        /// count is 2 it then exits with success. With more arguments it returns after setting the
        /// name, so the caller continues.
        /// </summary>
        private static void UpdateAccountNameIfNeeded(List<string> argumentList)
        {
            if (argumentList.Contains("--set-account"))
            {
                int accountArgumentIndex = argumentList.FindIndex((String argument) => argument == "--set-account");
                if (accountArgumentIndex + 1 >= argumentList.Count)
                {
                    TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.SET_ACCOUNT_INCORRECT_ARGUMENT, refreshConfigUrl: false);
                }

                CommandLineStandaloneTasks.SetAccountName(argumentList[accountArgumentIndex + 1]);

                if (argumentList.Count == 2)
                {
                    TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.SUCCESS);
                }
            }
        }

        /// <summary>
        /// Raised when a requested manifest resource cannot be found. It writes a fatal file with
        /// code 90 and a Windows event log entry, then calls Exit; null is returned only if Exit
        /// comes back.
        /// </summary>
        private static Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args)
        {
            string text = string.Format(
                "Unable to link to a resource. Application will terminate immediately.\nResource name: {0}, requested by {1}",
                args.Name, args.RequestingAssembly);
            WriteLog(text, 90);
            EventLogUtils.WriteEntryInEvents(text, EventLogEntryType.Error, WindowsEventCodes.DISCLOSURE,
                WindowsEventCodes.DISCLOSURE.ToString(), EventLogEntryType.Error);
            TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.UNRESOLVED_RESOURCE, refreshConfigUrl: false);
            return null;
        }

        /// <summary>
        /// Writes the full exception report to a fatal file (code 91) and the event log, then calls
        /// Exit with UNHANDLED_EXCEPTION whether or not the runtime reports the exception as
        /// terminating.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exceptionText = "Unhandled Exception. Application will terminate immediately.\r\n\r\n" +
                                $"Is terminating: {e.IsTerminating}\r\n" +
                                GetExceptionText((Exception) e.ExceptionObject);
            WriteLog(exceptionText, 91);
            EventLogUtils.WriteEntryInEvents(exceptionText, EventLogEntryType.Error,
                WindowsEventCodes.UNHANDLED_EXCEPTION, WindowsEventCodes.UNHANDLED_EXCEPTION.ToString(),
                EventLogEntryType.Error);
            TouchpointAnalyticsClientApplication.Exit(TouchpointAnalyticsClientApplication.ExitCode.UNHANDLED_EXCEPTION, refreshConfigUrl: false);
        }

        /// <summary>
        /// Recurses down the chain of inner exceptions. Each level adds its own ASSEMBLY section,
        /// using the module of the method that threw, or the executing assembly when TargetSite is
        /// null, as it is for an exception that was never thrown.
        /// </summary>
        private static string GetExceptionText(Exception ex)
        {
            Assembly assembly = ex.TargetSite?.Module?.Assembly ?? Assembly.GetExecutingAssembly();

            string text = "\r\nASSEMBLY\r\n" + GetAssemblyInfo(assembly) +
                          "\r\nEXCEPTION\r\n" +
                          $"Type: {ex.GetType()}\r\n" +
                          "Message: " + ex.Message + "\r\n";

            var comEx = ex as System.Runtime.InteropServices.COMException;
            if (comEx != null)
                text += $"COMException Error Code: {comEx.ErrorCode}\r\n";
            if (ex.StackTrace != null)
                text += "Stack trace:\r\n" + ex.StackTrace + "\r\n";
            if (ex.InnerException != null)
                text += "- INNER EXCEPTION -\r\n" + GetExceptionText(ex.InnerException);

            return text;
        }

        /// <summary>
        /// Creation and modification times use the "g" format (short date plus short time) of the
        /// current culture, which the static constructor set to invariant.
        /// </summary>
        private static string GetAssemblyInfo(Assembly assembly)
        {
            var fileInfo = new FileInfo(assembly.Location);

            return "Name: " + assembly.GetName().Name + "\r\nLocation: " + assembly.Location + "\r\n" +
                   $"Assembly version: {assembly.GetName().Version}\r\n" +
                   "File version: " + FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion + "\r\n" +
                   "Creation date: " + fileInfo.CreationTime.ToString("g") + "\r\n" +
                   "Last modified date: " + fileInfo.LastWriteTime.ToString("g") + "\r\n";
        }

        /// <summary>
        /// The file name carries the time down to the second and is opened in append mode, so two
        /// fatal messages in the same second go into one file. Every exception is swallowed, so a
        /// logging failure never stops the Exit that callers make next.
        /// </summary>
        private static void WriteLog(string message, int errorCode)
        {
            StreamWriter output = null;

            try
            {
                // Write a logfile in the TouchpointAnalyticsClient folder.
                var errorLog = Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath,
                    string.Format("FATAL-{0:dd-MM-yyyy H-mm-ss}.err", DateTime.Now));

                // This application does not create a folder for logging so we need to do it here if need be
                FileInfo fi;
                // The common data folder may not exist yet at this early point, so it is created
                // before the writer opens the file.
                if ((fi = new FileInfo(errorLog)) != null && fi.Directory != null && !fi.Directory.Exists)
                {
                    fi.Directory.Create();
                }

                using (output = new StreamWriter(errorLog, true))
                    output.WriteLine(message);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (output != null)
                    output.Dispose();
            }
        }

        /// <summary>
        /// Attaches the config file object to the singleton downloader and loads the local config.
        /// A failure is only logged as a warning, and startup goes on with whatever config is in
        /// place.
        /// </summary>
        private static void InitLocalConfig()
        {
            try
            {
                TaConfigDownloader cloudConfigDownloader = TaConfigDownloader.Instance;
                cloudConfigDownloader.Attach(TaConfigurationFile.Instance);

                cloudConfigDownloader.ProcessLocalConfig();
            }
            catch (Exception ex)
            {
                var errorMessage = $"Unable to InitLocalConfig :: {ex.Message}";
                LOG.Warn(errorMessage);
            }
        }

        /// <summary>
        /// Same pattern as InitLocalConfig, attaching the same config file instance again before
        /// processing the cloud config; failures are only logged as warnings.
        /// </summary>
        private static void InitCloudConfig()
        {
            try
            {
                TaConfigDownloader cloudConfigDownloader = TaConfigDownloader.Instance;
                cloudConfigDownloader.Attach(TaConfigurationFile.Instance);

                cloudConfigDownloader.ProcessCloudConfig();
            }
            catch (Exception ex)
            {
                var errorMessage = $"Unable to InitCloudConfig :: {ex.Message}";
                LOG.Warn(errorMessage);
            }
        }

        /// <summary>
        /// Uses a new ConsentConfigurationFile object, loads the local copy, then downloads and
        /// notifies attached observers in that order, so the downloaded consent data reaches them
        /// last. Any failure is logged as an error and startup continues.
        /// </summary>
        private static void InitCCConfig()
        {
            try
            {
                ConsentConfigurationDownloader ccConfigDownloader = ConsentConfigurationDownloader.Instance;
                ccConfigDownloader.Attach(new ConsentConfigurationFile());
                ccConfigDownloader.ProcessLocalConfig();

                ccConfigDownloader.DownloadConsentConfig();
                ccConfigDownloader.Notify();
            }
            catch (Exception ex)
            {
                LOG.Error($"Error in CC-Config :: {ex.Message}");
            }
        }
    }
}
