/*
 * Singleton that gates module use on a signed license file. check rejects a type whose expiry date
 * has passed, and checkMax rejects a type whose count exceeds its licensed maximum. Both reload
 * the license at most once per calendar day through CheckFile, which verifies an RSA signature in
 * sign.txt over license.xml before deserializing it into two dictionaries keyed by the type's
 * ToString(). A type absent from a dictionary throws the same NoLicenseException as an expired or
 * exceeded one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace belnoria.LV
{
    public sealed class DefaultLicenseChecker2 : IModule.LicenseChecker
    {
        /// <summary>
        /// volatile together with the double-checked lock in Instance yields one instance even when
        /// it is first requested from several threads; syncRoot also serializes the daily reload.
        /// </summary>
        private static volatile DefaultLicenseChecker2 instance;
        private static object syncRoot = new Object();
        private static readonly string publicKey =
    "<RSAKeyValue><Modulus>rmFWjbXd/GSeM+ef2KdFS4/eDhLtJdIc2FfZhiPNxuoHJxk9raifkTFhDDM56H47eS7nuYN7prnADDWPK70ewxm526R+Y4bdOWQungk+girpu14v0GmLEs1Sn4FUtCdBVs7I5PlJQl+jl+KlbpgqvdMZ4z2Y8qmC4gIjCFjK3g0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private DefaultLicenseChecker2()
        {
            // Starting at yesterday makes the first check or checkMax call see a positive day
            // difference, so the file is loaded before the dictionaries are read.
            day = System.DateTime.Now.Date.AddDays(-1);
        }
        public static DefaultLicenseChecker2 Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new DefaultLicenseChecker2();
                    }
                }

                return instance;
            }
        }
        string path = System.IO.Path.Combine(IModule.StaticStrings.ExecPath, "lic");
        DateTime day;
        volatile Dictionary<String, DateTime> licExpire;
        volatile Dictionary<String, int> licMaxuse;

        public void checkMax(Type t, int num)
        {
            lock (syncRoot)
            {
                DateTime ad = System.DateTime.Now;
                TimeSpan ddd;
                // Example: with day at midnight yesterday and now at any time today, ad.Date - day
                // is one day, so the file is reread and day moves to today; later calls on the
                // same day see zero and skip the reload.
                ddd = ad.Date - this.day;
                if (ddd.Days > 0)
                {
                    //変更があるかもしれないので読み直す
                    CheckFile();
                    day = System.DateTime.Now.Date;
                }
            }

            int i;
            if (licMaxuse.TryGetValue(t.ToString(), out i))
            {
                // A count equal to the maximum passes; only a num above it throws.
                if (num > i)
                {
                    throw new IModule.JobCommandExceptions.NoLicenseException((UInt32)2, "管理対象PC台数を超過しています");
                }
            }
            else
            {
                //ライセンス情報なし
                throw new IModule.JobCommandExceptions.NoLicenseException((UInt32)2, "該当なし: " + t);
            }
        }
        public void check(Type t)
        {
            TimeSpan ddd;
            lock (syncRoot)
            {
                DateTime ad = System.DateTime.Now;
                ddd = ad.Date - this.day;
                if (ddd.Days > 0)
                {
                    //変更があるかもしれないので読み直す
                    CheckFile();
                    day = System.DateTime.Now.Date;
                }
            }

            DateTime i;
            if (licExpire.TryGetValue(t.ToString(), out i))
            {
                // Both sides are dates, so a license expiring today still passes and fails from
                // the next day on, when the difference is -1.
                ddd = i - System.DateTime.Now.Date;
                
                if (ddd.Days < 0)
                {
                    //ライセンスの日付超過
                    throw new IModule.JobCommandExceptions.NoLicenseException((UInt32)2, "期限切れ: " + t);
                }
            }
            else
            {
                //ライセンスが無い
                throw new IModule.JobCommandExceptions.NoLicenseException((UInt32)2, "該当なし: " + t);
            }
        }


        void CheckFile() //dllが変更されているかも知れないので、読みにいく
        {
            String file = Path.Combine(path, "license.xml");
            if (!System.IO.File.Exists(file))
            {
                throw new IModule.JobCommandExceptions.NoLicenseException((UInt32)2, "ライセンスファイルなし: " + file);
            }
            // Opened with ReadWrite access and sharing, so another process holding the file open
            // does not block the read.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                byte[] byteXML = new byte[fs.Length];
                fs.Read(byteXML, 0, byteXML.Length);
                // This digest is what VerifyDigitalSignature receives, and it hashes it again, so
                // sign.txt must hold a Base64 PKCS#1 SHA1 signature over the digest of the file's
                // digest.
                byte[] byteHash = SHA1.Create().ComputeHash(byteXML);
                /*署名チェック*/
                String filename2 = Path.Combine(path, "sign.txt");
                if (!System.IO.File.Exists(filename2))
                {
                    throw new IModule.JobCommandExceptions.NoLicenseException((UInt32)2, "署名ファイルなし");
                }
                {
                    String stSign = File.ReadAllText(filename2, Encoding.UTF8);
                    bool fs2 = VerifyDigitalSignature(byteHash, stSign, publicKey);

                    if (!fs2)
                        throw new IModule.JobCommandExceptions.NoLicenseException((UInt32)2, "ファイルが不正");
                }

                // Rewinding lets the deserializer read the same bytes that were just hashed and
                // verified.
                fs.Seek(0, SeekOrigin.Begin);
                {
                    //「署名が認証できてかつ有効なら」
                    XmlSerializer serializer = new XmlSerializer(typeof(IModule.license));
                    IModule.license ret = (IModule.license)serializer.Deserialize(fs);
                    licExpire = ret.GetExpire();
                    licMaxuse = ret.GetMax();
                }
            }
        }
        
        /// <summary>
        /// Loads the embedded public key, hashes msgData with SHA1 and checks the Base64-decoded
        /// signature against that hash; a malformed Base64 string throws instead of returning
        /// false.
        /// </summary>
        private static bool VerifyDigitalSignature(byte[] msgData, string signature, string publicKey)
        {
            //ハッシュ値を計算する
            byte[] hashbin = System.Security.Cryptography.SHA1.Create().ComputeHash(msgData);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(publicKey);
            RSAPKCS1SignatureDeformatter f = new RSAPKCS1SignatureDeformatter(rsa);
            f.SetHashAlgorithm("SHA1");
            return f.VerifySignature(hashbin, Convert.FromBase64String(signature));
        }
    }
}
