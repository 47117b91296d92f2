/*
 * Runs the program's update and language-pack code against a local HTTP server. UpdateServer is
 * shared by all UpdateTests as a class fixture. It adds its signing certificate to the current
 * user's trusted root store, listens on the first free port from 41800, and serves byte arrays by
 * URL path. It also rewrites the test host's appSettings so the update managers fetch from it.
 * Each test resets the UpdateManager singleton in its constructor and places a manifest and a
 * setup file on the server. It then runs the check and, where needed, the download, and reads the
 * results the managers report through their events and states.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Xml;
using com.evritra.utilities;
using com.evritra.utilities.Update;
using com.evritra.writeanywhere;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>
    /// Update server on 127.0.0.1 for the update tests: the app settings AutoUpdateBaseURL and
    /// LanguageUpdateBaseURL point at it, and a self-signed certificate, put in the user's root
    /// store while the tests run, is the trusted signer.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Bodies are keyed by URL absolute path, such as /apps/Update-3.xml, and a null body is
        /// served as 404. The serving thread and the tests both touch this dictionary, hence the
        /// locks.
        /// </summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly string BaseUrl;
        /// <summary>
        /// Created during field initialization, before the constructor body trusts it. It holds the
        /// private key that Sign uses.
        /// </summary>
        public readonly X509Certificate2 Signer = NewCertificate("CN=WRITEit update signer");

        public UpdateServer()
        {
            // Only the public certificate is exported and added, so the root store never receives
            // the private key.
            TrustSigner(store => store.Add(X509CertificateLoader.LoadCertificate(Signer.Export(X509ContentType.Cert))));

            // Tries ports from 41800 upward. The exception filter lets a failure through once the
            // port reaches 41900, so at most 101 ports are tried before the constructor throws.
            for (int port = 41800; ; port++)
            {
                try
                {
                    // Clearing first drops the prefix of a port that failed, so only one prefix is
                    // registered.
                    _listener.Prefixes.Clear();
                    _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                    _listener.Start();
                    // BaseUrl is assigned only after Start succeeds, so it names the port actually
                    // being listened on.
                    BaseUrl = "http://127.0.0.1:" + port + "/";
                    break;
                }
                catch (HttpListenerException) when (port < 41900)
                {
                }
            }
            // A background thread, so it never keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();

            // Opens the configuration of the running executable, which is the test host, and saves
            // only the changed settings. RefreshSection makes the next appSettings read see them.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            SetAppSetting(config, "AutoUpdateBaseURL", BaseUrl + "apps/");
            SetAppSetting(config, "AutoUpdateXmlFile", "Update-3.xml");
            SetAppSetting(config, "LanguageUpdateBaseURL", BaseUrl + "lang/");
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");

            // These run after the save and refresh so that the managers load the server's URLs.
            AutoUpdateManager.Instance.LoadSettings();
            UpdateManager.Instance.Init("");
        }

        private static void TrustSigner(Action<X509Store> change)
        {
            using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                change(store);
            }
        }

        private static void SetAppSetting(Configuration config, string key, string value)
        {
            // Add on a key that is already present appends the new value after a comma, so the old
            // entry is removed first.
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
        }

        private void Serve()
        {
            // Once Dispose closes the listener, GetContext throws and the thread returns.
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                byte[] body;
                lock (Files)
                    Files.TryGetValue(context.Request.Url.AbsolutePath, out body);
                // A path never put, or put with null, gets 404. The tests use a null body to take
                // a file off the server.
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null)
                    context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Put(string path, byte[] body)
        {
            lock (Files)
                Files[path] = body;
        }

        /// <summary>
        /// A self-signed RSA 2048 certificate with SHA-256 and PKCS#1 padding. It is valid from one
        /// day before now for thirty days, so it is already valid when used.
        /// </summary>
        public static X509Certificate2 NewCertificate(string subject)
        {
            using (RSA rsa = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30));
            }
        }

        /// <summary>The document with an enveloped signature over all of it, made by the given certificate.</summary>
        public static byte[] Sign(string xml, X509Certificate2 certificate)
        {
            // PreserveWhitespace keeps every whitespace node of the text, so the digest covers the
            // document exactly as served.
            XmlDocument document = new XmlDocument() { PreserveWhitespace = true };
            document.LoadXml(xml);
            SignedXml signedXml = new SignedXml(document) { SigningKey = certificate.GetRSAPrivateKey() };
            // An empty URI references the whole document. The enveloped transform leaves the
            // Signature element out of the digest, which is what allows appending it inside the
            // root afterwards.
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            KeyInfo keyInfo = new KeyInfo();
            // The signature carries the certificate that made it.
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.KeyInfo = keyInfo;
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            using (MemoryStream stream = new MemoryStream())
            {
                document.Save(stream);
                return stream.ToArray();
            }
        }

        public void Dispose()
        {
            _listener.Close();
            // Removes the certificate from the root store after the listener has stopped.
            TrustSigner(store => store.Remove(Signer));
        }
    }

    /// <summary>
    /// Application updates and language packs (com.evritra's Update): the check, the download's checks, the
    /// language list, the signature checks and the results as the program's windows read them.
    /// </summary>
    public class UpdateTests : IClassFixture<UpdateServer>
    {
        private const string Setup = "WRITEit-Setup.exe";
        private readonly UpdateServer _server;

        public UpdateTests(UpdateServer server)
        {
            _server = server;
            // xUnit builds a new test class instance per test while the server fixture is shared.
            // Cleanup clears what earlier tests left in the UpdateManager singleton, and approval
            // stays withdrawn until a test grants it.
            UpdateManager.Instance.Cleanup();
            AutoUpdateManager.Instance.IsApprovedToRun = false;
        }

        private static string Manifest(Version version, string checksum)
        {
            // Version's ToString writes only the parts it was built with. For example, new
            // Version(999, 0) writes 999.0.
            return "<update><filename>" + Setup + "</filename><version>" + version + "</version><checksum>" + checksum + "</checksum></update>";
        }

        private void PutManifest(byte[] manifest)
        {
            // The same manifest is served under both names, and the missing-manifest test clears
            // both.
            _server.Put("/apps/Update-3.xml", manifest);
            _server.Put("/apps/_Update-3.xml", manifest);
        }

        /// <summary>Runs the program's check (App.CheckUpdates → UpdateManager.Start) and returns what CheckCompleted reports.</summary>
        private CombinedReturnType Check()
        {
            // A new sender object lets the handler ignore CheckCompleted events raised for other
            // callers.
            object source = new object();
            CombinedReturnType reported = null;
            OnCheckCompleted handler = (s, result) => { if (s == source) reported = result; };
            UpdateManager.Instance.CheckCompleted += handler;
            try
            {
                UpdateManager.Instance.Start(source, true);
            }
            finally
            {
                UpdateManager.Instance.CheckCompleted -= handler;
            }
            // The event must have fired by the time Start returns; otherwise the check counts as
            // unreported.
            Assert.NotNull(reported);
            return reported;
        }

        /// <summary>A managed file whose file version is far above any running version.</summary>
        private static byte[] NewerSetup()
        {
            PersistedAssemblyBuilder builder = new PersistedAssemblyBuilder(new AssemblyName("WRITEitSetup") { Version = new Version(999, 0, 0, 0) }, typeof(object).Assembly);
            builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { "999.0.0.0" }));
            builder.DefineDynamicModule("WRITEitSetup");
            using (MemoryStream stream = new MemoryStream())
            {
                builder.Save(stream);
                return stream.ToArray();
            }
        }

        [Theory]
        [InlineData(true, ReturnType.SUCCESSNEWERVERSIONAVAILABLE)]
        [InlineData(false, ReturnType.ERRORNOTUPDATED)]
        public void CheckFindsANewerVersionInTheSignedManifestAndNotAnEqualOne(bool newer, ReturnType expected)
        {
            Version current = SettingsUtil.GetExecutingApplicationVersion();
            _server.Put("/apps/" + Setup, new byte[] { 1 });
            // A newer version is the next major version with minor 0; otherwise the manifest
            // carries the running version itself.
            PutManifest(UpdateServer.Sign(Manifest(newer ? new Version(current.Major + 1, 0) : current, "00"), _server.Signer));

            CombinedReturnType result = Check();

            Assert.Equal(expected, result.AutoUpdateResult);
            Assert.Equal(ReturnType.UNKNOWN, result.LanguageUpdateResult);
            // The state is UpdateAvailable in both cases, so only the result tells a newer version
            // from an equal one.
            Assert.Equal(UpdateState.UpdateAvailable, UpdateManager.Instance.State);
        }

        [Fact]
        public void ManifestWhoseSignatureCannotBeVerifiedIsRefused()
        {
            Version newer = new Version(SettingsUtil.GetExecutingApplicationVersion().Major + 1, 0);
            _server.Put("/apps/" + Setup, new byte[] { 1 });

            // Signed by a certificate nobody trusts.
            PutManifest(UpdateServer.Sign(Manifest(newer, "00"), UpdateServer.NewCertificate("CN=Someone else")));
            Assert.Equal(ReturnType.ERRORINVALIDURIXMLFILESIGN, Check().AutoUpdateResult);
            Assert.Equal(UpdateState.CheckError, AutoUpdateManager.Instance.State);

            // Signed by the trusted signer, then changed.
            string signed = System.Text.Encoding.UTF8.GetString(UpdateServer.Sign(Manifest(newer, "00"), _server.Signer));
            // Changing the checksum text after signing breaks the digest, so the trusted signature
            // no longer verifies.
            PutManifest(System.Text.Encoding.UTF8.GetBytes(signed.Replace("<checksum>00<", "<checksum>01<")));
            Assert.Equal(ReturnType.ERRORINVALIDURIXMLFILESIGN, Check().AutoUpdateResult);

            // Not signed at all.
            PutManifest(System.Text.Encoding.UTF8.GetBytes(Manifest(newer, "00")));
            Assert.Equal(ReturnType.ERRORINVALIDURIXMLFILESIGN, Check().AutoUpdateResult);
        }

        [Fact]
        public void ManifestWithoutItsValuesOrServerIsAnError()
        {
            // Signed but without version and checksum: the signature holds and the content is
            // refused.
            PutManifest(UpdateServer.Sign("<update><filename>" + Setup + "</filename></update>", _server.Signer));
            Assert.Equal(ReturnType.ERRORINVALIDXMLFILE, Check().AutoUpdateResult);

            _server.Put("/apps/Update-3.xml", null);
            _server.Put("/apps/_Update-3.xml", null);
            // Both names now answer 404, which is reported as an unreachable manifest rather than
            // an invalid one.
            Assert.Equal(ReturnType.ERRORINVALIDURIXMLFILE, Check().AutoUpdateResult);
            Assert.Equal(UpdateState.CheckError, UpdateManager.Instance.State);
        }

        [Fact]
        public void DownloadWhoseSha256DoesNotMatchTheManifestIsRefused()
        {
            byte[] setup = NewerSetup();
            byte[] other = (byte[])setup.Clone();
            // Flipping every bit of the last byte gives a different file. Its SHA-256, in
            // uppercase hex, goes into the manifest in place of the real one.
            other[other.Length - 1] ^= 0xFF;
            string wrongChecksum = Convert.ToHexString(SHA256.HashData(other));
            _server.Put("/apps/" + Setup, setup);
            PutManifest(UpdateServer.Sign(Manifest(new Version(999, 0, 0, 0), wrongChecksum), _server.Signer));
            // The check reads only the manifest, so the wrong checksum passes at this stage.
            Assert.Equal(ReturnType.SUCCESSNEWERVERSIONAVAILABLE, Check().AutoUpdateResult);

            // As App.UpdateManager_CheckCompleted does once the user approved.
            object source = new object();
            CombinedReturnType completed = null;
            // The download finishes later and reports through DownloadCompleted, and the test
            // waits up to twenty seconds for it.
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                OnDownloadCompleted handler = (s, type, result) => { if (s == source) { completed = result; done.Set(); } };
                UpdateManager.Instance.DownloadCompleted += handler;
                try
                {
                    // Approval must be set before DownLoadUpdate.
                    AutoUpdateManager.Instance.IsApprovedToRun = true;
                    Assert.Equal(ReturnType.INPROGRESS, UpdateManager.Instance.DownLoadUpdate(source));
                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                }
                finally
                {
                    UpdateManager.Instance.DownloadCompleted -= handler;
                }
            }

            // The hash of the downloaded bytes differs from the manifest's, so the download ends
            // in a checksum error.
            Assert.Equal(ReturnType.ERRORCHECKSUM, completed.AutoUpdateResult);
            Assert.Equal(UpdateState.DownloadError, AutoUpdateManager.Instance.State);
            // Nothing refused is run.
            Assert.Equal(ReturnType.UNKNOWN, AutoUpdateManager.Instance.RunUpdate(this).AutoUpdateResult);
        }

        [Fact]
        public void DownloadThatCannotStartIsReportedToTheCallerAtOnce()
        {
            _server.Put("/apps/" + Setup, new byte[] { 1 });
            PutManifest(UpdateServer.Sign(Manifest(new Version(999, 0), "00"), _server.Signer));
            Assert.Equal(ReturnType.SUCCESSNEWERVERSIONAVAILABLE, Check().AutoUpdateResult);

            // The setup is gone by the time the user approves: no download starts, so no event
            // will come, and App's "not in progress" path must be taken.
            _server.Put("/apps/" + Setup, null);
            AutoUpdateManager.Instance.IsApprovedToRun = true;
            // With the setup gone, the call returns ERRORCANNOTDOWNLOADUPDATE directly instead of
            // INPROGRESS.
            Assert.Equal(ReturnType.ERRORCANNOTDOWNLOADUPDATE, UpdateManager.Instance.DownLoadUpdate(new object()));
            Assert.Equal(UpdateState.DownloadError, AutoUpdateManager.Instance.State);
        }

        [Fact]
        public void LanguageListIsParsedIntoItsPacks()
        {
            // Two packs, de_DE with a checksum and fr_FR without one.
            string list = "<resources>" +
                "<resource lang=\"de_DE\"><filename>de_DE.zip</filename><version>2.1.0</version><checksum>ab01</checksum></resource>" +
                "<resource lang=\"fr_FR\"><filename>fr_FR.zip</filename><version>2.0</version></resource>" +
                "</resources>";
            _server.Put("/lang/GardeTix.xml", UpdateServer.Sign(list, _server.Signer));

            List<LanguageUpdateDetail> packs;
            Assert.Equal(ReturnType.INFO_UPGRADEXML_AVAILABLE, LanguageUpdateUtil.GetLanguageUpdates(_server.BaseUrl + "lang/", "GardeTix.xml", out packs, true));

            Assert.Equal(2, packs.Count);
            Assert.Equal(new[] { "de_DE", "fr_FR" }, packs.ConvertAll(p => p.Language));
            Assert.Equal(new[] { "de_DE.zip", "fr_FR.zip" }, packs.ConvertAll(p => p.FileName));
            Assert.Equal(new[] { "2.1.0", "2.0" }, packs.ConvertAll(p => p.Version));
            // A missing checksum element comes back as an empty string, not null.
            Assert.Equal(new[] { "ab01", "" }, packs.ConvertAll(p => p.Checksum));
            Assert.All(packs, p => Assert.False(p.IsInstalled));

            // An unsigned list, or one without entries, gives no packs.
            _server.Put("/lang/GardeTix.xml", System.Text.Encoding.UTF8.GetBytes(list));
            // An unsigned list fails the signature check and leaves packs null.
            Assert.Equal(ReturnType.ERROR_UPDATE_FILE_INVALID_SIGNED, LanguageUpdateUtil.GetLanguageUpdates(_server.BaseUrl + "lang/", "GardeTix.xml", out packs, true));
            Assert.Null(packs);
            _server.Put("/lang/GardeTix.xml", UpdateServer.Sign("<resources/>", _server.Signer));
            // A signed list with no resource elements fails the value check.
            Assert.Equal(ReturnType.ERROR_UPDATE_FILE_CHECKVALUE, LanguageUpdateUtil.GetLanguageUpdates(_server.BaseUrl + "lang/", "GardeTix.xml", out packs, true));
        }

        [Fact]
        public void ResultsReadAsErrorsExactlyWhenTheyAreFailures()
        {
            // App and the settings window pick error handling by the name's ERROR prefix.
            foreach (ReturnType success in new[] { ReturnType.Unknown, ReturnType.INFO_UPGRADEXML_AVAILABLE, ReturnType.INFO_UPGRADE_AVAILABLE,
                ReturnType.INFO_DOWNLOAD_AVAILABLE, ReturnType.INFO_SETUP_DOWNLOADING, ReturnType.INFO_UPGRADE_RUNNING })
                Assert.False(success.ToString().StartsWith("ERROR"), success.ToString());
            // Every failure value listed must start with ERROR, just as no success value above
            // may.
            foreach (ReturnType failure in new[] { ReturnType.ERROR_UPGRADE_CHECK, ReturnType.ERROR_UPGRADE_CHECKSUM, ReturnType.ERROR_UPGRADE_DOWNLOAD,
                ReturnType.ERROR_UPGRADE_SIGNED, ReturnType.ERROR_UPGRADE_URI, ReturnType.ERROR_UPGRADE_XML, ReturnType.ERROR_UPGRADE_XMLSIGNED,
                ReturnType.ERROR_UPGRADE_XMLURI, ReturnType.ERROR_UPGRADE_XMLVALUE })
                Assert.StartsWith("ERROR", failure.ToString());
        }
    }
}
