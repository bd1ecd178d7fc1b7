/*
 * Process-wide singleton that checks per-type licences read from license.xml in the lic folder
 * under the exec path. Before each check it compares the file's last-write time with the last one
 * seen. On a change it verifies the file against the RSA signature in sign.txt and reloads the
 * tables of expiry dates and maximum use counts. check rejects types that are unlisted or past
 * expiry. checkMax counts distinct host numbers and refuses new ones beyond the type's maximum.
 * Every refusal is a NoLicenseException with a message code from 100 to 160.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using IModule;

namespace belnoria.LV {
	public sealed class DefaultLicenseChecker : IModule.LicenseChecker{

		/// <summary>
		/// Host numbers already admitted by checkMax; one set serves every type, and this class
		/// only ever adds to it.
		/// </summary>
		public HashSet<int> hosts;

		public static DefaultLicenseChecker Instance{
			get{
				// Double-checked locking: the volatile field lets later calls skip the lock, and
				// the second test stops two threads that both saw null from creating two
				// instances.
				if (instance == null)	{
					lock (syncRoot)	{
						if (instance == null)	{
							instance = new DefaultLicenseChecker();
						}
					}
				}
				return instance;
			}
		}

		public void checkMax(Type t, int num){
			lock (syncRoot) {
				// Only the file check and reload are locked; the table lookups and hosts changes
				// below run outside the lock.
				if (CheckFile()) {
					Renew();
				}
			}
			int max;
			// With a maximum of 2 and hosts {1,2}, host 3 throws code 100 while hosts 1 and 2 pass
			// again; a type missing from the table throws code 110.
			if (licMaxuse.TryGetValue(t.ToString(), out max)) {
				if (!hosts.Contains(num)) {
					if (hosts.Count < max) {
						hosts.Add(num);
					}else{
						throw new IModule.JobCommandExceptions.NoLicenseException(EventMessage.GetMessage(100,this));
					}
				}
			}else{
				throw new IModule.JobCommandExceptions.NoLicenseException(EventMessage.GetMessage(110,this),t.ToString());
			}
		}
		public void check(Type t){
			lock (syncRoot)
			{
				if (CheckFile())
				{
					Renew();
				}
			}
			DateTime expire;
			if(licExpire.TryGetValue(t.ToString(),out expire)){
				// Comparing against today's date keeps the expiry day itself valid: an expiry of
				// today gives 0 days and passes, and yesterday gives -1 and throws code 120.
				TimeSpan ts = expire - DateTime.Now.Date;
				if(ts.Days<0){
					throw new IModule.JobCommandExceptions.NoLicenseException(EventMessage.GetMessage(120,this),t.ToString());
				}
			}else{
				throw new IModule.JobCommandExceptions.NoLicenseException(EventMessage.GetMessage(130,this),t.ToString());
			}
		}

		private bool CheckFile() {
			string xmlpath = Path.Combine(path, "license.xml");
			if (!File.Exists(xmlpath)) {
				throw new IModule.JobCommandExceptions.NoLicenseException(EventMessage.GetMessage(140,this), xmlpath);
			}
			DateTime lwt = File.GetLastWriteTime(xmlpath);
			// day starts at MinValue, so the first check always reloads; after that, any change of
			// write time, even to an earlier time, causes a reload.
			if (day == lwt){
				return false;
			}else{
				day = lwt;
				return true;
			}
		}

		private void Renew() {
			string xmlpath = Path.Combine(path, "license.xml");
			// FileShare.ReadWrite lets the licence be read while other processes hold it open.
			FileStream fs = new FileStream(xmlpath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
			try	{

				// 署名認証
				byte[] ByteXml = new byte[fs.Length];
				fs.Read(ByteXml, 0, ByteXml.Length);
				byte[] hashValue = SHA1.Create().ComputeHash(ByteXml);

				string signPath = Path.Combine(path, "sign.txt");
				if (!File.Exists(signPath)) {
					throw new IModule.JobCommandExceptions.NoLicenseException(EventMessage.GetMessage(150,this), signPath);
				}
				string signature = File.ReadAllText(signPath, Encoding.UTF8);
				bool authenticate = VerifyDigitalSignature(hashValue, signature,publicKey);
				if (!authenticate) {
					throw new IModule.JobCommandExceptions.NoLicenseException(EventMessage.GetMessage(160,this));
				}
				// The same stream is rewound, so the XML that is parsed is exactly the bytes that
				// were hashed for the signature check.
				fs.Seek(0, SeekOrigin.Begin);
				XmlSerializer serial = new XmlSerializer(typeof(license));
				license lics = (license)serial.Deserialize(fs);
				licExpire = lics.GetExpire();
				licMaxuse = lics.GetMax();
			}
			finally{
				if (fs != null) {
					fs.Dispose();
				}
			}
		}

		/// <summary>
		/// Checks a base64 PKCS#1 signature with SHA1 over the SHA1 hash of msgData, using an RSA
		/// public key given in XML form.
		/// </summary>
		private static bool VerifyDigitalSignature(byte[] msgData, string signature, string publicKey)
		{
			byte[] hashValue = SHA1.Create().ComputeHash(msgData);
			var rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString(publicKey);
			RSAPKCS1SignatureDeformatter f = new RSAPKCS1SignatureDeformatter(rsa);
			f.SetHashAlgorithm("SHA1");
			return f.VerifySignature(hashValue,Convert.FromBase64String(signature));
		}

		private static readonly string publicKey = "<RSAKeyValue><Modulus>rmFWjbXd/GSeM+ef2KdFS4/eDhLtJdIc2FfZhiPNxuoHJxk9raifkTFhDDM56H47eS7nuYN7prnADDWPK70ewxm526R+Y4bdOWQungk+girpu14v0GmLEs1Sn4FUtCdBVs7I5PlJQl+jl+KlbpgqvdMZ4z2Y8qmC4gIjCFjK3g0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		private static volatile DefaultLicenseChecker instance;
		private static object syncRoot = new object();

		private DateTime day;
		private string path = Path.Combine(StaticStrings.ExecPath, "lic");

		/// <summary>
		/// Tables keyed by type name that Renew replaces as a whole; volatile makes the new
		/// dictionary reference visible to other threads.
		/// </summary>
		private volatile Dictionary<string,DateTime> licExpire;

		private volatile Dictionary<string, int> licMaxuse;

		private DefaultLicenseChecker() {
			day = DateTime.MinValue;
			this.hosts = new HashSet<int>();
		}
	}
}
